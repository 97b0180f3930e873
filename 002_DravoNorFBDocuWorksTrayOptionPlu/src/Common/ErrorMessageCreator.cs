namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common
{
    /// <summary>
    /// Picks the log code written with a client error.
    /// </summary>
    public static class ErrorMessageCreator
    {
        /// <summary>
        /// Returns the log code for an error index of Constant.CLIENTERROR_HRESULT_INFOS. A call
        /// made in the wrong order has one code per public method.
        /// </summary>
        /// <param name="methodName">Method that failed.</param>
        /// <param name="index">Error index.</param>
        /// <returns>Log code.</returns>
        public static string GetClientLogCode(string methodName, int index)
        {
            if (index == Constant.Error_CallMethodOrderException)
            {
                switch (methodName)
                {
                    case Constant.SubscribeMethodName:
                        return Constant.LogCode[19];
                    case Constant.UnsubscribeMethodName:
                        return Constant.LogCode[20];
                    case Constant.CloseMethodName:
                        return Constant.LogCode[21];
                }
            }

            return Constant.LogCode[index];
        }
    }
}
