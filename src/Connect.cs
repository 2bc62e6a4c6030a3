using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Interop.Outlook;

namespace ralvario
{
    /// The add-in's entry point: Outlook calls it when it loads and unloads the add-in

    [ComVisible(true), ProgId("ralvario.Connect")]
    public class Connect : IDTExtensibility2
    {
        /// <summary>
        /// Raised with the message of a failed auto-detach; each explorer logs it.
        /// </summary>
        public static event NewErrMsgDelegate NewErrMsg;

        private Application _application;
        private Explorers _explorers;
        private Microsoft.Office.Interop.Outlook.Items _inboxItems;

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            try
            {
                LicenseMan.checkLicenseAtStartup();
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("Fail to check the license at startup. Err: " + ex.Message);
            }
            Config.init();

            _application = (Application)application;
            _explorers = new Explorers(_application.Explorers);
            _application.OptionsPagesAdd += new ApplicationEvents_11_OptionsPagesAddEventHandler(Application_OptionsPagesAdd);
            _inboxItems = _application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Items;
            _inboxItems.ItemAdd += new ItemsEvents_ItemAddEventHandler(Items_ItemAdd);
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            _inboxItems.ItemAdd -= new ItemsEvents_ItemAddEventHandler(Items_ItemAdd);
            _application.OptionsPagesAdd -= new ApplicationEvents_11_OptionsPagesAddEventHandler(Application_OptionsPagesAdd);
            _inboxItems = null;
            _explorers = null;
            _application = null;
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        private void Application_OptionsPagesAdd(PropertyPages pages)
        {
            pages.Add(new Options(), "");
        }

        private void Items_ItemAdd(object item)
        {
            if (!Config.autodetach)
            {
                return;
            }

            string errMsg = null;
            try
            {
                if (!LicenseMan.checkLicenseAtRuntime(1))
                {
                    errMsg = "Your evaluation period has ended or you have exceeded the item limit. Please purchase a valid license at http://www.vendor.example.";
                }
                else if (Attach.convertToCloud(item, out errMsg))
                {
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("Fail to auto detach. Error msg: " + ex.Message);
                errMsg = "Caught exception during auto detach. Err: " + ex.Message;
            }

            if (NewErrMsg != null)
            {
                NewErrMsg(errMsg);
            }
        }
    }
}
