using System;
using System.Runtime.InteropServices;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    /// Status code enumeration
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum StatusCode : int
    {
        /// <summary>
        /// processing
        /// </summary>
        ACCEPTED = 0,
        
        /// <summary>
        /// subscription target not exist
        /// </summary>
        NONEXISTENCE = 1,

        /// <summary>
        /// no permission for subscription
        /// </summary>
        NOPERMISSIONS = 2,

        /// <summary>
        /// success
        /// </summary>
        SUCCESS = 3,

        /// <summary>
        /// error
        /// </summary>
        ERROR = 4
    }

    /// <summary>
    /// Definition of event object for NotifyEvent
    /// </summary>
    /// <param name="data">data</param>
    public delegate void PushNotifyEvent(ref PUSHNOTIFY_DATA data);
}
