using System.Runtime.InteropServices;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    /// Authentication information
    /// </summary>
    [ComVisible(true)]
    public struct AuthInfo
    {  
        /// <summary>
        /// User ID
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string userId;

        /// <summary>
        /// Cabinet ID
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string cabinetId;
       
        /// <summary>
        /// Password
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string password;
    }
}
