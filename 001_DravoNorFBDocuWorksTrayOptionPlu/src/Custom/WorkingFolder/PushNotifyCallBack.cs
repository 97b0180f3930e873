namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    using System;
    using System.Globalization;
    using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
    using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib;

    /// <summary>
    /// Push Notify callback class
    /// </summary>
    public class PushNotifyCallBack : IPushNotify
    {
        /// <summary>
        /// Status code of a successful push message.
        /// </summary>
        private const StatusCode StatusCodeOk = StatusCode.SUCCESS;

        /// <summary>
        /// Window message posted to the tray when its folder was updated.
        /// </summary>
        private const int NotifyUpdateMessage = 32883;

        /// <summary>
        /// CallBack Method which will be called when push message comes
        /// </summary>
        /// <param name="data">Get message data from Push Notification Server.[out] messagedata</param>
        public void PushNotify(ref PUSHNOTIFY_DATA data)
        {
            // Messages for channels that were never registered are ignored.
            if (DWTOPushOperation.GetInstance().HasUpdateDic.ContainsKey(data.channel))
            {
                // Only a success status whose data says modified counts as an update; any other
                // message is stored as an error code.
                if (data.statusCode == StatusCodeOk && this.isModified(data.data))
                {
                    DWTOPushOperation.GetInstance().HasUpdateDic[data.channel] = true;
                    DWTOPushOperation.GetInstance().PollingErrorCodeDic[data.channel] = 0;
                    if (DWTOPushOperation.GetInstance().TrayHwndDic.ContainsKey(data.channel))
                    {
                        // The handle is sent both as the lParam and as the target, and the message
                        // number is also sent as the wParam.
                        NativeMethods.PostMessage(DWTOPushOperation.GetInstance().TrayHwndDic[data.channel], NotifyUpdateMessage, (IntPtr)NotifyUpdateMessage, DWTOPushOperation.GetInstance().TrayHwndDic[data.channel]);
                    }
                }
                else
                {
                    // Data that is not a number (a success that is not a change) stores 0.
                    int errorCode;
                    int.TryParse(data.data, out errorCode);
                    DWTOPushOperation.GetInstance().PollingErrorCodeDic[data.channel] = errorCode;
                }
            }
        }

        /// <summary>
        /// Judge whether has changes in workingfolder
        /// </summary>
        /// <param name="data">the message data</param>
        /// <returns>Has change or not</returns>
        private bool isModified(string data)
        {
            if (!string.IsNullOrEmpty(data) && data.ToLower(CultureInfo.InvariantCulture).Contains("modified"))
            {
                // The text after the first colon decides the result; data containing "modified"
                // but no colon throws IndexOutOfRangeException.
                if (data.Split(':')[1].ToLower(CultureInfo.InvariantCulture).Contains("true"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
