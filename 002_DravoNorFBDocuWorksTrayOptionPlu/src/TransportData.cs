using System.Runtime.InteropServices;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    ///  Communication partner information structure
    /// </summary>
    [ComVisible(true)]
    public struct PushCheckInfo
    {
        /// <summary>
        /// Cabinet ID
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string cabinetId;

        /// <summary>
        /// User ID
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string userName;

        /// <summary>
        /// Password
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string password;
    }

    /// <summary>
    /// Communication setting information structure
    /// </summary>
    [ComVisible(true)]
    public struct PushCommunicationOptions
    {
        /// <summary>
        /// LogFlag
        /// </summary>
        public bool logFlag;

        /// <summary>
        /// LogPath
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string logPath;

        /// <summary>
        /// LoginTimeOut
        /// </summary>
        public int loginTimeOut;

        /// <summary>
        /// OperationTimeOut
        /// </summary>
        public int operationTimeOut;

        /// <summary>
        /// User Agent
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string userAgent;
    }
}
