namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common
{
    /// <summary>
    /// Index into Constant.LogCode for exceptions logged by Logger.HrError.
    /// </summary>
    public enum ATCErrorCode : int
    {
        /// <summary>
        /// Unexpected exception
        /// </summary>
        UNKNOWN = 22
    }
}
