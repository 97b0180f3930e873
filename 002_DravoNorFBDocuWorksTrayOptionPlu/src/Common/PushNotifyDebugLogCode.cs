namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common
{
    /// <summary>
    /// Index into Constant.LogCode_Debug for the debug log sites of PushNotifyClientImpl.
    /// </summary>
    public enum PushNotifyDebugLogCode : int
    {
        /// <summary>
        /// Cabinet login
        /// </summary>
        LOGIN = 0,

        /// <summary>
        /// Login result holding an error
        /// </summary>
        RESULT_DATA_PROCESS = 1,

        /// <summary>
        /// Cabinet logout
        /// </summary>
        LOGOUTCABINET = 11,

        /// <summary>
        /// Logout result holding an error
        /// </summary>
        LOGOUT_RESULT_INCLUDE_ERROR = 12
    }
}
