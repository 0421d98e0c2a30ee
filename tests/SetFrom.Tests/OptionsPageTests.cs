using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using OutlookHost;
using Xunit;

namespace SetFrom.Tests
{
    public class OptionsPageTests
    {
        /// <summary>
        /// Find searches all nested children; Single throws if the name matches no control or more
        /// than one.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        // Opens the Options dialog as the stand-in Outlook's options command does, without waiting on it.
        private static OptionsDialog Open(string profile)
        {
            var app = AddinModuleTests.Start(profile, AddinModuleTests.From, AddinModuleTests.ReplyTo);
            var dialog = new OptionsDialog();
            app.OnOptionsPagesAdd(dialog);
            dialog.Show();
            return dialog;
        }

        // Apply's warning is a modal message box: close it once it is open.
        private static void CloseWarningWhenShown()
        {
            // A Windows Forms timer ticks on the UI thread, and the message box's own message loop
            // keeps delivering those ticks while PerformClick is blocked.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                var warning = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "SetFrom");
                if (warning == null)
                    return;
                // Disposed before closing, so it stops ticking once the warning is found.
                timer.Dispose();
                warning.Close();
            };
            timer.Start();
        }

        [Fact]
        public void PageShowsTheSavedDefaultsAndApplySavesTheEdits()
        {
            using (var dialog = Open("Options"))
            {
                var from = Find<TextBox>(dialog, "textBoxFrom");
                var replyTo = Find<TextBox>(dialog, "textBoxReplyTo");
                var apply = Find<Button>(dialog, "apply");
                Assert.Equal(AddinModuleTests.From, from.Text);
                Assert.Equal(AddinModuleTests.ReplyTo, replyTo.Text);
                Assert.Equal("SetFrom ver. " + typeof(AddinModule).Assembly.GetName().Version + " (DEMO)", Find<Label>(dialog, "label4").Text);
                Assert.False(apply.Enabled);

                // The surrounding spaces are expected to be trimmed away before saving, and an
                // empty Reply-To is expected to delete its value, as checked below.
                from.Text = "  you@example.com ";
                replyTo.Text = "";
                Assert.True(apply.Enabled);
                CloseWarningWhenShown();
                apply.PerformClick();

                // Once saved, the page is expected to report clean, so the dialog disables Apply
                // again.
                Assert.False(apply.Enabled);
            }
            using (var key = Registry.CurrentUser.OpenSubKey(AddinModuleTests.ProfileKey("Options")))
            {
                Assert.Equal("you@example.com\0", Encoding.Unicode.GetString((byte[])key.GetValue("From:")));
                Assert.Null(key.GetValue("Reply-To:"));
            }
        }

        [Fact]
        public void PageStaysDirtyWhileEitherBoxDiffersFromWhatWasSaved()
        {
            using (var dialog = Open("Dirty"))
            {
                Find<TextBox>(dialog, "textBoxFrom").Text = "you@example.com";
                // Only a trailing space is added, yet the page is expected to count this as a
                // change and stay dirty.
                Find<TextBox>(dialog, "textBoxReplyTo").Text = AddinModuleTests.ReplyTo + " ";

                Assert.True(Find<Button>(dialog, "apply").Enabled);
            }
        }
    }
}
