// The stand-in Outlook's Options dialog: a tab for each page that the add-ins add, with OK, Cancel
// and Apply. Apply is enabled while a page is dirty.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public class OptionsDialog : Form, PropertyPages, PropertyPageSite
    {
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly Button apply = new Button { Name = "apply", Text = "Apply", Enabled = false };

        public OptionsDialog()
        {
            Text = "Outlook Options";
            ClientSize = new Size(450, 480);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += (sender, e) => ApplyDirtyPages();
            apply.Click += (sender, e) => ApplyDirtyPages();
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { apply, cancel, ok });
            Controls.Add(tabs);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private PropertyPage[] Pages => tabs.TabPages.Cast<TabPage>().Select(tab => (PropertyPage)tab.Controls[0]).ToArray();

        /// <summary>
        /// Add accepts only a page that is a Control, so a ProgID string would fail the cast,
        /// whereas Outlook's PropertyPages.Add also accepts an ActiveX control's ProgID in place of
        /// a page object.
        /// </summary>
        public void Add(object page, string title)
        {
            var tab = new TabPage(title);
            tab.Controls.Add((Control)page);
            tabs.TabPages.Add(tab);
        }

        public void OnStatusChange() => apply.Enabled = Pages.Any(page => page.Dirty);

        private void ApplyDirtyPages()
        {
            foreach (var page in Pages.Where(page => page.Dirty))
                page.Apply();
        }
    }
}
