/*
 * Options page for viewing and editing the same per-profile From and Reply-To registry values the
 * add-in module reads. Load gets them through AddinModule.CurrentInstance, keeps them as
 * originals, and then turns on change tracking. Each text change compares both boxes with the
 * originals and notifies the host, which reads isDirty through PropertyPage1_Dirty. Apply writes
 * the values back, and because the module reads them only at startup, it asks for an Outlook
 * restart.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

using AddinExpress.MSO;

namespace SetFrom {
	#region Add-in Express Outlook Property Page
	
	[ Guid("907371C5-1F0E-4755-8C53-6EC5C3426844"), ProgId("SetFrom.PropertyPage1")]
    public class PropertyPage1 : ADXOlPropertyPage {

        /// <summary>
        /// These are the baseline for the dirty comparison; Load sets them and Apply replaces them.
        /// </summary>
        private string OlOrigFrom;
        private string OlOrigReplyTo;

        /// <summary>
        /// Stays false during InitializeComponent and Load, so text set from code does not count as
        /// a user change.
        /// </summary>
        private Boolean blnRealClick = false;

        private Boolean isDirty = false;
        private String sProfileName = String.Empty;
        /// <summary>
        /// Holds the two-character major version for the registry path, taken from Outlook in Load;
        /// "16" is used if that fails.
        /// </summary>
        private String sOLVersion = "16";

        #region Designer

		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxFrom;
		private System.Windows.Forms.TextBox textBoxReplyTo;
		private System.Windows.Forms.Label lblReplyTo;
        private Label lblFrom;
        private System.ComponentModel.IContainer components = null;

        #endregion
		public PropertyPage1()
		{
			InitializeComponent();
		}
        #region Event Handlers

        private void PropertyPage1_Load(object sender, EventArgs e)
        {
            Microsoft.Office.Interop.Outlook.NameSpace ns = null;
            Microsoft.Office.Interop.Outlook._Application olApp = null;
            try
            {
                olApp = AddinModule.CurrentInstance.OutlookApp;
            }
            catch { }

            if (olApp != null)
            {
                try
                {
                    ns = olApp.GetNamespace("MAPI");
                }
                catch { }

                // "16.0.x" becomes "16", matching the module's path.
                sOLVersion = olApp.Version.Substring(0, 2);
                olApp = null;
            }
            if (ns != null)
            {                
                sProfileName = ns.CurrentProfileName;

                String sFrom = string.Empty;
                String sReplyTo = string.Empty;

                AddinModule.CurrentInstance.GetOLInfoByProfileName(sProfileName, sOLVersion, out sFrom, out sReplyTo);

                textBoxFrom.Text = sFrom;
                OlOrigFrom = sFrom;

                textBoxReplyTo.Text = sReplyTo;
                OlOrigReplyTo = sReplyTo;

                ns = null;
            }

            // Mode 2 gives the name-and-version label text.
            label4.Text = AddinModule.CurrentInstance.getDllNameVersionTag(2);

            // This is set last, so the Text assignments above leave the page clean.
            blnRealClick = true;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("IExplore", " https://www.addin-vendor.example");
        }

        /// <summary>
        /// The trimmed values become the new baseline. Clearing isDirty and notifying the host
        /// marks the page clean after saving; with no profile name, nothing is written.
        /// </summary>
        private void PropertyPage1_Apply(object sender, EventArgs e)
        {
            OlOrigFrom = textBoxFrom.Text.Trim();
            OlOrigReplyTo = textBoxReplyTo.Text.Trim();
            
            SetParams(sProfileName, OlOrigFrom, OlOrigReplyTo);
            
            
            isDirty = false;
            base.OnStatusChange();
            MessageBox.Show("The operation you selected will not complete until you quit and restart Outlook", "SetFrom", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void PropertyPage1_Dirty(object sender, ADXDirtyEventArgs e)
        {
            // The host queries this to learn whether the page has unsaved changes.
            e.Dirty = isDirty;
        }

        /// <summary>
        /// Opens the same key the module reads, but writable. A missing key is not created, so
        /// nothing is saved.
        /// </summary>
        private void SetParams(String sProfileName, String sFrom, String sReplyTo)
        {
            if (!String.IsNullOrEmpty(sProfileName))
            {
                String sPath = @"Software\Microsoft\Office\" + sOLVersion + @".0\Outlook\Profiles\" + sProfileName + @"\9375CFF0413111d3B88A00104B2A6676";
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser;

                Microsoft.Win32.RegistryKey olKey = null;
                try
                {
                    olKey = rkey.OpenSubKey(sPath, true);
                }
                catch { }

                if (olKey != null)
                {
                    SaveBinaryValue(olKey, "From:", sFrom);
                    SaveBinaryValue(olKey, "Reply-To:", sReplyTo);

                    try
                    {
                        olKey.Close();
                    }
                    catch { }
                    olKey = null;
                }
            }
        }

        private void SaveBinaryValue(Microsoft.Win32.RegistryKey rkey, String sName, String sVal)
        {
            if (String.IsNullOrEmpty(sVal))
            {
                try
                {
                    rkey.DeleteValue(sName);
                }
                catch { }
            }
            else
            {
                sVal = sVal + '\0';
                byte[] bVal = System.Text.Encoding.Unicode.GetBytes(sVal);
                try
                {
                    rkey.SetValue(sName, bVal, Microsoft.Win32.RegistryValueKind.Binary);
                }
                catch { }
            }

        }

        private void textBoxFrom_TextChanged(object sender, EventArgs e)
        {
            if (blnRealClick)
            {
                isDirty = OlOrigFrom.Trim() != textBoxFrom.Text.Trim() || OlOrigReplyTo.Trim() != textBoxReplyTo.Text.Trim();
                base.OnStatusChange();
            }
        }

        private void textBoxReplyTo_TextChanged(object sender, EventArgs e)
        {
            if (blnRealClick)
            {
                isDirty = OlOrigFrom.Trim() != textBoxFrom.Text.Trim() || OlOrigReplyTo.Trim() != textBoxReplyTo.Text.Trim();
                base.OnStatusChange();
            }
        }

        #endregion

        #region ADD-IN EXPRESS GENERATED AREA - DO NOT MODIFY
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblFrom = new System.Windows.Forms.Label();
            this.lblReplyTo = new System.Windows.Forms.Label();
            this.textBoxReplyTo = new System.Windows.Forms.TextBox();
            this.textBoxFrom = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(263, 394);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(101, 13);
            this.linkLabel1.TabIndex = 21;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "www.addin-vendor.example";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 394);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(64, 13);
            this.label4.TabIndex = 20;
            this.label4.Text = "SetFrom ver";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.textBoxFrom);
            this.groupBox2.Controls.Add(this.textBoxReplyTo);
            this.groupBox2.Controls.Add(this.lblReplyTo);
            this.groupBox2.Controls.Add(this.lblFrom);
            this.groupBox2.Location = new System.Drawing.Point(6, 18);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(407, 135);
            this.groupBox2.TabIndex = 27;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Default Values";
            // 
            // lblFrom
            // 
            this.lblFrom.AutoSize = true;
            this.lblFrom.Location = new System.Drawing.Point(29, 35);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Size = new System.Drawing.Size(33, 13);
            this.lblFrom.TabIndex = 19;
            this.lblFrom.Text = "From:";
            // 
            // lblReplyTo
            // 
            this.lblReplyTo.AutoSize = true;
            this.lblReplyTo.Location = new System.Drawing.Point(9, 90);
            this.lblReplyTo.Name = "lblReplyTo";
            this.lblReplyTo.Size = new System.Drawing.Size(53, 13);
            this.lblReplyTo.TabIndex = 20;
            this.lblReplyTo.Text = "Reply-To:";
            // 
            // textBoxReplyTo
            // 
            this.textBoxReplyTo.Location = new System.Drawing.Point(62, 87);
            this.textBoxReplyTo.Name = "textBoxReplyTo";
            this.textBoxReplyTo.Size = new System.Drawing.Size(334, 20);
            this.textBoxReplyTo.TabIndex = 22;
            this.textBoxReplyTo.TextChanged += new System.EventHandler(this.textBoxReplyTo_TextChanged);
            // 
            // textBoxFrom
            // 
            this.textBoxFrom.Location = new System.Drawing.Point(62, 32);
            this.textBoxFrom.Name = "textBoxFrom";
            this.textBoxFrom.Size = new System.Drawing.Size(334, 20);
            this.textBoxFrom.TabIndex = 23;
            this.textBoxFrom.TextChanged += new System.EventHandler(this.textBoxFrom_TextChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(62, 63);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(182, 18);
            this.label1.TabIndex = 24;
            this.label1.Text = "Example: aaaa@bbbbb.ccc";
            // 
            // PropertyPage1
            // 
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.label4);
            this.Name = "PropertyPage1";
            this.Size = new System.Drawing.Size(428, 407);
            this.Dirty += new AddinExpress.MSO.ADXDirty_EventHandler(this.PropertyPage1_Dirty);
            this.Apply += new System.EventHandler(this.PropertyPage1_Apply);
            this.Load += new System.EventHandler(this.PropertyPage1_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
	}
	
	#endregion
}
