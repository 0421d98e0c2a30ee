// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which can't be had here.
// It holds only the members that SetFrom and the stand-in Outlook program call, and a plain
// in-memory Outlook behind them: an application for one profile, its address resolution, mail
// items and the events that the host program raises as a user works.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        string Version { get; }
        _Explorers Explorers { get; }
        NameSpace GetNamespace(string type);
    }

    public interface NameSpace
    {
        string CurrentProfileName { get; }
        Recipient CreateRecipient(string recipientName);
    }

    public interface Recipient
    {
        string Name { get; }
        bool Resolved { get; }
        AddressEntry AddressEntry { get; }
        bool Resolve();
    }

    public interface AddressEntry
    {
        string Address { get; }
    }

    public interface Recipients
    {
        int Count { get; }
        Recipient Item(int index);
        Recipient Add(string name);
        void Remove(int index);
    }

    public interface MailItem
    {
        string EntryID { get; }
        bool Sent { get; }
        AddressEntry Sender { get; set; }
        string Subject { get; set; }
        Recipients ReplyRecipients { get; }
        Inspector GetInspector { get; }
    }

    public interface Inspector
    {
        object CurrentItem { get; }
    }

    public interface _Explorers
    {
        int Count { get; }
    }

    public interface PropertyPage
    {
        bool Dirty { get; }
        void Apply();
    }

    public interface PropertyPageSite
    {
        void OnStatusChange();
    }

    public interface PropertyPages
    {
        void Add(object page, string title);
    }

    public class ApplicationClass : _Application, NameSpace, _Explorers
    {
        public ApplicationClass(string profileName, string version)
        {
            CurrentProfileName = profileName;
            Version = version;
            // Outlook keeps this key for every profile; add-ins read and write their values there.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\" + version.Split('.')[0] + @".0\Outlook\Profiles\"
                + profileName + @"\9375CFF0413111d3B88A00104B2A6676").Close();
        }

        public string Version { get; }
        public string CurrentProfileName { get; }
        public _Explorers Explorers => this;
        int _Explorers.Count => explorers;
        private int explorers = 1;

        public NameSpace GetNamespace(string type) => type == "MAPI" ? this : null;

        public Recipient CreateRecipient(string recipientName) => new RecipientClass(recipientName);

        public event Action<Inspector> InspectorActivate;
        public event Action<object> InlineResponse;
        public event Action<object> ExplorerClose;
        public event Action<PropertyPages> OptionsPagesAdd;

        public void OnInspectorActivate(Inspector inspector) => InspectorActivate?.Invoke(inspector);

        public void OnInlineResponse(MailItem item) => InlineResponse?.Invoke(item);

        public void OnOptionsPagesAdd(PropertyPages pages) => OptionsPagesAdd?.Invoke(pages);

        // The explorer is the application's one main window; the add-in calls none of its members.
        public void OnExplorerClose()
        {
            ExplorerClose?.Invoke(this);
            explorers--;
        }
    }

    public class RecipientClass : Recipient, AddressEntry
    {
        public RecipientClass(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Address => Name;
        public bool Resolved { get; private set; }
        public AddressEntry AddressEntry => Resolved ? this : null;

        // Only an SMTP address resolves; any other text stays unresolved.
        public bool Resolve() => Resolved = Regex.IsMatch(Name, @"^[^@\s]+@[^@\s]+$");
    }

    public class RecipientsClass : Recipients
    {
        private readonly List<Recipient> items = new List<Recipient>();

        public int Count => items.Count;
        public Recipient Item(int index) => items[index - 1];
        public void Remove(int index) => items.RemoveAt(index - 1);

        public Recipient Add(string name)
        {
            var recipient = new RecipientClass(name);
            items.Add(recipient);
            return recipient;
        }
    }

    public class MailItemClass : MailItem, Inspector
    {
        public string EntryID { get; set; } = "";
        public bool Sent { get; set; }
        public AddressEntry Sender { get; set; }
        public string Subject { get; set; }
        public Recipients ReplyRecipients { get; } = new RecipientsClass();
        public Inspector GetInspector => this;
        public object CurrentItem => this;
    }
}
