using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

// AddinModule.CurrentInstance is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetFrom.Tests
{
    public class AddinModuleTests
    {
        /// <summary>
        /// OptionsPageTests also expects these values in the page's text boxes after Start.
        /// </summary>
        internal const string From = "me@example.com";
        internal const string ReplyTo = "team@example.com";

        internal static string ProfileKey(string profile) =>
            @"Software\Microsoft\Office\16.0\Outlook\Profiles\" + profile + @"\9375CFF0413111d3B88A00104B2A6676";

        // Saves the profile's defaults as the options page does; null deletes the value.
        internal static void SaveDefaults(string profile, string from, string replyTo)
        {
            // Opened writable; this gives null, and the loop below then throws, unless
            // ApplicationClass has already created the profile key.
            using (var key = Registry.CurrentUser.OpenSubKey(ProfileKey(profile), true))
            {
                foreach (var value in new[] { new { Name = "From:", Text = from }, new { Name = "Reply-To:", Text = replyTo } })
                    if (value.Text == null)
                        key.DeleteValue(value.Name, false);
                    else
                        key.SetValue(value.Name, Encoding.Unicode.GetBytes(value.Text + "\0"), RegistryValueKind.Binary);
            }
        }

        // Starts the stand-in Outlook for the profile with these defaults saved, and connects the add-in as a host does.
        internal static ApplicationClass Start(string profile, string from, string replyTo)
        {
            var app = new ApplicationClass(profile, "16.0.0.0");
            // Must come after the constructor, which creates the key that SaveDefaults opens.
            SaveDefaults(profile, from, replyTo);
            // Same order as a host: OnConnection hands over the application before
            // OnStartupComplete raises AddinStartupComplete.
            var module = new AddinModule();
            module.OnConnection(app);
            module.OnStartupComplete();
            return app;
        }

        /// <summary>
        /// Reply-To names are added before activation, so the add-in sees a mail that already has
        /// them.
        /// </summary>
        private static MailItemClass NewMail(ApplicationClass app, string subject, params string[] replyTo)
        {
            var mail = new MailItemClass { Subject = subject };
            foreach (var name in replyTo)
                mail.ReplyRecipients.Add(name);
            app.OnInspectorActivate(mail.GetInspector);
            return mail;
        }

        /// <summary>
        /// Recipients is 1-based as in Outlook, so Range(1, Count) yields the indexes 1..Count.
        /// </summary>
        private static string[] ReplyRecipients(MailItem mail) =>
            Enumerable.Range(1, mail.ReplyRecipients.Count).Select(i => mail.ReplyRecipients.Item(i).Name).ToArray();

        private static void AssertDefaultsApplied(MailItem mail, string subject)
        {
            Assert.Equal(From, mail.Sender.Address);
            Assert.Equal(new[] { ReplyTo }, ReplyRecipients(mail));
            Assert.Equal(subject, mail.Subject);
        }

        [Fact]
        public void RegisterEntersTheAddinInOutlooksListAndUnregisterTakesItOut()
        {
            // The key name comes from Marshal.GenerateProgIdForType, which gives the full type
            // name SetFrom.AddinModule while the type has no ProgId attribute.
            const string addinKey = @"Software\Microsoft\Office\Outlook\Addins\SetFrom.AddinModule";
            AddinModule.AddinRegister(typeof(AddinModule));
            using (var key = Registry.CurrentUser.OpenSubKey(addinKey))
            {
                Assert.Equal("SetFrom (DEMO)", key.GetValue("FriendlyName"));
                // A DWORD value comes back as a boxed int, so it compares equal to the int 3.
                Assert.Equal(3, key.GetValue("LoadBehavior"));
                Assert.Equal(typeof(AddinModule).Assembly.Location, key.GetValue("CodeBase"));
            }
            AddinModule.AddinUnregister(typeof(AddinModule));
            Assert.Null(Registry.CurrentUser.OpenSubKey(addinKey));
        }

        [Fact]
        public void StartupReadsTheProfilesDefaultsOnceAndBuildsTheTag()
        {
            var app = Start("Startup", From, ReplyTo);
            // The module keeps the very application object that was passed to OnConnection.
            Assert.Same(app, AddinModule.CurrentInstance.OutlookApp);
            // Deleting the saved values after startup means the defaults on the mail can only come
            // from what was read at startup.
            SaveDefaults("Startup", null, null);

            var mail = NewMail(app, "Hello");

            // The tag is a prefix followed by one space before the original subject.
            AssertDefaultsApplied(mail, "[SetFrom DEMO] Hello");
        }

        [Fact]
        public void NewMailGetsTheDefaultsInPlaceOfItsReplyToAndOneTagWhenActivatedAgain()
        {
            var app = Start("NewMail", From, ReplyTo);
            var mail = NewMail(app, "Hello", "old@example.com", "older@example.com");

            // NewMail already activated the mail once; this second activation must neither add a
            // second tag nor bring back the old Reply-To names.
            app.OnInspectorActivate(mail.GetInspector);

            AssertDefaultsApplied(mail, "[SetFrom DEMO] Hello");
        }

        [Fact]
        public void SavedOrSentMailIsLeftAlone()
        {
            var app = Start("Saved", From, ReplyTo);
            // A non-empty EntryID marks a saved item; MailItemClass defaults EntryID to "", so the
            // mails NewMail creates count as unsaved.
            var saved = new MailItemClass { Subject = "Draft", EntryID = "00AB" };
            var sent = new MailItemClass { Subject = "Old news", Sent = true };
            sent.ReplyRecipients.Add("them@example.com");

            app.OnInspectorActivate(saved.GetInspector);
            app.OnInspectorActivate(sent.GetInspector);

            Assert.Null(saved.Sender);
            Assert.Empty(ReplyRecipients(saved));
            Assert.Equal("Draft", saved.Subject);
            Assert.Null(sent.Sender);
            Assert.Equal(new[] { "them@example.com" }, ReplyRecipients(sent));
            Assert.Equal("Old news", sent.Subject);
        }

        [Fact]
        public void InlineReplyGetsTheSameHandling()
        {
            // An inline reply arrives through InlineResponse rather than through an inspector.
            var app = Start("Inline", From, ReplyTo);
            var reply = new MailItemClass { Subject = "RE: Lunch" };

            app.OnInlineResponse(reply);

            AssertDefaultsApplied(reply, "[SetFrom DEMO] RE: Lunch");
        }

        [Fact]
        public void FromThatDoesNotResolveLeavesTheSenderUnset()
        {
            // "Not an address" fails RecipientClass.Resolve's pattern, so no AddressEntry is
            // available, while the Reply-To default still resolves and the tag is still added.
            var app = Start("Unresolved", "Not an address", ReplyTo);

            var mail = NewMail(app, "Hello");

            Assert.Null(mail.Sender);
            Assert.Equal(new[] { ReplyTo }, ReplyRecipients(mail));
            Assert.Equal("[SetFrom DEMO] Hello", mail.Subject);
        }

        [Fact]
        public void NothingSavedKeepsTheDefaultAccountAndClearsReplyTo()
        {
            // Null deletes both values, so the profile has nothing saved.
            var app = Start("Nothing", null, null);

            var mail = NewMail(app, null, "old@example.com");

            Assert.Null(mail.Sender);
            Assert.Empty(ReplyRecipients(mail));
            // With a null subject the tag stands alone, with no trailing space.
            Assert.Equal("[SetFrom DEMO]", mail.Subject);
        }
    }
}
