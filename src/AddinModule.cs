/*
 * Loads a default From and Reply-To for the current Outlook profile from the user's registry and
 * applies them to new mail drafts. At startup, AddinModule_AddinStartupComplete builds the subject
 * tag and calls GetFrom. GetFrom fills OlFrom and OlReplyTo, and resolves the From text to an
 * address entry in oAEToSend. HandleNewItem reads those fields each time an inspector activates or
 * an inline response opens. PropertyPage1 reaches GetOLInfoByProfileName and getDllNameVersionTag
 * through CurrentInstance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Permissions;
using System.ComponentModel;
using System.Reflection;

using AddinExpress.MSO;

namespace SetFrom {
	#region ADD-IN MODULE

	/// <summary>
	/// COM registration records the class under this Guid and ProgId; the property page is
	/// registered the same way and named through PageType.
	/// </summary>
	[Guid("DE3A7249-2287-4000-A153-313122B68B9E"), ProgId("SetFrom.AddinModule")]
	public class AddinModule : AddinExpress.MSO.ADXAddinModule
	{

        /// <summary>
        /// The Outlook event source whose handlers are attached in InitializeComponent; it belongs
        /// to the components container and is disposed with it.
        /// </summary>
        private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookAppEvents1;
		private AddinExpress.MSO.ADXAddinAdditionalModuleItem adxAddinAdditionalModuleItem1;

		private IContainer components;
		public AddinModule()
		{
			Application.EnableVisualStyles();
			InitializeComponent();
		}
        /// <summary>
        /// The initial value is replaced at startup with getDllNameVersionTag(1). HandleNewItem
        /// both prefixes this tag to subjects and searches for it to avoid tagging twice.
        /// </summary>
        private String sDemoTag = "[DEMO]";
        /// <summary>
        /// Holds the two-character major version that forms the "NN.0" segment of the registry
        /// path; "16" is used until GetFrom reads Outlook's Version.
        /// </summary>
        private String sOLVersion = "16";

        /// <summary>
        /// Both are filled by GetFrom through out parameters; an empty string means no default is
        /// applied.
        /// </summary>
        private String OlFrom = String.Empty;
        private String OlReplyTo = String.Empty;

        /// <summary>
        /// The resolved entry for OlFrom. It stays null when From is empty or does not resolve, and
        /// then HandleNewItem leaves the sender untouched.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.AddressEntry oAEToSend = null;
        #region ADD-IN EXPRESS GENERATED AND MANAGED AREA - DO NOT MODIFY		
		public override IContainer GetContainer()
		{
			// The container is created lazily so GetContainer never returns null, even if called
			// before InitializeComponent.
			if (components == null)
				components = new Container();
			return components;
		}
       #region Add-in Express Automatic Code

		[ComRegisterFunction()]
		public static void AddinRegister(Type t)
		{
			ADXAddinModule.ADXRegister(t);
		}
		
		[ComUnregisterFunction()]
		public static void AddinUnregister(Type t)
		{
			ADXAddinModule.ADXUnregister(t);
		}
		
		public override void UninstallControls()
		{
			base.UninstallControls();
		}

		/// <summary>
		/// Yields null when the running module is not an AddinModule; PropertyPage1 dereferences it
		/// directly.
		/// </summary>
		public static new AddinModule CurrentInstance
		{
			get
			{
				return ADXAddinModule.CurrentInstance as AddinModule;
			}
		}

		/// <summary>
		/// Yields null when the host is not Outlook, which GetFrom checks before using it.
		/// </summary>
		public new Microsoft.Office.Interop.Outlook._Application OutlookApp 
		{
			get
			{
				return base.HostApplication as Microsoft.Office.Interop.Outlook._Application;
			}
		}
#endregion
		#endregion

		#region ADD-IN DESIGNER GENERATED AREA - DO NOT MODIFY		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			
			adxOutlookAppEvents1 = new AddinExpress.MSO.ADXOutlookAppEvents(components);
            adxAddinAdditionalModuleItem1 = new AddinExpress.MSO.ADXAddinAdditionalModuleItem(components);
           
			
			//
			// adxOutlookAppEvents1
			//
            this.adxOutlookAppEvents1.ItemSend += new ADXOlItemSend_EventHandler(this.adxOutlookAppEvents1_ItemSend);
            this.adxOutlookAppEvents1.InspectorActivate += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookAppEvents1_InspectorActivate);
            this.adxOutlookAppEvents1.InspectorClose += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookAppEvents1_InspectorClose);
            this.adxOutlookAppEvents1.ExplorerClose += new ADXOlExplorer_EventHandler(this.adxOutlookAppEvents1_ExplorerClose);
            this.adxOutlookAppEvents1.ItemLoad += new ADXOlItem_EventHandler(this.adxOutlookAppEvents1_ItemLoad);
            this.adxOutlookAppEvents1.ExplorerInlineResponse += new AddinExpress.MSO.ADXOlExplorerInlineResponse_EventHandler(this.adxOutlookAppEvents1_ExplorerInlineResponse);
            // 
			// AddinModule
			// 
			this.AddinName = "SetFrom";
			this.Description = "SetFrom allows you to specify the From:  and/or Reply-To: addresses to use for all outgoing emails by default.";
			this.AddinName = "SetFrom (DEMO)";
			this.Description = "SetFrom (DEMO) allows you to specify the From:  and/or Reply-To: addresses to use for all outgoing emails by default.";
            // 
            // adxAddinAdditionalModuleItem1
            // 
            this.Modules.Add(this.adxAddinAdditionalModuleItem1);
             
			this.PageTitle = "SetFrom";
			this.PageType = "SetFrom.PropertyPage1"; 
			this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;	
			this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
		}
		#endregion

        /// <summary>
        /// The tag is set first, then the defaults are read; items handled before this point see
        /// the initial field values.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            sDemoTag = getDllNameVersionTag(1);

            GetFrom();
        }

        public String getDllNameVersionTag(int mode)
        {
            String sDllName = String.Empty;
            try
            {
                sDllName = Assembly.GetExecutingAssembly().GetName().Name;
            }
            catch { }

            String sDllVer = String.Empty;
            try
            {
                sDllVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch { }

            String sTag = String.Empty;

            if (mode == 1)
            {
                sTag = "[" + sDllName + " DEMO]";
            }
            else
            {
                sTag = sDllName + " ver. " + sDllVer;
                sTag += " (DEMO)";
            }
            return sTag;
        }

        /// <summary>
        /// Every step is wrapped in a catch, so a failure stops the chain quietly. Fields not yet
        /// reached keep their previous values.
        /// </summary>
        private void GetFrom()
        {
            try
            {
                if (this.OutlookApp != null)
                {
                    Microsoft.Office.Interop.Outlook.NameSpace ns = null;
                    try
                    {
                        ns = this.OutlookApp.GetNamespace("MAPI");
                    }
                    catch { }
                    if (ns != null)
                    {
                        // For a version such as "16.0.1234.1000" this gives "16". A version
                        // shorter than two characters throws, and the outer catch then leaves all
                        // three fields unchanged.
                        sOLVersion = this.OutlookApp.Version.Substring(0, 2);
                        // The out arguments write straight into the fields, so both are reset to
                        // empty before the registry is read.
                        GetOLInfoByProfileName(ns.CurrentProfileName, sOLVersion, out OlFrom, out OlReplyTo);
                        if (!String.IsNullOrEmpty(OlFrom))
                        {
                            Microsoft.Office.Interop.Outlook.Recipient oRec = null;
                            try
                            {
                                oRec = ns.CreateRecipient(OlFrom);
                            }
                            catch { }
                            if (oRec != null)
                            {
                                try
                                {
                                    // Resolution runs against the address book; only a resolved
                                    // recipient yields an AddressEntry that can be assigned as
                                    // Sender.
                                    oRec.Resolve();
                                }
                                catch { }
                                if (oRec.Resolved)
                                {
                                    try
                                    {
                                        oAEToSend = oRec.AddressEntry;
                                    }
                                    catch { }
                                }
                                oRec = null;
                            }
                        }
                        ns = null;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds HKCU\Software\Microsoft\Office\&lt;ver&gt;.0\Outlook\Profiles\&lt;profile&gt;\
        /// followed by a fixed subkey name; for "16" and profile "Outlook" that is
        /// Software\Microsoft\Office\16.0\Outlook\Profiles\Outlook\... Both outputs are cleared
        /// first, so an empty profile name, a missing key or a missing value each yields "".
        /// </summary>
        public void GetOLInfoByProfileName(String sCurProfileName, String sOLVersion, out String OlFrom, out String OlReplyTo)
        {
            OlFrom = "";
            OlReplyTo = "";

            if (!String.IsNullOrEmpty(sCurProfileName))
            {
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser;
                String sPath = @"Software\Microsoft\Office\" + sOLVersion + @".0\Outlook\Profiles\" + sCurProfileName + @"\9375CFF0413111d3B88A00104B2A6676";

                Microsoft.Win32.RegistryKey olKey = null;
                try
                {
                    // The key is opened read-only; OpenSubKey returns null when the key does not
                    // exist.
                    olKey = rkey.OpenSubKey(sPath);
                }
                catch { }

                if (olKey != null)
                {
                    OlFrom = GetStrValueFromRegistry("From:", olKey);
                    OlReplyTo = GetStrValueFromRegistry("Reply-To:", olKey);

                    try
                    {
                        olKey.Close();
                    }
                    catch { }
                }
            }
        }

        private String GetStrValueFromRegistry(String sV, Microsoft.Win32.RegistryKey rkey)
        {
            String sOut = "";

            byte[] RegBytes = null;
            try
            {
                RegBytes = (byte[])rkey.GetValue(sV);
            }
            catch { }
            if (RegBytes != null)
            {
                sOut = System.Text.Encoding.Unicode.GetString(RegBytes).TrimEnd('\0');
            }

            return sOut.Trim() ;
        }

        /// <summary>
        /// Runs on every activation, so the same draft can be handled many times. Any exception,
        /// including "No inspector" from HandleNewItem, ends here.
        /// </summary>
        private void adxOutlookAppEvents1_InspectorActivate(object sender, object inspector, string folderName)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Inspector insp = (Microsoft.Office.Interop.Outlook.Inspector)inspector;
                if (insp != null)
                {
                    Object OlItem = insp.CurrentItem;
                    if (OlItem != null)
                    {
                        try
                        {
                            HandleNewItem(OlItem);
                        }
                        finally
                        {
                            // The item is released right away, so no COM reference to it is held
                            // between activations. The inspector is the event's own, and Add-in
                            // Express releases it.
                            Marshal.ReleaseComObject(OlItem);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Changes only MailItems with no EntryID that are not sent, which means drafts never
        /// saved. The sender is set only when it differs, and the tag is added only when missing,
        /// so repeated calls do not stack changes. The reply recipients, however, are rebuilt on
        /// every call.
        /// </summary>
        private void HandleNewItem(Object itemObject)
        {
            Boolean hasInspector = true;

            Microsoft.Office.Interop.Outlook.MailItem OlMailItem = null;
            try
            {
                // Non-mail items such as meeting requests come back as null and are skipped.
                OlMailItem = itemObject as Microsoft.Office.Interop.Outlook.MailItem;
            }
            catch { }

            if (OlMailItem != null)
            {
                if (String.IsNullOrEmpty(OlMailItem.EntryID) && (!OlMailItem.Sent))
                {
                    if (oAEToSend != null)
                    {
                        if ((OlMailItem.Sender == null) || (!OlMailItem.Sender.Equals(oAEToSend)))
                        {
                            try
                            {
                                OlMailItem.Sender = oAEToSend;
                            }
                            catch { }
                        }
                    }


                    Microsoft.Office.Interop.Outlook.Recipients oRecs = null;
                    try
                    {
                        oRecs = OlMailItem.ReplyRecipients;
                    }
                    catch { }
                    if (oRecs != null)
                    {
                        // Recipients are 1-based, so removing from Count down to 1 keeps the lower
                        // indexes valid; with three entries it removes 3, then 2, then 1.
                        int iRecs = oRecs.Count;
                        while (iRecs > 0)
                        {
                            OlMailItem.ReplyRecipients.Remove(iRecs);
                            iRecs--;
                        }
                        // With an empty OlReplyTo the reply list is left cleared.
                        if (!String.IsNullOrEmpty(OlReplyTo))
                        {
                            OlMailItem.ReplyRecipients.Add(OlReplyTo);
                        }
                    }

                    // A null subject becomes the bare tag. A subject "Hello " becomes "[SetFrom
                    // DEMO] Hello", and a subject that already contains the tag stays as it is.
                    if (OlMailItem.Subject == null)
                    {
                        OlMailItem.Subject = sDemoTag;
                    }
                    else
                    {
                        if (!OlMailItem.Subject.Contains(sDemoTag))
                        {
                            OlMailItem.Subject = sDemoTag + " " + OlMailItem.Subject.Trim();
                        }
                    }

                    Microsoft.Office.Interop.Outlook.Inspector OlInsp = null;
                    try
                    {
                        // GetInspector is only a probe. If it throws, the exception is raised
                        // at the end. The caller releases the mail item it handed in.
                        OlInsp = OlMailItem.GetInspector;
                    }
                    catch {
                        hasInspector = false;
                    }

                    // A successful probe returns an inspector reference, which is released at once
                    // so it is not held.
                    if (hasInspector)
                    {
                        if (OlInsp != null)
                        {
                            try
                            {
                                Marshal.ReleaseComObject(OlInsp);
                            }
                            catch { }
                        }
                    }
                }

                // hasInspector is false only when GetInspector threw, so the exception reaches the
                // caller's catch after the draft has already been changed.
                if (!hasInspector)
                {
                    throw new System.Exception("No inspector");
                }
            }
        }

        private void adxOutlookAppEvents1_ItemLoad(object sender, object item)
        {
        }

        /// <summary>
        /// Reads the open explorer count into expCnt; the finally block releases the Explorers
        /// collection even when Count throws.
        /// </summary>
        private void adxOutlookAppEvents1_ExplorerClose(object sender, object explorer)
        {
            Int32 expCnt = 0;
            
            Microsoft.Office.Interop.Outlook._Explorers oExps = null;
            try
            {
                oExps = OutlookApp.Explorers;
                expCnt = oExps.Count;
            }
            catch { }
            finally
            {
                if (oExps != null)
                  Marshal.ReleaseComObject(oExps);
            }
            

        }




        private void adxOutlookAppEvents1_ItemSend(object sender, ADXOlItemSendEventArgs e)
        {
        }

        private void adxOutlookAppEvents1_InspectorClose(object sender, object inspector, string folderName)
        {

        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            HandleAddinBeginShutdown();
        }

        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            HandleAddinBeginShutdown();
        }

        /// <summary>
        /// The shutdown handler runs here only when the module's shutdown behaviour is
        /// obOutlookOnQuit.
        /// </summary>
        private void adxOutlookEvents_Quit(object sender, EventArgs e)
        {
            if (base.OutlookShutdownBehavior == OutlookShutdownBehavior.obOutlookOnQuit)
            {
                HandleAddinBeginShutdown();
            }
        }

        private void HandleAddinBeginShutdown()
        {

        }

        /// <summary>
        /// Inline replies in the reading pane raise no inspector activation, so this is the path
        /// that applies the defaults to them; exceptions are swallowed.
        /// </summary>
        private void adxOutlookAppEvents1_ExplorerInlineResponse(object sender, object itemObject)
        {
            try
            {
                if (itemObject != null)
                {
                    // The item is the event's own, and Add-in Express releases it.
                    HandleNewItem(itemObject);
                }
            }
            catch { }
        }
    }
	#endregion
}
