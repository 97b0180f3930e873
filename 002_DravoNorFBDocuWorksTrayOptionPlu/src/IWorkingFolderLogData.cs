using System;
using System.Runtime.InteropServices;
using System.Data;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    /// Push communication COM interface definition based on IWorkingFolderLogData
    /// </summary>
    [ComVisible(true), Guid("050AE3D9-DEB7-411a-8EDB-74D74FB2550D"),InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWorkingFolderLogData
    {
        /// <summary>
        /// Initialize Communication object
        /// </summary>
        /// <param name="pollingAddress">WFS Polling URI</param>
        /// <param name="options">Communication setting information structure</param>
        /// <param name="proxyInfo">Proxy communication setting information structure</param>
        void Initialize(string pollingAddress, PushCommunicationOptions options, ProxyInfo proxyInfo);

        /// <summary>
        /// Get log data
        /// </summary>
        /// <param name="checkInfo">Communication partner information structure</param>
        /// <param name="options">Communication setting information structure</param>
        /// <param name="strFolderId">Top folder ID of extraction target</param>
        /// <param name="strEventType">Event type of extraction target</param>
        /// <param name="strOperatedDateFrom">Extraction start date in UTC format.</param>
        /// <param name="strOperatedDateTo">Extraction end date in UTC format.</param>
        /// <param name="strLimit">maximum acquisition.</param>
        /// <param name="blnlimited">Judgment of whether the maximum acquisition was exceeded</param>
        DataTable GetLogDataFromWFS(PushCheckInfo checkInfo, PushCommunicationOptions options, string strFolderId, string strEventType, string strOperatedDateFrom, string strOperatedDateTo, string strLimit, out bool blnlimited);

        /// <summary>
        /// Not use for WTO Rule.
        /// </summary>
        void SetUserCanceled();
    }
}
