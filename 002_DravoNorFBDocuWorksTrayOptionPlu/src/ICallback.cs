using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    /// Callback interface
    /// </summary>
    internal interface ICallback
    {
        /// <summary>
        /// Receive event data
        /// </summary>
        /// <param name="sender">source</param>
        /// <param name="eventdata">event data</param>
        void WST_OnMessage(object sender, string eventdata);

        /// <summary>
        /// Report error
        /// </summary>
        /// <param name="sender">source</param>
        /// <param name="eventdata">event data</param>
        void WST_OnError(object sender, string eventdata);
    }
}
