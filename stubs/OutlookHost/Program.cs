// Stand-in for Outlook as the program that installs, loads and drives the add-in, which can't be
// had here: it registers an add-in assembly as regasm does, loads every add-in in Outlook's add-in
// list into a stand-in application, and reads what a user does in Outlook from standard input.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace OutlookHost
{
    public static class Program
    {
        private const string AddinsKey = @"Software\Microsoft\Office\Outlook\Addins";
        private const string Commands = "commands: new [subject] | reply <subject> | open <subject> | options | quit";

        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length == 2 && (args[0] == "/register" || args[0] == "/unregister"))
                Register(Assembly.LoadFrom(args[1]), args[0] == "/register");
            else
                Run(new ApplicationClass(args.Length > 0 ? args[0] : "Outlook", "16.0.0.0"));
        }

        // As regasm does: calls the assembly's [ComRegisterFunction] or [ComUnregisterFunction] methods.
        private static void Register(Assembly assembly, bool register)
        {
            // Unlike regasm, this writes no COM class entries for the types: it only calls the
            // marked methods, so the add-in list entry they write is all that registration leaves
            // here.
            var attribute = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            foreach (var type in assembly.GetExportedTypes())
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.IsDefined(attribute)))
                {
                    method.Invoke(null, new object[] { type });
                    string progId = Marshal.GenerateProgIdForType(type);
                    using (var key = Registry.CurrentUser.OpenSubKey(AddinsKey + @"\" + progId))
                        Console.WriteLine(key == null ? progId + ": not in Outlook's add-in list" : progId
                            + ": FriendlyName=" + key.GetValue("FriendlyName") + ", LoadBehavior=" + key.GetValue("LoadBehavior"));
                }
        }

        private static void Run(ApplicationClass app)
        {
            // Only the current user's add-in list is read and only LoadBehavior 3 is loaded,
            // whereas Outlook also reads the machine-wide list and honors other load behaviors,
            // such as load on demand.
            using (var addins = Registry.CurrentUser.OpenSubKey(AddinsKey))
                foreach (var progId in addins?.GetSubKeyNames() ?? new string[0])
                    using (var key = addins.OpenSubKey(progId))
                    {
                        if (key.GetValue("LoadBehavior") as int? != 3)
                            continue;
                        var type = Assembly.LoadFrom((string)key.GetValue("CodeBase")).GetExportedTypes()
                            .First(t => String.Equals(Marshal.GenerateProgIdForType(t), progId, StringComparison.OrdinalIgnoreCase));
                        var module = (ADXAddinModule)Activator.CreateInstance(type);
                        module.OnConnection(app);
                        module.OnStartupComplete();
                        Console.WriteLine("loaded " + key.GetValue("FriendlyName"));
                    }

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Trim().Split(new[] { ' ' }, 2);
                string subject = words.Length > 1 ? words[1] : null;
                MailItemClass item;
                switch (words[0])
                {
                    case "new":
                        item = new MailItemClass { Subject = subject };
                        app.OnInspectorActivate(item.GetInspector);
                        break;
                    case "reply" when subject != null:
                        item = new MailItemClass { Subject = "RE: " + subject };
                        app.OnInlineResponse(item);
                        break;
                    case "open" when subject != null:
                        item = new MailItemClass { Subject = subject, EntryID = Guid.NewGuid().ToString("N"), Sent = true };
                        app.OnInspectorActivate(item.GetInspector);
                        break;
                    case "options":
                        using (var dialog = new OptionsDialog())
                        {
                            app.OnOptionsPagesAdd(dialog);
                            dialog.ShowDialog();
                        }
                        continue;
                    default:
                        Console.WriteLine(Commands);
                        continue;
                }
                Console.WriteLine("From: " + (item.Sender?.Address ?? "(default account)"));
                Console.WriteLine("Reply-To: " + String.Join("; ", Enumerable.Range(1, item.ReplyRecipients.Count).Select(i => item.ReplyRecipients.Item(i).Name)));
                Console.WriteLine("Subject: " + item.Subject);
            }
            app.OnExplorerClose();
        }
    }
}
