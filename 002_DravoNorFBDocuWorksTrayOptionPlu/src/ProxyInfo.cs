using System.Runtime.InteropServices;
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    /// Proxy communication information structure
    /// </summary>
    [ComVisible(true)]
    public struct ProxyInfo
    {
        /// <summary>
        /// URI information which indicate the end point proxy server
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string endpoint;

        /// <summary>
        /// user name for proxy server
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string userName;

        /// <summary>
        /// password for proxy
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string password;
    }
}
