using System.Runtime.InteropServices;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    /// Log information
    /// </summary>
    [ComVisible(true)]
    public struct LogInfo
    {
        /// <summary>
        /// Log ON/OFF switch
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool logFlag;

        /// <summary>
        /// Folder name of logs
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string logPath;
    }
}
