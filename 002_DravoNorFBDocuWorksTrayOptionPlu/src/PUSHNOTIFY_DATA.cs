namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Polling response information
    /// </summary>
    [ComVisible(true)]
    public struct PUSHNOTIFY_DATA
    {
        /// <summary>
        /// Channel
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string channel;

        /// <summary>
        /// Status code
        /// </summary>
        public StatusCode statusCode;

        /// <summary>
        /// Detailed response server information
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string message;

        /// <summary>
        /// Response information
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string data;
    }
}
