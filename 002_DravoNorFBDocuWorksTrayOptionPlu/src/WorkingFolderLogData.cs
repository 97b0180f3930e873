/*
 * Fetches a WFS folder's operation events as a DataTable, with one login, events request and
 * logout per call. Initialize must run first, because GetLogDataFromWFS builds every address from
 * the stored polling address and uses the stored proxy. Each call creates its own CookieContainer,
 * which carries the session from DoLogin to the events GET and on to DoLogout. Failures are
 * logged, and HTTP errors are handed to Utility.ParseLogDataFromWFS before the original exception
 * is rethrown.
 */
using System;
using System.Data;
using System.Net;
using System.Runtime.InteropServices;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    /// Reads the event log of a WFS folder: log in to the cabinet, get its events, log out.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6B0E3C2A-5D1F-4E8B-9A47-2F6C1D83B950")]
    public class WorkingFolderLogData : IWorkingFolderLogData
    {
        /// <summary>
        /// Shared by every call; its UserCancel flag is how SetUserCanceled stops a request in
        /// progress.
        /// </summary>
        private Utility utility = new Utility();

        private string logDataPollingAddress;

        private ProxyInfo logDataProxyInfo;

        /// <summary>
        /// Keeps the WFS address and proxy; the options are taken again by each request.
        /// </summary>
        public void Initialize(string pollingAddress, PushCommunicationOptions options, ProxyInfo proxyInfo)
        {
            logDataPollingAddress = pollingAddress;
            logDataProxyInfo = proxyInfo;
        }

        /// <summary>
        /// strEventType is a whole query term (Constant.CHILDDOCUMENT, EVENTTYPE_OBJECT, EVENTTYPE_DOCUMENT).
        /// Returns null when nothing was logged or the user canceled; server errors become the
        /// COMException of ParseLogDataFromWFS.
        /// </summary>
        public DataTable GetLogDataFromWFS(PushCheckInfo checkInfo, PushCommunicationOptions options, string strFolderId, string strEventType, string strOperatedDateFrom, string strOperatedDateTo, string strLimit, out bool blnlimited)
        {
            blnlimited = false;
            CookieContainer cookieContainer = new CookieContainer();
            string statusCode = string.Empty;
            // The base is the polling address, then the API path, then the cabinet id and Virgule,
            // so the notification or object path can be appended directly. Path.Combine inserts a
            // separator only when the left part does not already end with one.
            string cabinetAddress = System.IO.Path.Combine(System.IO.Path.Combine(logDataPollingAddress, Constant.PollingApi), checkInfo.cabinetId + Constant.Virgule);
            string result = string.Empty;

            try
            {
                result = utility.DoLogin(checkInfo, cabinetAddress + Constant.PollingNotification, cookieContainer, out statusCode, logDataProxyInfo, options);
            }
            catch (WebException ex)
            {
                Logger.HrError(options.logPath, options.logFlag, Constant.DWWF_LOG_DOLOGINFORLOGDATA, Constant.LogCode[(int)ATCErrorCode.UNKNOWN], checkInfo.cabinetId, ex);
                // Receives only the exception message; if it does not throw its own exception, the
                // WebException is rethrown unchanged.
                utility.ParseLogDataFromWFS(checkInfo, options, ex.Message);
                throw;
            }

            // A cancel during login returns null with no logout, because the try/finally below has
            // not been entered yet.
            if (result == Constant.CancelWithStart)
            {
                return null;
            }

            // The login answered, but not with OK. This is logged and thrown as a COMException
            // carrying the POLLING_NOT_EXIST client HRESULT, again without a logout.
            if (statusCode != Constant.OK)
            {
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + ErrorMessageCreator.GetClientLogCode(Constant.GetLogDataFromWFSMethodName, (int)HResult_Client.POLLING_NOT_EXIST), Constant.DWWF_LOG_DOLOGINFORLOGDATA, string.Empty, statusCode), options.logFlag, options.logPath);
                throw new COMException(string.Empty, Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_NOT_EXIST]);
            }

            try
            {
                // The folder id, event type, dates and limit are concatenated into the query
                // exactly as given; nothing here escapes them.
                string jsonText = GetLogDataByHttp(checkInfo, options, cabinetAddress + Constant.OBJECT + strFolderId + Constant.Virgule + Constant.EVENT + strEventType
                    + Constant.AND + Constant.OPERATEDDATEFROM + strOperatedDateFrom
                    + Constant.AND + Constant.OPERATEDDATETO + strOperatedDateTo
                    + Constant.AND + Constant.MAX + strLimit, cookieContainer);
                // This checks Constant.Cancel, not CancelWithStart as at login; the finally block
                // still logs out.
                if (jsonText == Constant.Cancel)
                {
                    return null;
                }

                try
                {
                    // Only the parser sets blnlimited; every earlier return leaves it false.
                    return DWJsonParse.GetDeserializedDataTable(jsonText, out blnlimited);
                }
                catch (COMException ex)
                {
                    Logger.HrError(options.logPath, options.logFlag, Constant.DWWF_LOG_GETDESERIALIZEDDATATABLE, Constant.LogCode[(int)ATCErrorCode.UNKNOWN], checkInfo.cabinetId, ex);
                    throw;
                }
            }
            finally
            {
                try
                {
                    // Runs on every exit after a successful login, whether success, cancel or
                    // exception, so the session is closed. statusCode is overwritten here but
                    // never read.
                    utility.DoLogout(cabinetAddress + Constant.PollingNotification, cookieContainer, out statusCode, logDataProxyInfo, options);
                }
                catch (Exception ex)
                {
                    // The events are already read; a failed logout is only logged.
                    Logger.HrError(options.logPath, options.logFlag, Constant.DWWF_LOG_DOLOGOUTFORLOGDATA, Constant.LogCode[(int)ATCErrorCode.UNKNOWN], checkInfo.cabinetId, ex);
                }
            }
        }

        /// <summary>
        /// Stops the request in progress; SendRequestForGet clears the flag when it ends.
        /// </summary>
        public void SetUserCanceled()
        {
            utility.UserCancel = true;
        }

        /// <summary>
        /// GETs the events; an error answer of the server is thrown by ParseLogDataFromWFS.
        /// </summary>
        private string GetLogDataByHttp(PushCheckInfo checkInfo, PushCommunicationOptions options, string eventsAddress, CookieContainer cookieContainer)
        {
            string statusCode;
            try
            {
                return utility.SendRequestForGet(eventsAddress, cookieContainer, out statusCode, logDataProxyInfo, options);
            }
            catch (WebException ex)
            {
                Logger.HrError(options.logPath, options.logFlag, Constant.DWWF_LOG_GETLOGDATABYHTTP, Constant.LogCode[(int)ATCErrorCode.UNKNOWN], checkInfo.cabinetId, ex);
                utility.ParseLogDataFromWFS(checkInfo, options, ex.Message);
                throw;
            }
        }
    }
}
