namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common
{
    /// <summary>
    /// Client HRESULT kinds. The value is the index into Constant.CLIENTERROR_HRESULT_INFOS
    /// (polling and call-order errors) or Constant.Prefix_HResult_Infos (OPEN_*, WST_*,
    /// NOTIFICATION_CLIENT_*), whichever the caller reads.
    /// </summary>
    public enum HResult_Client : int
    {
        /// <summary>
        /// ClientTimeoutException (Prefix_HResult_Infos)
        /// </summary>
        NOTIFICATION_CLIENT_1 = 0,

        /// <summary>
        /// WebSocketConnectException (Prefix_HResult_Infos)
        /// </summary>
        WST_ON_ERROR = 1,

        /// <summary>
        /// ArgumentException
        /// </summary>
        INVALID_PARAM_PATH = 2,

        /// <summary>
        /// Parameter type check failed (Prefix_HResult_Infos)
        /// </summary>
        OPEN_PARAM_INVALID = 2,

        /// <summary>
        /// AuthenticationFailedException -10000
        /// </summary>
        POLLING_INVALID_PARAM = 3,

        /// <summary>
        /// BayeuxHandshakeException (Prefix_HResult_Infos)
        /// </summary>
        NOTIFICATION_CLIENT_4096 = 3,

        /// <summary>
        /// InvalidSessionIdException -10010
        /// </summary>
        POLLING_CABINET_AUTHENTIC_FAIL = 4,

        /// <summary>
        /// BayeuxConnectException (Prefix_HResult_Infos)
        /// </summary>
        NOTIFICATION_CLIENT_1024 = 4,

        /// <summary>
        /// UnspecifiedSessionIdException -10011
        /// </summary>
        POLLING_NOTHINGTARGET = 5,

        /// <summary>
        /// UnregisteredUserException -10020
        /// </summary>
        POLLING_OTHER = 6,

        /// <summary>
        /// BayeuxUnsubscribeException (Prefix_HResult_Infos)
        /// </summary>
        NOTIFICATION_CLIENT_32768 = 6,

        /// <summary>
        /// BayeuxDisconnectException (Prefix_HResult_Infos)
        /// </summary>
        NOTIFICATION_CLIENT_8192 = 7,

        /// <summary>
        /// SessionQuotaExceededException -10031
        /// </summary>
        POLLING_UNACCTIVED_DATAINVALID = 8,

        /// <summary>
        /// MethodCallFailedException, not opened (Prefix_HResult_Infos)
        /// </summary>
        OPEN_NOT = 8,

        /// <summary>
        /// NotFound from the polling server
        /// </summary>
        POLLING_NOT_EXIST = 9,

        /// <summary>
        /// TcpClientConnectionException (Prefix_HResult_Infos)
        /// </summary>
        OPEN_CONNECT_FAIL = 9,

        /// <summary>
        /// ProxyConnectionException (Prefix_HResult_Infos)
        /// </summary>
        OPEN_PROXY_CONNECT_FAIL = 10,

        /// <summary>
        /// Method called in the wrong order
        /// </summary>
        OPEN_MULTIPLE = 11,

        /// <summary>
        /// SslConnectionException (Prefix_HResult_Infos)
        /// </summary>
        OPEN_SSL_CERTIFACATION_FAIL = 11,

        /// <summary>
        /// Any other polling error (communication error)
        /// </summary>
        COOPERATION_COMM_FAILED = 12,

        /// <summary>
        /// WebsocketHandshakeException (Prefix_HResult_Infos)
        /// </summary>
        OPEN_OPENING_HANDSHAKE_FAIL = 12,

        /// <summary>
        /// DnsResolveFailedException (Prefix_HResult_Infos)
        /// </summary>
        OPEN_DNS_RESOLVING_FAIL = 13,

        /// <summary>
        /// UnsupportedSchemeException (Prefix_HResult_Infos)
        /// </summary>
        OPEN_UNSUPPORTED_SCHEME = 14,

        /// <summary>
        /// WebsocketUnauthorizedException (Prefix_HResult_Infos)
        /// </summary>
        OPEN_AUTHENTIC_FAIL = 15,

        /// <summary>
        /// UnspecifiedCabinetIdException -10051
        /// </summary>
        POLLING_SERVER_IDENTIFY_LOGIN_COUNT = 17,

        /// <summary>
        /// ServerBusyException -20010
        /// </summary>
        POLLING_UNAUTHORIZED = 18
    }
}
