namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Threading;
    using System.Windows.Forms;

    using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
    using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.CommonResources;
    using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOForms;
    using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOResources;

    using Microsoft.Win32;

    /// <summary>
    /// Module Class for WebFileStorage
    /// </summary>
    public class DWTOModuleCustom
    {
        /// <summary>
        /// Pass parameter when download, upload, delete.
        /// </summary>
        private static int countUploadOrDownload;

        /// <summary>
        /// Create Wizard Help ID
        /// </summary>
        private const int CreateWizardHelpID = 11;

        /// <summary>
        /// HRESULT for a request type that is not implemented.
        /// </summary>
        private const int HResultNotImplemented = DWTOError.DWTO_E_NOTIMPL;

        /// <summary>
        /// HRESULT for an operation cancelled by the user.
        /// </summary>
        private const int HResultCancelled = DWTOError.DWTO_E_CANCELED;

        /// <summary>
        /// HRESULT for an invalid operation.
        /// </summary>
        private const int HResultInvalidOperation = DWTOError.DWTO_E_INVALID_OPERATION;

        /// <summary>
        /// HRESULT for a request that cannot be accepted.
        /// </summary>
        private const int HResultRequestNotAccepted = unchecked((int)0x80070047);

        /// <summary>
        /// HRESULT for an unexpected failure.
        /// </summary>
        private const int HResultUnexpected = DWTOError.DWTO_E_UNEXPECTED;

        /// <summary>
        /// Constructor to pass the object
        /// </summary>
        public DWTOModuleCustom()
        {
        }

        /// <summary>
        /// TrayUpdateInfo struct
        /// </summary>
        private struct TrayUpdateInfo
        {
            /// <summary>
            /// trayListener
            /// </summary>
            public IDWTOTrayListener listener;

            /// <summary>
            /// The time interval.
            /// </summary>
            public uint interval;

            /// <summary>
            /// A list of files in a folder.
            /// </summary>
            public IList<string> fileInfoList;
        }

        /// <summary>
        /// Pass parameter when download, upload, delete.
        /// </summary>
        public static int CountUploadOrDownload
        {
            get { return countUploadOrDownload; }
            set { countUploadOrDownload = value; }
        }

        /// <summary>
        /// The template to use as the file property for update checking.
        /// </summary>
        private const string FilePropertyTemplate = "<Name>{0}<ID>{1}<ModifiedDate>{2}";

        /// <summary>
        /// The background thread for update monitoring.
        /// </summary>
        private Thread updateThread;

        /// <summary>
        /// The default auto update interval. (3 minutes)
        /// </summary>
        private const uint DefaultAutoUpdateInterval = 180;

        /// <summary>
        /// The list of registered listeners and retained information for update monitoring.
        /// </summary>
        private List<TrayUpdateInfo> trayUpdateInfoList = new List<TrayUpdateInfo>();

        /// <summary>
        /// The time interval.
        /// </summary>
        private uint interval;

        /// <summary>
        /// The module capabilities.
        /// </summary>
        private DWTOEXT_PLUGIN_CAPS moduleCaps;

        /// <summary>
        /// The thread showing the setting form.
        /// </summary>
        private Thread showSettingFormThread;

        /// <summary>
        /// Gets the time interval.
        /// </summary>
        private uint Interval
        {
            get
            {
                // A nonzero cached value is returned as is, so the registry is read at most once
                // per instance after a successful read.
                if (0 != this.interval)
                {
                    return this.interval;
                }

                RegistryKey rKey = null;
                try
                {
                    // A missing key or value makes rKey or the cast fail, and the catch then falls
                    // back to the default of 180 seconds.
                    rKey = Registry.CurrentUser.OpenSubKey(DWTORegisterInfo.subKey);
                    int intervalResult = (int)rKey.GetValue(DWTORegisterInfo.AutoUpdateInterval);
                    // The registry value is taken as minutes and stored as seconds; for example, a
                    // value of 5 gives 300.
                    this.interval = (uint)(intervalResult * 60);
                }
                catch
                {
                    // Any read or cast failure, including a value that is not a DWORD, uses the
                    // default interval.
                    this.interval = DefaultAutoUpdateInterval;
                }
                finally
                {
                    if (rKey != null)
                    {
                        rKey.Close();
                    }
                }

                return this.interval;
            }
        }

        /// <summary>
        /// Gets the value which show the module capabilities.
        /// </summary>
        private DWTOEXT_PLUGIN_CAPS ModuleCaps
        {
            get
            {
                RegistryKey rKey = null;
                try
                {
                    rKey = Registry.LocalMachine.OpenSubKey(DWTORegisterInfo.subKey);
                    // A missing key throws inside the try, and the empty catch leaves the
                    // capabilities unchanged.
                    if ((int)rKey.GetValue(DWTORegisterInfo.IntervalModule) > 0)
                    {
                        // The flag is only ever ORed in and never cleared, so once set it stays
                        // set for this instance even if the registry value later drops to zero.
                        this.moduleCaps |= DWTOEXT_PLUGIN_CAPS.DWTOEXT_CAPS_INTERVALMODULE;
                    }
                }
                catch
                {
                }
                finally
                {
                    if (rKey != null)
                    {
                        rKey.Close();
                    }
                }

                return this.moduleCaps;
            }
        }

        /// <summary>
        /// Gets a module's capability.
        /// </summary>
        /// <param name="nType">Information to be returned.</param>
        /// <param name="pnCaps">Capbility to the instance.</param>
        public void GetCaps(uint nType, out uint pnCaps)
        {
            pnCaps = 0;

            // Check whether the argument is valid.
            switch (nType)
            {
                case (uint)DWTOEXT_CAPSTYPE.DWTOEXT_CAPSTYPE_PLUGINCAPS:
                    pnCaps = (uint)this.ModuleCaps;
                    break;
                case (uint)DWTOEXT_CAPSTYPE.DWTOEXT_CAPSTYPE_INTERVALMODULE:
                    // This getter also fills the cached interval that the update thread sleeps on.
                    pnCaps = this.Interval;
                    break;
                default:
                    // Any other info type is reported to the caller as not implemented.
                    DWTOTray.ThrowExceptionForHResult(HResultNotImplemented);
                    break;
            }
        }

        /// <summary>
        /// Set TrayOption Info to the instance.
        /// </summary>
        /// <param name="trayOptionInfo">TrayOption Info</param>
        public static void SetTrayOptionInfo(IDWTOTrayOptionInfo trayOptionInfo)
        {
            // Set the local folder to save cache.
            string cacheFolderPath = null;
            trayOptionInfo.GetCacheFolderPath(out cacheFolderPath);
            DWTOThumbCache.CacheFolderPath = cacheFolderPath;
            DWTOLocalFilePathCache.CacheFolderPath = cacheFolderPath;

            // Set the local folder to save log.
            string logFolderPath = null;
            trayOptionInfo.GetLogFolderPath(out logFolderPath);
            DWTOWebAPIOperation.LogFolderPath = logFolderPath;
        }

        /// <summary>
        /// Get the DocuWorks Trays Option name and the description (depending on the language at Trays Option).
        /// </summary>
        /// <param name="pName">Get DocuWorks Trays Option name.[out, string] Plug in name.</param>
        /// <param name="pExplanation">Get the explanation for this Plug-in (description).[out, string] Description of the plug</param>
        public static void GetPluginName(out string pName, out string pExplanation)
        {
            pName = DWTOWFResource.PluginName;
            pExplanation = DWTOWFResource.PluginExplanation;
        }

        /// <summary>
        /// Get the Plugin page information of the trays Option.
        /// </summary>
        /// <param name="pOperationInfo">Get the operationInfo of the plugin page.[out, string] Operation info.</param>
        /// <param name="pNotes">Get the Notes of the plugin page.[out, string] Special notes</param>
        public static void GetPluginPageInfo(out string pOperationInfo, out string pNotes)
        {
            pOperationInfo = DWTOWFResource.PluginPageOperationInfo;
            pNotes = DWTOWFResource.PluginPageNotes;
        }

        /// <summary>
        /// get trays object when select tray.
        /// </summary>
        /// <param name="hwndOwner">Owner window handle</param>
        /// <param name="pData">Common data object that plugin can set.</param>
        /// <param name="pAddress">Web app.The URL of address</param>
        /// <param name="fileOperation">FileOperation</param>
        public static void SelectTray(IntPtr hwndOwner, object pData, out string pAddress, IDWTOFileOperation fileOperation)
        {
            pAddress = string.Empty;
            using (DWTOWFAddressTreeForm selectTray = new DWTOWFAddressTreeForm(fileOperation))
            {
                // web api operation
                DWTOWebAPIOperation_GetCabinetList webAPIop = new DWTOWebAPIOperation_GetCabinetList();
                // The login checkbox is shown for an interactive tray selection.
                DWTOWebAPIOperation.IsHideLoginCb = false;
                // A failed sign-in throws here, before the tree is filled or the dialog is shown.
                DWTOTray.ThrowExceptionForHResult(DWTOWebAPIOperation.StartOperationWithAuth(webAPIop, hwndOwner));
                selectTray.FillTree(webAPIop.GetCabinetNodes());

                // show
                if (selectTray.ShowDialog(new NativeWindow(hwndOwner)) != DialogResult.OK)
                {
                    // When the user cancels, the cancelled HRESULT is thrown, so pAddress stays
                    // empty and no data is stored.
                    DWTOTray.ThrowExceptionForHResult(HResultCancelled);
                }

                // get url info
                DWTOUrlInfo urlinfo = selectTray.UrlInfo;

                pAddress = urlinfo.WebAddress;
                IDWTOPersistData dwtoFileSystem = (IDWTOPersistData)pData;
                // These keys are the persisted tray data; readers of the tray data must use the
                // same names.
                dwtoFileSystem.AddData("ServerURL", urlinfo.Server);
                dwtoFileSystem.AddData("CabinetID", urlinfo.CabinetID);
                dwtoFileSystem.AddData("FolderID", urlinfo.FolderID);
                dwtoFileSystem.AddData("TRAY_REAL_ADDRESS", urlinfo.WebAddress);
            }
        }

        /// <summary>
        /// Get plugin menu name.
        /// </summary>
        /// <param name="pName">Get plugin menu name.[out, string] Menu name</param>
        public static void GetName(out string pName)
        {
            pName = DWTOWFResource.PluginMenuName;
        }

        /// <summary>
        /// Open setting window
        /// </summary>
        /// <param name="hwndOwner">handle of window</param>
        public void DoMenu(IntPtr hwndOwner)
        {
            // Only one setting form is shown at a time; a second menu request is ignored while the
            // form's thread exists.
            if (this.showSettingFormThread == null)
            {
                this.showSettingFormThread = new Thread(new ParameterizedThreadStart(ShowSettingForm));
                this.showSettingFormThread.Start(new NativeWindow(hwndOwner));
            }
        }

        /// <summary>
        /// Show setting form if thread is not null
        /// </summary>
        /// <param name="obj">handle of window</param>
        private void ShowSettingForm(object obj)
        {
            // A new thread does not take on the host's language, so both cultures are set before
            // the form loads its resources.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(DWTOModule.LocaleLanguage);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(DWTOModule.LocaleLanguage);

            NativeWindow hwndOwner = obj as NativeWindow;
            using (DWTOWFSettingForm settingForm = new DWTOWFSettingForm())
            {
                settingForm.StartLoginFlag = DWTOWebAPIOperation.StartLoginFlag;
                // Any result other than Cancel keeps the flag edited in the form.
                if (settingForm.ShowDialog(hwndOwner) != DialogResult.Cancel)
                {
                    DWTOWebAPIOperation.StartLoginFlag = settingForm.StartLoginFlag;
                }
            }

            // Clearing the field lets the menu open the form again.
            this.showSettingFormThread = null;
        }

        /// <summary>
        /// Register the listener for update monitoring.
        /// </summary>
        /// <param name="pListener">The listener interface pointer for update monitoring notification.</param>
        /// <param name="nInterval">The time interval.</param>
        public void RegisterListener(object pListener, uint nInterval)
        {
            TrayUpdateInfo info;
            // The cast throws InvalidCastException if the object is not a tray listener.
            info.listener = (IDWTOTrayListener)pListener;
            info.interval = nInterval;
            // A null list marks the first check, so the first successful check always notifies.
            info.fileInfoList = null;
            lock (this.trayUpdateInfoList)
            {
                this.trayUpdateInfoList.Add(info);
            }
        }

        /// <summary>
        /// Unregister the listener for update monitoring.
        /// </summary>
        /// <param name="pListener">The listener interface pointer for update monitoring notification.</param>
        public void UnregisterListener(object pListener)
        {
            // The loop stops right after the removal, because changing the list while enumerating
            // it would make the next MoveNext throw. The lock keeps the update thread's pass out.
            lock (this.trayUpdateInfoList)
            {
                foreach (TrayUpdateInfo info in this.trayUpdateInfoList)
                {
                    if (info.listener.Equals(pListener))
                    {
                        this.trayUpdateInfoList.Remove(info);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Start update monitoring.
        /// </summary>
        public void StartUpdate()
        {
            // Each call starts a new thread and overwrites the field, so only the latest thread
            // can be stopped.
            this.updateThread = new Thread(new ThreadStart(this.UpdateThreadProc));
            this.updateThread.Start();
        }

        /// <summary>
        /// Stop update monitoring.
        /// </summary>
        public void StopUpdate()
        {
            if (null == this.updateThread)
            {
                return;
            }

            try
            {
                // Any failure to abort is reported as an invalid operation, and the field is
                // cleared either way.
                this.updateThread.Abort();
            }
            catch (Exception)
            {
                DWTOTray.ThrowExceptionForHResult(HResultInvalidOperation);
            }
            finally
            {
                this.updateThread = null;
            }
        }

        /// <summary>
        /// Thread procedure
        /// </summary>
        private void UpdateThreadProc()
        {
            while (true)
            {
                // Each entry is written back because the struct is a copy, and the updated file
                // list must persist for the next pass. The lock keeps listeners from being added
                // or removed during the pass.
                lock (this.trayUpdateInfoList)
                {
                    for (int i = 0; i < this.trayUpdateInfoList.Count; i++)
                    {
                        this.trayUpdateInfoList[i] = CheckUpdate(this.trayUpdateInfoList[i]);
                    }
                }

                // The property reads the interval (or its default) when GetCaps has not yet run.
                Thread.Sleep((int)this.Interval * 1000);
            }
        }

        /// <summary>
        /// Monitor whether various lists have been updated.
        /// </summary>
        /// <param name="updateInfo">The struct for retaining update info.</param>
        /// <returns>The struct for retaining update info.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private static TrayUpdateInfo CheckUpdate(TrayUpdateInfo updateInfo)
        {
            try
            {
                IntPtr pIUnknown = IntPtr.Zero;
                updateInfo.listener.GetTray(out pIUnknown);
                // The listener hands back a raw IUnknown pointer, which must wrap a DWTOTray or
                // the cast throws and the catch skips this pass.
                DWTOTray trayObject = (DWTOTray)Marshal.GetObjectForIUnknown(pIUnknown);
                Marshal.Release(pIUnknown);

                DWTOUrlInfo urlInfo = trayObject.CustomTray.UrlInfo;

                wfolderCommunicationModel.ObjectNode[] objectNode = null;
                // The copy gets this tray's cabinet ID before the request is sent.
                wfolderCommunicationModel.CheckInfo authInfo = DWTOWebAPIOperation.AuthInfo;
                authInfo.cabinetId = urlInfo.CabinetID;
                bool getFolder = false;
                bool getFile = true;
                DWTOWebAPIOperation.WebapiServer.GetObjectList2(authInfo, DWTOWebAPIOperation.WebapiOptions, urlInfo.FolderID, out objectNode, getFolder, getFile);

                // A null result, or an empty folder before any file was seen, keeps the previous
                // list and sends no notification; emptying a folder is reported below.
                if (null == objectNode || (objectNode.Length == 0 && null == updateInfo.fileInfoList))
                {
                    return updateInfo;
                }

                IList<string> newFileInfoList = new List<string>();
                bool isNeedListenerNotify = false;

                foreach (wfolderCommunicationModel.ObjectNode node in objectNode)
                {
                    if (node.objectType == (long)wfolderCommunicationModel.ObjectType.File)
                    {
                        // The name, ID and modified date form one key, so a rename, replacement or
                        // edit of a file gives a key not seen before.
                        string filePropertyWithModifiedTime =
                            string.Format(
                                CultureInfo.InvariantCulture,
                                FilePropertyTemplate,
                                node.name,
                                node.uri,
                                node.modifiedDate);
                        newFileInfoList.Add(filePropertyWithModifiedTime);

                        if ((null == updateInfo.fileInfoList) ||
                            (!updateInfo.fileInfoList.Contains(filePropertyWithModifiedTime)))
                        {
                            isNeedListenerNotify = true;
                        }
                    }
                }

                // A count change catches deletions, which the lookup above cannot see.
                if ((null == updateInfo.fileInfoList) ||
                    (newFileInfoList.Count != updateInfo.fileInfoList.Count))
                {
                    isNeedListenerNotify = true;
                }

                if (isNeedListenerNotify)
                {
                    // The stored list only changes when a notification is sent.
                    updateInfo.fileInfoList = newFileInfoList;
                    updateInfo.listener.NotifyUpdate();
                }

                return updateInfo;
            }
            catch
            {
                // Any failure, such as network or COM errors, keeps the old state so the next pass
                // tries again.
                return updateInfo;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DWTOModuleCustom()
        {
            // Close ConstMonitor
            DWTOModule.CloseMonitor();

            // Delete files in the registered download folder.
            DWTOTray.ClearLocalTempFiles();

            // The list is copied first so the loop does not run over the shared list while logout
            // may change it.
            List<string> cabinetsToLogOut = new List<string>();
            cabinetsToLogOut.AddRange(DWTOWebAPIOperation.LoginedCabinetList);
            foreach (string cabinet in cabinetsToLogOut)
            {
                wfolderCommunicationModel.CheckInfo authInfo = DWTOWebAPIOperation.AuthInfo;
                authInfo.cabinetId = cabinet;
                try
                {
                    // Each cabinet's logout failure is ignored, so the remaining cabinets still
                    // get logged out.
                    DWTOWebAPIOperation.WebapiServer.Logout(authInfo, DWTOWebAPIOperation.WebapiOptions);
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }
        }

        /// <summary>
        ///  Display of the help screen.
        /// </summary>
        public void ShowHelp()
        {
            try
            {
                ExcuteDWTOWinHelp excuteDWTOWinHelp = new ExcuteDWTOWinHelp();
                excuteDWTOWinHelp.ExCuteDLL(CreateWizardHelpID);
            }
            catch (System.Security.SecurityException)
            {
                // Security and IO failures map to a not-accepted HRESULT; anything else maps to
                // unexpected.
                DWTOTray.ThrowExceptionForHResult(HResultRequestNotAccepted);
            }
            catch (IOException)
            {
                DWTOTray.ThrowExceptionForHResult(HResultRequestNotAccepted);
            }
            catch (Exception)
            {
                DWTOTray.ThrowExceptionForHResult(HResultUnexpected);
            }
        }
    }
}
