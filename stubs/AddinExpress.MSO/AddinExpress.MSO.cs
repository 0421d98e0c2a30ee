// Stand-in for Add-in Express (AddinExpress.MSO), the framework that loads SetFrom into Outlook,
// which can't be had here. It holds only the members that SetFrom and the stand-in Outlook program
// use: the add-in module with its entry in Outlook's add-in list and its connect step, the Outlook
// events component, and the base class of a page in Outlook's Options dialog.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);
    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);
    public delegate void ADXOlExplorerInlineResponse_EventHandler(object sender, object itemObject);
    public delegate void ADXOlItem_EventHandler(object sender, object item);
    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);
    public delegate void ADXDirty_EventHandler(object sender, ADXDirtyEventArgs e);

    public class ADXOlItemSendEventArgs : EventArgs { }

    public class ADXDirtyEventArgs : EventArgs
    {
        public bool Dirty { get; set; }
    }

    public enum ADXOfficeHostApp { ohaOutlook }

    public enum OutlookShutdownBehavior { obOutlookOnQuit }

    public class ADXAddinModule : Component
    {
        public static ADXAddinModule CurrentInstance { get; private set; }

        public string AddinName { get; set; }
        public string Description { get; set; }
        public string PageTitle { get; set; }
        public string PageType { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public OutlookShutdownBehavior OutlookShutdownBehavior { get; set; }
        public List<ADXAddinAdditionalModuleItem> Modules { get; } = new List<ADXAddinAdditionalModuleItem>();
        public object HostApplication { get; private set; }

        public event ADXEvents_EventHandler AddinStartupComplete;

        public virtual IContainer GetContainer() => null;

        public virtual void UninstallControls() { }

        private static string AddinKey(Type t) => @"Software\Microsoft\Office\Outlook\Addins\" + Marshal.GenerateProgIdForType(t);

        // Enters the add-in in Outlook's add-in list, with where to load it from.
        public static void ADXRegister(Type t)
        {
            using (var module = (ADXAddinModule)Activator.CreateInstance(t))
            using (var key = Registry.CurrentUser.CreateSubKey(AddinKey(t)))
            {
                key.SetValue("FriendlyName", module.AddinName);
                key.SetValue("Description", module.Description);
                key.SetValue("LoadBehavior", 3);
                key.SetValue("CodeBase", t.Assembly.Location);
            }
        }

        public static void ADXUnregister(Type t) => Registry.CurrentUser.DeleteSubKeyTree(AddinKey(t), false);

        // The host calls OnConnection, then OnStartupComplete, after it has created the module.
        public void OnConnection(object application)
        {
            var app = (ApplicationClass)application;
            HostApplication = app;
            CurrentInstance = this;
            foreach (var events in GetContainer().Components.OfType<ADXOutlookAppEvents>())
                events.Connect(app);
            app.OptionsPagesAdd += pages =>
            {
                if (!String.IsNullOrEmpty(PageType))
                    pages.Add(Activator.CreateInstance(GetType().Assembly.GetType(PageType)), PageTitle);
            };
        }

        public void OnStartupComplete() => AddinStartupComplete?.Invoke(this, EventArgs.Empty);
    }

    public class ADXAddinAdditionalModuleItem : Component
    {
        public ADXAddinAdditionalModuleItem(IContainer container)
        {
            container.Add(this);
        }
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container)
        {
            container.Add(this);
        }

        public event ADXOlInspector_EventHandler InspectorActivate;
        public event ADXOlInspector_EventHandler InspectorClose;
        public event ADXOlExplorerInlineResponse_EventHandler ExplorerInlineResponse;
        public event ADXOlExplorer_EventHandler ExplorerClose;
        public event ADXOlItem_EventHandler ItemLoad;
        public event ADXOlItemSend_EventHandler ItemSend;

        internal void Connect(ApplicationClass app)
        {
            app.InspectorActivate += inspector => Raise(() => InspectorActivate?.Invoke(this, inspector, ""));
            app.InlineResponse += item => Raise(() => ExplorerInlineResponse?.Invoke(this, item));
            app.ExplorerClose += explorer => Raise(() => ExplorerClose?.Invoke(this, explorer));
        }

        // An exception that an add-in's handler lets out is reported, not passed on to Outlook.
        private static void Raise(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Add-in error: " + e.Message);
            }
        }
    }

    public class ADXOlPropertyPage : UserControl, PropertyPage
    {
        public event EventHandler Apply;
        public event ADXDirty_EventHandler Dirty;

        bool PropertyPage.Dirty
        {
            get
            {
                var e = new ADXDirtyEventArgs();
                Dirty?.Invoke(this, e);
                return e.Dirty;
            }
        }

        void PropertyPage.Apply() => Apply?.Invoke(this, EventArgs.Empty);

        // Makes the dialog that holds the page read Dirty again.
        protected void OnStatusChange() => (FindForm() as PropertyPageSite)?.OnStatusChange();
    }
}
