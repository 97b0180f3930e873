namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Transport
{
    /// <summary>
    /// PollingProxyType
    /// </summary>
    public enum ProxyType : int
    {
        /// <summary>
        /// NONE
        /// </summary>
        None = 0,

        /// <summary>
        /// HTTP
        /// </summary>
        Http = 1,

        /// <summary>
        /// Socks4
        /// </summary>
        Socks4 = 2,

        /// <summary>
        /// Socks4a
        /// </summary>
        Socks4a = 3,

        /// <summary>
        /// Socks5
        /// </summary>
        Socks5 = 4
    }
}
