using System.Runtime.InteropServices;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    /// Subscription operation structure
    /// </summary>
	[ComVisible(true)]
    public struct SubscribeOperation
    {
        /// <summary>
        /// Channel
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string channel;

        /// <summary>
        /// Polling interval
        /// </summary>
        public int pollingInterval;

        /// <summary>
        /// Callback
        /// </summary>
        [MarshalAs(UnmanagedType.IUnknown)]
        public object pCallback;
    }
}
