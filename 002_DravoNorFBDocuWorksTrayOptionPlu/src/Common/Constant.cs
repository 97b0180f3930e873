namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common
{
    /// <summary>
    /// Constants
    /// </summary>
    public class Constant
    {
        /// <summary>
        /// backslant
        /// </summary>
        public const string BackSlant = @"\";
        /// <summary>
        /// Neutral culture
        /// </summary>
        public const string Format_Provide = "ja-JP";

        /// <summary>
        /// log name
        /// </summary>
        public const string DWFolder_LogName = "dwextfwf_";
        /// <summary>
        /// sub date format
        /// </summary>
        public const string SubDateFormat = "yyyyMM";
        /// <summary>
        /// Log file format
        /// </summary>
        public const string Log_Format = ".log";

        /// <summary>
        /// Prefix written ahead of an error log entry; the trailing comma makes it the first field
        /// of a comma-separated line.
        /// </summary>
        public const string Log_Error = "error,";
        /// <summary>
        /// Prefix written ahead of a debug log entry; it keeps the same comma-separated layout as
        /// Log_Error so both kinds can be split the same way.
        /// </summary>
        public const string Log_Debug = "debug,";
        /// <summary>
        /// Log date time format
        /// </summary>
        public const string Log_DateTime_Format = "yyyy-MM-dd HH:mm:ss.fffzzz";
        /// <summary>
        /// Method name strings used when reporting a call made in the wrong order. They must match
        /// the public method names of the client interface, so rename both together.
        /// </summary>
        public const string InitializeMethodName = "Initialize";
        public const string OpenMethodName = "Open";
        public const string SubscribeMethodName = "Subscribe";
        public const string UnsubscribeMethodName = "Unsubscribe";
        public const string CloseMethodName = "Close";

        /// <summary>
        /// Registry key path under the current user or machine hive that holds the tray extension
        /// settings. The braces belong to the key name itself and are not a format placeholder.
        /// </summary>
        public const string REGEDITKEY_WF_KEY = "Software\\DRAVONOR\\DWTO\\ExtTray\\{659f9f83-0c2f-4656-b8da-d383189e74f7}";

        /// <summary>
        /// Value name read under REGEDITKEY_WF_KEY. It sits apart from the key path so the same key
        /// can carry other values.
        /// </summary>
        public const string REGEDITKEY_DEBUG_MODE_POLLING = "DEBUG_MODE_POLLING";

        #region--------------------Regexp

        /// <summary>
        /// Channel
        /// </summary>
        public const string Channel = "channel";
        /// <summary>
        /// Version
        /// </summary>
        public const string Version = "version";
        /// <summary>
        /// MinimumVersion
        /// </summary>
        public const string MinimumVersion = "minimumVersion";
        /// <summary>
        /// SupportedConnectionTypes
        /// </summary>
        public const string SupportedConnectionTypes = "supportedConnectionTypes";
        /// <summary>
        /// ClientId
        /// </summary>
        public const string ClientId = "clientId";
        /// <summary>
        /// ConnectionType
        /// </summary>
        public const string ConnectionType = "connectionType";
        /// <summary>
        /// Subscription
        /// </summary>
        public const string Subscription = "subscription";
        /// <summary>
        /// Handshake
        /// </summary>
        public const string Handshake = "handshake";
        /// <summary>
        /// Connect
        /// </summary>
        public const string Connect = "connect";
        /// <summary>
        /// Subscribe
        /// </summary>
        public const string Subscribe = "subscribe";
        /// <summary>
        /// Unsubscribe
        /// </summary>
        public const string Unsubscribe = "unsubscribe";
        /// <summary>
        /// Disconnect
        /// </summary>
        public const string Disconnect = "disconnect";
        /// <summary>
        /// Interval
        /// </summary>
        public const string Interval = "interval";
        /// <summary>
        /// Advice
        /// </summary>
        public const string Advice = "advice";
        /// <summary>
        /// Error
        /// </summary>
        public const string Error = "error";
        /// <summary>
        /// Successful
        /// </summary>
        public const string Successful = "successful";
        /// <summary>
        /// Data
        /// </summary>
        public const string Data = "data";
        /// <summary>
        /// Bayeux message
        /// </summary>
        public static readonly string[] BayeuxMessage = new[]
                {
                    "/meta/handshake",
                    "1.0",
                    "1.0beta",
                    "[websocket]",
                    "/meta/connect",
                    "/meta/subscribe",
                    "/meta/unsubscribe",
                    "/meta/disconnect"
                };
        /// <summary>
        /// True
        /// </summary>
        public const string True = "TRUE";
        #endregion 

        #region-------------------IPushNotifyClientExCode

        /// <summary>
        /// ClientTimeoutException
        /// <para>クライアントのタイムアウトが発生した</para>
        /// </summary>
        public const int Error_ClientTimeoutException = 0;

        /// <summary>
        /// WebSocketConnectException
        /// </summary>
        public const int Error_WebSocketConnectException = 1;

        /// <summary>
        /// BayeuxHandshakeException
        /// <para>BAYEUXのHandshakeメッセージの送信失敗</para>
        /// </summary>
        public const int Error_BayeuxHandshakeException = 3;

        ///<summary>
        ///BayeuxConnectException
        ///<para>BAYEUXのConnectメッセージの送信失敗</para>
        ///</summary>
        public const int Error_BayeuxConnectException = 4;

        /// <summary>
        /// BayeuxSubscribeException
        /// <para>BAYEUXのSubscribeメッセージの送信失敗</para> 
        /// </summary>
        public const int Error_BayeuxSubscribeException = 5;

        /// <summary>
        /// BayeuxUnsubscribeException
        /// <para>BAYEUXのUnsubscribeメッセージの送信失敗</para>
        /// </summary>
        public const int Error_BayeuxUnsubscribeException = 6;

        /// <summary>
        /// BayeuxDisconnectException
        /// <para>BAYEUXのDisconnectメッセージの送信失敗</para>
        /// </summary>
        public const int Error_BayeuxDisconnectException = 7;

        /// <summary>
        /// MethodCallFailedException
        /// <para>メソッド呼び出しの順序に誤りがある</para>
        /// </summary>
        public const int Error_MethodCallFailedException = 8;

        /// <summary>
        /// TcpClientConnectionException
        /// </summary>
        public const int Error_TcpClientConnectionException = 9;

        /// <summary>
        /// ProxyConnectionException
        /// </summary>
        public const int Error_ProxyConnectionException = 10;

        /// <summary>
        /// SslConnectionException
        /// </summary>
        public const int Error_SslConnectionException = 11;

        /// <summary>
        /// WebsocketHandshakeException
        /// </summary>
        public const int Error_WebsocketHandshakeException = 12;

        /// <summary>
        /// DnsResolveFailedException
        /// <para>Connecting the host has failed</para>
        /// </summary>
        public const int Error_DnsResolveFailedException = 13;

        /// <summary>
        /// UnsupportedSchemeException
        /// </summary>
        public const int Error_UnsupportedSchemeException = 14;

        /// <summary>
        /// WebsocketUnauthorizedException
        /// </summary>
        public const int Error_WebsocketUnauthorizedException = 15;

        /// <summary>
        /// Prefix HRESULT information
        /// </summary>
        public static readonly int[] Prefix_HResult_Infos = new int[]{
            -2147155712,
            -2147155711,
            -2147155710,
            -2147155709,
            -2147155708,
            -2147155707,
            -2147155706,
            -2147155705,
            -2147155704,
            -2147155703,
            -2147155696,
            -2147155695,
            -2147155694,
            -2147155693,
            -2147155692,
            -2147155691
        };

        /// <summary>
        /// HRESULT information format
        /// </summary>
        public const string HRESULT_INFO_FORMAT = "X2";

        /// <summary>
        /// Format provider
        /// </summary>
        public const string FORMAT_PROVIDER = "ja-JP";

        /// <summary>
        /// error code
        /// </summary>
        public static readonly string[] LogCode = new string[]
                {
                    "0062-010001-DW_NOTIFY_WF",
                    "0062-010002-DW_NOTIFY_WF",
                    "0062-010003-DW_NOTIFY_WF",
                    "0062-010004-DW_NOTIFY_WF",
                    "0062-010005-DW_NOTIFY_WF",
                    "0062-010006-DW_NOTIFY_WF",
                    "0062-010007-DW_NOTIFY_WF",
                    "0062-010008-DW_NOTIFY_WF",
                    "0062-010009-DW_NOTIFY_WF",
                    "0062-010010-DW_NOTIFY_WF",
                    "0062-010011-DW_NOTIFY_WF",
                    "0062-040001-DW_NOTIFY_WF",
                    "0062-010012-DW_NOTIFY_WF",
                    "0062-010013-DW_NOTIFY_WF",
                    "0062-010014-DW_NOTIFY_WF",
                    "0062-010015-DW_NOTIFY_WF",
                    "0062-010016-DW_NOTIFY_WF",
                    "0062-010017-DW_NOTIFY_WF",
                    "0062-010017-DW_NOTIFY_WF",
                    "0062-040002-DW_NOTIFY_WF",
                    "0062-040003-DW_NOTIFY_WF",
                    "0062-040004-DW_NOTIFY_WF",
                    "0062-040005-DW_NOTIFY_WF"
                };

        /// <summary>
        /// Debug-level log codes, one per debug logging site. Callers pick an entry by index, so
        /// append new codes at the end and never reorder.
        /// </summary>
        public static readonly string[] LogCode_Debug = new string[]
                {
                    "0062-050001-DW_NOTIFY_WF",
                    "0062-050002-DW_NOTIFY_WF",
                    "0062-050003-DW_NOTIFY_WF",
                    "0062-050004-DW_NOTIFY_WF",
                    "0062-050005-DW_NOTIFY_WF",
                    "0062-050006-DW_NOTIFY_WF",
                    "0062-050007-DW_NOTIFY_WF",
                    "0062-050008-DW_NOTIFY_WF",
                    "0062-050009-DW_NOTIFY_WF",
                    "0062-050010-DW_NOTIFY_WF",
                    "0062-050011-DW_NOTIFY_WF",
                    "0062-050012-DW_NOTIFY_WF",
                    "0062-050013-DW_NOTIFY_WF",
                    "0062-050014-DW_NOTIFY_WF",
                    "0062-050015-DW_NOTIFY_WF",
                    "0062-050016-DW_NOTIFY_WF",
                    "0062-050017-DW_NOTIFY_WF",
                    "0062-050018-DW_NOTIFY_WF",
                    "0062-050019-DW_NOTIFY_WF",
                    "0062-050020-DW_NOTIFY_WF",
                    "0062-050021-DW_NOTIFY_WF",
                    "0062-050022-DW_NOTIFY_WF",
                    "0062-050023-DW_NOTIFY_WF",
                    "0062-050024-DW_NOTIFY_WF"
                };

        #endregion

        #region-------------------------Error Information

        /// <summary>
        /// <para>デフォルトエラー-引数エラー</para>
        /// </summary>
        public const string PREFIXARGUMENT = "Parameter Type  Check Exception";

        /// <summary>
        /// TcpClient connection failed
        /// </summary>
        public const string TCPCLIENTCONNECTIONEXCEPTION = "TcpClient Connect Is Failed";

        /// <summary>
        /// Proxy connection failed
        /// </summary>
        public const string PROXYCONNECTIONEXCEPTION = "Proxy Connection Is Failed";

        /// <summary>
        /// SSL certification failed
        /// </summary>
        public const string SSLCONNECTIONEXCEPTION = "SSL Certifacation Is Failed";

        /// <summary>
        /// Websocket handshake failed
        /// </summary>
        public const string WEBSOCKETHANDSHAKEEXCEPTION = "Websocket Handshake Is Failed";

        /// <summary>
        /// DNS resolve failed
        /// </summary>
        public const string DNSRESOLVEFAILEDEXCEPTION = "DNS Resolve Is Failed";

        /// <summary>
        ///  <para> Default Message </para>
        /// </summary>
        public const string UNSUPPORTEDSCHEME = "Unsupported scheme";

        /// <summary>
        /// Websocket is unauthorized
        /// </summary>
        public const string WEBSOCKETUNAUTHORIZEDEXCEPTION = "Websocket is Unauthorized";

        #endregion 

        #region--------------------IPushNotifyClientExHResult

        /// <summary>
        /// ClientError
        /// </summary>
        public static readonly int[] CLIENTERROR_HRESULT_INFOS = new int[]{
            -2147155679,
            -2147155678,
            -2147155677,
            -2147023570,
            -2147155675,
            -2147155674,
            -2147155673,
            -2147155672,
            -2147155664,
            -2147155663,
            -2147155662,
            -2147155704,
            -2147155703,
            -2147155696,
            -2147155695,
            -2147155694,
            -2147155693,
            -2147155692,
            -2147155691,
            -2147155690
        };

        #endregion

        #region--------------------Polling

        /// <summary>
        /// method
        /// </summary>
        public const string PollingMethod = "method";
        /// <summary>
        /// params
        /// </summary>
        public const string PollingParams = "params";
        /// <summary>
        /// targets
        /// </summary>
        public const string PollingTargets = "targets";
        /// <summary>
        /// credentials
        /// </summary>
        public const string PollingCredentials = "credentials";
        /// <summary>
        /// userID
        /// </summary>
        public const string UserID = "userId";
        /// <summary>
        /// password
        /// </summary>
        public const string Password = "password";
        /// <summary>
        /// result
        /// </summary>
        public const string PollingResult = "result";
        /// <summary>
        /// /tray@
        /// </summary>
        public const string PollingTray = "/tray@";

        /// <summary>
        /// The JSON literal null as text, used when a polling field carries no value.
        /// </summary>
        public const string PollingNull = "null";

        /// <summary>
        /// An empty JSON string literal, two quote characters and nothing between them.
        /// </summary>
        public const string PollingDoubleQuotation = "\"\"";

        /// <summary>
        /// An empty JSON object.
        /// </summary>
        public const string PollingDoubleBraces = "{}";

        /// <summary>
        /// Literal text of an object that wraps a bare null. It is kept separate so such a payload
        /// can be told apart from a plain empty object.
        /// </summary>
        public const string PollingDoubleBraceNull = "{null}";

        /// <summary>
        /// POST
        /// </summary>
        public const string Post = "POST";
        /// <summary>
        /// Content type sent with POST requests; the request bodies built from the keys above are
        /// JSON.
        /// </summary>
        public const string ContentType = "application/json";

        /// <summary>
        /// true
        /// </summary>
        public const string PollingTrue = "true";

        /// <summary>
        /// https
        /// </summary>
        public const string PollingHttps = "https";

        /// <summary>
        /// Certificate_ID
        /// </summary>
        public const string Certificate_ID = "My";

        /// <summary>
        /// Each token below starts with the '@' of AtLetter and names one of the literal characters
        /// defined further down (semicolon, comma, braces, brackets, double quote). Keep each token
        /// and its character in step.
        /// </summary>
        public const string SEMICOLON = "@semicolon";
        public const string COMMA = "@comma";
        public const string LEFTBRACES = "@leftbraces";
        public const string RIGHTBRACES = "@rightbraces";
        public const string LEFTBRACKETS = "@leftbrackets";
        public const string RIGHTBRACKETS = "@rightbrackets";
        public const string DOUBLEQUOTATIONMARKS = "@doubleQuotationMarks";

        /// <summary>
        /// Single-character JSON punctuation follows. The string and char forms exist side by side
        /// because some code needs a string for concatenation and some needs a char for Split or
        /// IndexOf.
        /// </summary>
        public const string Colon = ":";

        /// <summary>
        /// Char form of Colon.
        /// </summary>
        public const char ColonLetter = ':';

        /// <summary>
        /// Char that starts every '@' token defined above.
        /// </summary>
        public const char AtLetter = '@';

        /// <summary>
        /// Char form of Comma.
        /// </summary>
        public const char CommaLetter = ',';

        /// <summary>
        /// String forms of the JSON brackets and quote, used to build or scan payload text by hand.
        /// </summary>
        public const string LeftBraces = "{";

        public const string RightBraces = "}";

        public const string LeftBrackets = "[";

        public const string RightBrackets = "]";

        /// <summary>
        /// A single double-quote character as a string.
        /// </summary>
        public const string DoubleQuotationMarks = "\"";

        /// <summary>
        /// login
        /// </summary>
        public const string PollingLogin = "login";

        /// <summary>
        /// subscribe
        /// </summary>
        public const string PollingSubscribe = "subscribe";

        /// <summary>
        /// get
        /// </summary>
        public const string PollingGet = "get";

        /// <summary>
        /// unsubscribe
        /// </summary>
        public const string PollingUnsubscribe = "unsubscribe";

        /// <summary>
        /// logout
        /// </summary>
        public const string PollingLogout = "logout";
        /// <summary>
        /// modified
        /// </summary>
        public const string Modified = "modified";

        /// <summary>
        /// removed
        /// </summary>
        public const string Removed = "r";

        /// <summary>
        /// Polling Result Code Accepted
        /// </summary>
        public const string PollingAccepted = "accepted";

        /// <summary>
        /// Polling Result Code NonExistence
        /// </summary>
        public const string PollingNonExistence = "non-existence";

        /// <summary>
        /// Polling Result Code NoPermissions
        /// </summary>
        public const string PollingNoPermissions = "no-permissions";

        /// <summary>
        /// Polling Result Code NotSupport
        /// </summary>

        public const string PollingNotSupport = "not-supported";

        /// <summary>
        /// Polling error code
        /// </summary>
        public const string PollingErrorCode = "code";

        /// <summary>
        /// Polling Error Message
        /// </summary>
        public const string PollingErrorMessage = "message";

        /// <summary>
        /// String form of a comma separator.
        /// </summary>
        public const string Comma = ",";

        /// <summary>
        /// Char form of DoubleQuotationMarks.
        /// </summary>
        public const char DoubleQuotationMarksLetter = '"';

        /// <summary>
        /// Polling notification dash
        /// </summary>
        public const string Dash = "|";

        /// <summary>
        /// Polling notification
        /// </summary>
        public const string PollingNotification = "notification/";

        /// <summary>
        /// PollingApi
        /// </summary>
        public const string PollingApi = "api/";

        /// <summary>
        /// vk:
        /// </summary>
        public const string Vk = "vk:";

        /// <summary>
        /// Virgule
        /// </summary>
        public const string Virgule = "/";

        /// <summary>
        /// 花括弧
        /// </summary>
        public const string Braces = "{}";

        /// <summary>
        /// "NoContent"
        /// </summary>
        public const string BracesEmpty = "\"NoContent\"";

        /// <summary>
        /// NoContent
        /// </summary>
        public const string Empty = "NoContent";

        #endregion

        #region 错误信息

        /// <summary>
        /// UserAgent
        /// </summary>
        public const string UserAgent = "DocuWorks Tray Option/2.3.1/{0}";

        #endregion 

        #region--------------------DWWF LOG CODE POLLING
        /// <summary>
        /// 登录认证处理发送请求实行错误
        /// </summary>
        public const string DWWF_LOG_DOLOGIN = "PollingTarget/DoLogin";

        /// <summary>
        /// 登录认证处理解析回复消息错误
        /// </summary>
        public const string DWWF_LOG_PARSEPOLLINGDATAFORLOGIN = "PushNotifyClientImpl/ParsePollingDataForLogin";

        /// <summary>
        /// 向WFS服务器订阅处理发送请求实行错误
        /// </summary>
        public const string DWWF_LOG_DOSUBSCRIBE = "PollingTarget/DoSubscribe";
        /// <summary>
        /// 向WFS服务器订阅处理解析回复消息错误
        /// </summary>
        public const string DWWF_LOG_PARSEPOLLINGDATAFORSUBSCRIBE = "PushNotifyClientImpl/ParsePollingDataForSubscribe";
        /// <summary>
        /// 取得订阅数据时等待发生错误
        /// </summary>
        public const string DWWF_LOG_WAITINGPOLLINGDATAFORSUBCRIBE = "PushNotifyClientImpl/WaitingPollingDataForSubcribe";
        /// <summary>
        /// 取更新数据处理请求处理发送的错误
        /// </summary>
        public const string DWWF_LOG_DOGET = "PollingTarget/DoGet";
        /// <summary>
        /// 对于更新数据的处理响应解析信息的读取错误
        /// </summary>
        public const string DWWF_LOG_PARSEPOLLINGDATAFORGET = "PushNotifyClientImpl/ParsePollingDataForGet";
        /// <summary>
        /// 数据解析错误
        /// </summary>
        public const string DWWF_LOG_PARSEPOLLINGDATA = "PushNotifyClientImpl/ParsePollingData";
        /// <summary>
        /// 取得更新数据
        /// </summary>
        public const string DWWF_LOG_GETUPDATEDATA = "PushNotifyClientImpl/GetUpdateData";

        /// <summary>
        /// 订阅退信处理发送请求实行错误
        /// </summary>
        public const string DWWF_LOG_DOUNSUBSCRIBE = "PollingTarget/DoUnsubscribe";

        /// <summary>
        /// 处理取消回复消息解析信息的读取错误
        /// </summary>
        public const string DWWF_LOG_PARSEPOLLINGDATAFORUNSUBSCRIBE = "PushNotifyClientImpl/ParsePollingDataForUnsubscribe";

        /// <summary>
        /// 退出处理处理发送请求错误
        /// </summary>
        public const string DWWF_LOG_DOLOGOUT = "PollingTarget/DoLogout";

        /// <summary>
        /// 退出处理解析回复消息错误
        /// </summary>
        public const string DWWF_LOG_PARSEPOLLINGDATAFORLOGOUT = "PushNotifyClientImpl/ParsePollingDataForLogout";


        /// <summary>
        /// 登录认证处理生成请求数据时发生错误
        /// </summary>
        public const string DWWF_LOG_CREATEREQUESTDATAFORLOGIN = "PollingTarget/CreateRequestDataForLogin";

        /// <summary>
        /// 向WFS服务器订阅处理生成请求数据时发生错误
        /// </summary>
        public const string DWWF_LOG_CREATEREQUESTDATAFORSUBSCRIBE = "PollingTarget/CreateRequestDataForSubscribe";

        /// <summary>
        /// 取更新数据处理请求生成数据错误
        /// </summary>
        public const string DWWF_LOG_CREATEREQUESTDATAFORGET = "PollingTarget/CreateRequestDataForGet";

        /// <summary>
        /// 取消订阅处理生成请求数据时发生错误
        /// </summary>
        public const string DWWF_LOG_CREATEREQUESTDATAFORUNSUBSCRIBE = "PollingTarget/CreateRequestDataForUnsubscribe";

        /// <summary>
        /// 退出处理请求数据生成错误
        /// </summary>
        public const string DWWF_LOG_CREATEREQUESTDATAFORLOGOUT = "PollingTarget/CreateRequestDataForLogout";
        #endregion

        #region--------------------DWWF LOG CODE LOGDATA
        /// <summary>
        /// 登录认证处理发送请求实行错误
        /// </summary>
        public const string DWWF_LOG_DOLOGINFORLOGDATA = "GetLogDataFromWFS/DoLogin";

        /// <summary>
        /// 取得日志数据
        /// </summary>
        public const string DWWF_LOG_GETLOGDATABYHTTP = "GetLogDataFromWFS/GetLogDataByHttp";

        /// <summary>
        /// 取得反序列化数据返回DataTable
        /// </summary>
        public const string DWWF_LOG_GETDESERIALIZEDDATATABLE = "GetLogDataFromWFS/GetDeserializedDataTable";

        /// <summary>
        /// 退出处理处理发送请求错误
        /// </summary>
        public const string DWWF_LOG_DOLOGOUTFORLOGDATA = "GetLogDataFromWFS/DoLogout";

        #region PollingTarget

        /// <summary>
        /// 登录认证处理生成请求数据时发生错误
        /// </summary>
        public const string DWWF_LOG_CREATEREQUESTDATAFORLOGINLOGDATA = "Utility/CreateRequestDataForLogin";



        /// <summary>
        /// 退出处理请求数据生成错误
        /// </summary>
        public const string DWWF_LOG_CREATEREQUESTDATAFORLOGOUTLOGDATA = "Utility/CreateRequestDataForLogout";
        #endregion
        #endregion

        #region--------------------Debug mode
        /// <summary>
        /// Debug mode begin
        /// </summary>
        public const string DEBUG_MODE_BEGIN = "Begin";

        /// <summary>
        /// Debug mode end
        /// </summary>
        public const string DEBUG_MODE_END = "End";

        /// <summary>
        /// Debug mode status code
        /// </summary>
        public const string DEBUG_MODE_STATUSCODE = "StatusCode:";
        #endregion

        #region--------------------const
        /// <summary>
        /// Method call failed exception
        /// </summary>
        public const int Error_CallMethodOrderException = 11;
        /// <summary>
        /// Polling internal server exception
        /// </summary>
        public const int Error_InternalServerException = 9;
        /// <summary>
        /// Polling Unknow exception
        /// </summary>
        public const int Error_UnknownException = 12;
        /// <summary>
        /// Polling NonExistenceException 
        /// </summary>
        public const int Error_NonExistenceException = 13;
        /// <summary>
        /// Polling NoPermissionException 
        /// </summary>
        public const int Error_NoPermissionException = 14;
        /// <summary>
        /// Polling NotSupport 
        /// </summary>
        public const int Error_NotSupport = 15;
        #endregion

        #region-------------------PollingErrorCode

        /// <summary>
        /// InvalidRequestException
        /// </summary>
        public const int Error_InvalidRequestException = 0;

        /// <summary>
        /// AuthenticationFailedException code: -10000
        /// </summary>
        public const int Error_AuthenticationFailedException = 3;

        /// <summary>
        /// UnregisteredUserException code: -10020
        /// </summary>
        public const int Error_UnregisteredUserException = 6;

        /// <summary>
        /// SessionQuotaExceededException code: -10031
        /// </summary>
        public const int Error_SessionQuotaExceededException = 8;

        /// <summary>
        /// SubscriptionQuotaExceededException code: -10030
        /// </summary>
        public const int Error_SubscriptionQuotaExceededException = 7;

        /// <summary>
        /// InvalidSessionIdException code: -10010
        /// </summary>
        public const int Error_InvalidSessionIdException = 4;

        /// <summary>
        /// UnspecifiedSessionIdException code: -10011
        /// </summary>
        public const int Error_UnspecifiedSessionIdException = 5;

        /// <summary>
        /// OperationNotPermittedException code: -10040
        /// </summary>
        public const int Error_OperationNotPermittedException = 10;

        /// <summary>
        /// ArgumentException
        /// <para>invalid argument error occurs passing parameters</para>
        /// </summary>
        public const int Error_ArgumentException = 2;

        /// <summary>
        /// InternetAccessException
        /// </summary>
        public const int Error_InternetAccessException = 16;

        /// <summary>
        /// ServerBusyException code: -20010
        /// </summary>
        public const int Error_ServerBusyException = 18;

        /// <summary>
        /// UnspecifiedCabinetIdException code: -10051
        ///</summary>
        public const int Error_UnspecifiedCabinetIdException = 17;

        /// <summary>
        /// BadResponseException code: -10060
        /// </summary>
        public const int Error_BadResponseException = 19;

        /// <summary>
        /// AuthenticationFailedException
        /// </summary>
        public const string AuthenticationFailedException = "-10000";

        /// <summary>
        /// UnregisteredUserException
        /// </summary>
        public const string UnregisteredUserException = "-10020";

        /// <summary>
        /// SessionQuotaExceededException
        /// </summary>
        public const string SessionQuotaExceededException = "-10031";

        /// <summary>
        /// SubscriptionQuotaExceededException
        /// </summary>
        public const string SubscriptionQuotaExceededException = "-10030";

        /// <summary>
        /// InvalidSessionIdException
        /// </summary>
        public const string InvalidSessionIdException = "-10010";

        /// <summary>
        /// UnspecifiedSessionIdException
        /// </summary>
        public const string UnspecifiedSessionIdException = "-10011";

        /// <summary>
        /// OperationNotPermittedException
        /// </summary>
        public const string OperationNotPermittedException = "-10040";

        /// <summary>
        /// InternalServerException -20000
        /// </summary>
        public const string InternalServerError = "-20000";

        /// <summary>
        /// BadResponseError
        /// </summary>
        public const string BadResponseError = "-10060";

        /// <summary>
        /// ServerBusy
        /// </summary>
        public const string ServerBusy = "-20010";

        /// <summary>
        /// -10051
        /// </summary>
        public const string UnspecifiedCabinetIdException = "-10051";
        #endregion

        #region--------------------Method Name

        /// <summary>
        /// GetLogDataByHttp
        /// </summary>
        public const string GetLogDataByHttpMethodName = "GetLogDataByHttp";

        /// <summary>
        /// GetLogDataFromWFS
        /// </summary>
        public const string GetLogDataFromWFSMethodName = "GetLogDataFromWFS";

        /// <summary>
        /// ParseLogDataFromWFS
        /// </summary>
        public const string ParseLogDataFromWFSMethodName = "ParseLogDataFromWFS";

        /// <summary>
        /// DoLogin
        /// </summary>
        public const string DoLoginMethodName = "DoLogin";

        /// <summary>
        /// DoLogout
        /// </summary>
        public const string DoLogoutMethodName = "DoLogout";
        /// <summary>
        /// SendRequestForPost
        /// </summary>
        public const string SendRequestForPostMethodName = "SendRequestForPost";
        /// <summary>
        /// SendRequestForGet
        /// </summary>
        public const string SendRequestForGetMethodName = "SendRequestForGet";
        /// <summary>
        /// Cancel
        /// </summary>
        public const string Cancel = "Cancel";

        /// <summary>
        /// CancelWithStart
        /// </summary>
        public const string CancelWithStart = "CancelWithStart";
        #endregion

        #region--------------------Polling Http
        /// <summary>
        /// Polling Request Http
        /// </summary>
        public const string HTTPS = "https";

        /// <summary>
        /// GET
        /// </summary>
        public const string GET = "GET";

        /// <summary>
        /// object/
        /// </summary>
        public const string OBJECT = "object/";
        /// <summary>
        /// ?
        /// </summary>
        public const string QUESTION = "?";
        /// <summary>
        /// &amp;
        /// </summary>
        public const string AND = "&";

        /// <summary>
        /// operatedDateFrom=
        /// </summary>
        public const string OPERATEDDATEFROM = "operatedDateFrom=";
        /// <summary>
        /// operatedDateTo=
        /// </summary>
        public const string OPERATEDDATETO = "operatedDateTo=";

        /// <summary>
        /// limit=
        /// </summary>
        public const string MAX = "limit=";

        /// <summary>
        /// total
        /// </summary>
        public const string TOTAL = "total";
        /// <summary>
        /// limited
        /// </summary>
        public const string LIMITED = "limited";
        /// <summary>
        /// items
        /// </summary>
        public const string ITEMS = "items";
        /// <summary>
        /// }
        /// </summary>
        public const char RIGHTBRACESCHAR = '}';

        /// <summary>
        /// ]
        /// </summary>
        public const string RIGHTBRACKETSCHAR = "]";

        /// <summary>
        /// events?
        /// </summary>
        public const string EVENT = "events?";

        /// <summary>
        /// eventType=childDocument
        /// </summary>
        public const string CHILDDOCUMENT = "eventType=childDocument";

        /// <summary>
        /// -2147155690
        /// </summary>
        public const int ERROR_JSONPARSEEXCEPTION = -2147155690;

        /// <summary>
        /// eventType=object
        /// </summary>
        public const string EVENTTYPE_OBJECT = "eventType=object";
        /// <summary>
        /// eventType=document
        /// </summary>
        public const string EVENTTYPE_DOCUMENT = "eventType=document";

        /// <summary>
        /// log error AuthenticationFailedException
        /// </summary>
        public const int ERROR_AUTHENTICATIONFAILEDEXCEPTION = -2147023570;

        /// <summary>
        /// log error UnregisteredUserException
        /// </summary>
        public const int ERROR_UNREGISTEREDUSEREXCEPTION = -2147155673;
        #endregion

        #region--------------------ELEMENTENDFLAG
        /// <summary>
        /// ELEMENTENDFLAG
        /// </summary>
        public static readonly char[] ELEMENTENDFLAG = new char[]{
            ',',
            ' ',
            '{',
            '"'
        };
        #endregion

        #region--------------------PollingInterval
        /// <summary>
        /// PollingIntervalFifteenMin
        /// </summary>
        public const int PollingIntervalFifteenMin = 15;

        /// <summary>
        /// PollingIntervalThirtyMin
        /// </summary>
        public const int PollingIntervalThirtyMin = 30;

        /// <summary>
        /// MillisecondUnit
        /// </summary>
        public const int MillisecondUnit = 60 * 1000;

        #endregion

        /// <summary>
        /// Polling timeout
        /// </summary>
        public const int ClientTimeout = 180 * 1000;

        /// <summary>
        /// Default Polling Interval
        /// </summary>
        public const int IntervalValue = 5000;

        /// <summary>
        /// Default Polling Timeout
        /// </summary>
        public const int TimeoutValue = 2500;

        /// <summary>
        /// Thread Common Sleep Interval
        /// </summary>
        public const int ThreadCommonSleepInterval = 500;

        /// <summary>
        /// These match the member names of System.Net.HttpStatusCode. A status converted with
        /// ToString() can be compared to them directly, so NotFound covers 404 and OK covers 200.
        /// </summary>
        public const string NotFound = "NotFound";
        /// <summary>
        /// HttpStatusCode.Unauthorized, that is 401.
        /// </summary>
        public const string Unauthorized = "Unauthorized";
        /// <summary>
        /// HttpStatusCode.BadRequest, that is 400.
        /// </summary>
        public const string BadRequest = "BadRequest";
        /// <summary>
        /// HttpStatusCode.OK, that is 200.
        /// </summary>
        public const string OK = "OK";
        /// <summary>
        /// HttpStatusCode.BadGateway, that is 502.
        /// </summary>
        public const string BadGateway = "BadGateway";

        /// <summary>
        /// Not Push Notify
        /// </summary>
        public const string NotPushNotifyEvent = "There is no PushNotifyEvent object in current channel";
    }    
}
