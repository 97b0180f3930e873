using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common
{
    /// <summary>
    /// Writes error and debug lines to the monthly log file. The log path is
    /// "folder|suffix"; the file is folder\dwextfwf_yyyyMM{suffix}.log.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Serializes writes from the polling threads.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// Writes an error line when logging is on.
        /// </summary>
        /// <param name="message">Log message.</param>
        /// <param name="logFlag">Log ON/OFF switch.</param>
        /// <param name="logPath">"folder|suffix".</param>
        public static void Error(string message, bool logFlag, string logPath)
        {
            if (logFlag)
            {
                Write(Constant.Log_Error, message, logPath);
            }
        }

        /// <summary>
        /// Writes a debug line. Callers check IsDebugMode first.
        /// </summary>
        /// <param name="message">Log message.</param>
        /// <param name="logPath">"folder|suffix".</param>
        public static void Debug(string message, string logPath)
        {
            Write(Constant.Log_Debug, message, logPath);
        }

        /// <summary>
        /// Writes an error line for an exception with its HRESULT.
        /// </summary>
        public static void HrError(string logPath, bool logFlag, string methodName, string logCode, string cabinetId, Exception e)
        {
            Error(CreateLogMessage(cabinetId + "," + logCode, methodName, e.HResult.ToString(Constant.HRESULT_INFO_FORMAT, CultureInfo.InvariantCulture), e.Message), logFlag, logPath);
        }

        /// <summary>
        /// Joins the fields of an error line.
        /// </summary>
        /// <returns>Comma-separated message.</returns>
        public static string CreateLogMessage(string message, string methodName, string hResult, string detail)
        {
            return string.Join(",", message, methodName, hResult, detail);
        }

        /// <summary>
        /// Joins the fields of a debug line.
        /// </summary>
        /// <returns>Comma-separated message.</returns>
        public static string CreateDebugMessage(string cabinetId, string logCode, string status, string info)
        {
            return string.Join(",", logCode, cabinetId, status, info);
        }

        /// <summary>
        /// Joins the fields of a debug line whose information is a list.
        /// </summary>
        /// <returns>Comma-separated message.</returns>
        public static string CreateDebugMessage(string cabinetId, string logCode, string status, ArrayList info)
        {
            return CreateDebugMessage(cabinetId, logCode, status, string.Join(",", info.ToArray()));
        }

        /// <summary>
        /// Debug mode is on when HKCU\REGEDITKEY_WF_KEY\DEBUG_MODE_POLLING is 1.
        /// </summary>
        /// <returns>true in debug mode.</returns>
        public static bool IsDebugMode()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Constant.REGEDITKEY_WF_KEY))
            {
                object value = key == null ? null : key.GetValue(Constant.REGEDITKEY_DEBUG_MODE_POLLING);
                return value != null && value.ToString() == "1";
            }
        }

        /// <summary>
        /// Appends one line to the log file; a failed write is dropped.
        /// </summary>
        private static void Write(string kind, string message, string logPath)
        {
            if (string.IsNullOrEmpty(logPath))
            {
                return;
            }

            string[] parts = logPath.Split(new[] { Constant.Dash[0] }, 2);
            string suffix = parts.Length > 1 ? parts[1] : string.Empty;
            CultureInfo culture = new CultureInfo(Constant.Format_Provide);
            string fileName = Constant.DWFolder_LogName + DateTime.Now.ToString(Constant.SubDateFormat, culture) + suffix + Constant.Log_Format;
            string line = kind + DateTime.Now.ToString(Constant.Log_DateTime_Format, culture) + "," + message;
            try
            {
                lock (lockObject)
                {
                    File.AppendAllText(Path.Combine(parts[0], fileName), line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
