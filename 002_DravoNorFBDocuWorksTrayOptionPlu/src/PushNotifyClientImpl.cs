/* @file
 *  @brief プッシュ通知ライブラリ クライアント実装クラス
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Bayeux;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Transport;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Polling;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json;


namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>プッシュ通知ライブラリクライアント実装クラス</summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("1004265D-E726-4726-B9AE-C7943E470F08")]

    public class PushNotifyClientImpl : ICallback, IPushNotifyClient4Com
    {
        /// <summary>スレッド排他制御用オブジェクト</summary>
        private Object thisLock = new Object();
        /// <summary>Bayeux セッションデータ</summary>
        private BayeuxSession bayeuxSession;
        /// <summary>WebSocket 送受信データハンドラクラス</summary>
        private WebSocketTransport webSocketTransport;
        /// <summary>プッシュ通知アドレス</summary>
        private string pushNotifyAddress;
        /// <summary>ポーリング用のプッシュ通知アドレス</summary>
        private string pushNotifyPollingAddress;
        /// <summary>ログ情報</summary>
        private LogInfo pushNotifyLogInfo;
        /// <summary>プロキシ情報</summary>
        private ProxyInfo pushNotifyProxyInfo;
        /// <summary>認証情報</summary>
        private AuthInfo pushNotifyAuthInfo;
        /// <summary>接続結果フラグ</summary>
        private bool connectFlag;
        /// <summary>購読結果フラグ</summary>
        private bool subscribeFlag;
        /// <summary>購読解除結果フラグ</summary>
        private bool unsubscribeFlag;
        /// <summary>切断結果フラグ</summary>
        private bool disconnectFlag;
        /// <summary>ハンドシェイク失敗フラグ</summary>
        private bool handshakeFailFlag;
        /// <summary>接続失敗フラグ</summary>
        private bool connectFailFlag;
        /// <summary>購読失敗フラグ</summary>
        private bool subscribeFailFlag;
        /// <summary>購読解除失敗フラグ</summary>
        private bool unsubscribeFailFlag;
        /// <summary>切断失敗フラグ</summary>
        private bool disconnectFailFlag;
        /// <summary>スレッド</summary>
        private Thread connectThread = null;
        /// <summary>接続メッセージ受信時通知用デリゲート</summary>
        private Dictionary<string, PushNotifyEvent> dicPushNotifyEvent = null;
        /// <summary>キャビネットを開いた情報(Key：キャビネットID、Value：通知のURL)</summary>
        private Dictionary<string, string> dicCabinetLoginStatus = null;
        /// <summary>ライブラリクライアント実装クラス初期化フラグ</summary>
        private bool initNotifyFlag = false;
        /// <summary>ライブラリクライアント実装クラス接続フラグ</summary>
        private bool openNotifyFlag = false;
        /// <summary>ライブラリクライアント実装クラス切断フラグ</summary>
        private bool closeNotifyFlag = false;
        /// <summary>カルチャ</summary>
        private System.IFormatProvider culture = null;
        /// <summary>ポーリングプロトコル利用有無フラグ</summary>
        private bool pollingFlag = false; // ポーリング TRUE / WebSocket FALSE
        /// <summary>ポーリングに関する制御情報クラス</summary>
        private PollingTarget pollingTarget = null;
        /// <summary>キャビネットID毎のCookieContainer</summary>
        private Hashtable cookieContainerByCabinetId = null;
        /// <summary>ログイン時に返却されたCookieContainerを定義する</summary>
        private System.Net.CookieContainer cookieContainer = null;
        /// <summary>キャビネット毎にポーリングスレッドの削除/生成を行う</summary>
        private System.Collections.Hashtable CabinetManagement = null;

        /// <summary>ポーリングを行なった時のログインエラーの回数</summary>
        private int pollingLoginFailedCount = 0;
        /// <summary>ポーリングを行なった時のログインエラーが生じた時間</summary>
        private double pollingLoginFailedTime = 0;

        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static PushNotifyClientImpl()
        {
            // SSLプロトコル TLS1.1, TLS1.2
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PushNotifyClientImpl()
        {
        }

        /// <summary>
        /// クライアントを初期化する
        /// </summary>
        /// <param name="pollingAddress">プッシュ通知アドレス</param>
        /// <param name="logInfo">ログ情報</param>
        /// <param name="proxyInfo">プロキシ情報</param>
        public void Initialize(string pollingAddress, LogInfo logInfo, ProxyInfo proxyInfo)
        {
            // Initialize only logs a missing log path and keeps going, because the log settings do
            // not affect the connection. Only an empty polling address or a bad proxy endpoint
            // stops it. Both of those are checked before any field is assigned, so a rejected call
            // leaves any earlier configuration as it was.
            if (logInfo.logFlag == true)
            {
                if (logInfo.logPath == null || logInfo.logPath == string.Empty)
                {
                    Logger.Error(Logger.CreateLogMessage(ErrorMessageCreator.GetClientLogCode("Initialize", (int)HResult_Client.INVALID_PARAM_PATH), string.Empty, string.Empty, string.Empty), logInfo.logFlag, logInfo.logPath);
                }
            }

            // The polling address is the one required argument. It is the base for every
            // per-cabinet URL that LoginCabinet builds. A null or empty value raises a
            // COMException whose HRESULT comes from CLIENTERROR_HRESULT_INFOS for
            // INVALID_PARAM_PATH, and the same error is logged first.
            if (pollingAddress == null || pollingAddress == string.Empty)
            {
                Logger.Error(Logger.CreateLogMessage(ErrorMessageCreator.GetClientLogCode("Initialize", (int)HResult_Client.INVALID_PARAM_PATH), string.Empty, string.Empty, string.Empty), logInfo.logFlag, logInfo.logPath);
                int errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.INVALID_PARAM_PATH];
                throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
            }
            // The proxy endpoint is optional. It is checked only when it is non-empty, and then it
            // must parse as an absolute URI. A bare host name with no scheme fails TryCreate and
            // is rejected with the same INVALID_PARAM_PATH code as a missing address.
            if (proxyInfo.endpoint != null && proxyInfo.endpoint != string.Empty)
            {
                Uri uri;
                if (!Uri.TryCreate(proxyInfo.endpoint, UriKind.Absolute, out uri))
                {
                    Logger.Error(Logger.CreateLogMessage(ErrorMessageCreator.GetClientLogCode("Initialize", (int)HResult_Client.INVALID_PARAM_PATH), string.Empty, string.Empty, string.Empty), logInfo.logFlag, logInfo.logPath);
                    int errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.INVALID_PARAM_PATH];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }
            }

            // The configuration is stored only after all checks pass. The polling address is kept
            // as given, with no trailing-slash normalisation, so how it ends decides how
            // LoginCabinet's Path.Combine joins the next segment.
            pushNotifyAddress = string.Empty;
            pushNotifyPollingAddress = pollingAddress;
            pushNotifyLogInfo = logInfo;
            pushNotifyProxyInfo = proxyInfo;
            // Every success and failure flag is cleared here. BlockThreadProcess acts on whichever
            // flag it finds set, so a flag left over from an earlier session would end a new wait
            // at once with the wrong result.
            connectFlag = false;
            subscribeFlag = false;
            unsubscribeFlag = false;
            disconnectFlag = false;
            handshakeFailFlag = false;
            connectFailFlag = false;
            subscribeFailFlag = false;
            unsubscribeFailFlag = false;
            disconnectFailFlag = false;
            // initNotifyFlag is the only guard Open checks before accepting credentials.
            // openNotifyFlag and closeNotifyFlag are not touched here, so calling Initialize again
            // does not change whether the client counts as open.
            initNotifyFlag = true;
            // The registration and per-cabinet tables are rebuilt empty: channel callbacks,
            // cabinet login URLs, cookie containers and polling workers. Subscribe fills the
            // cabinet tables one cabinet at a time as channels for new cabinets arrive.
            dicPushNotifyEvent = new Dictionary<string, PushNotifyEvent>();
            dicCabinetLoginStatus = new Dictionary<string, string>();
            bayeuxSession = new BayeuxSession();
            // This culture is used only to format HRESULT values as hexadecimal in the error log
            // lines below.
            culture = new CultureInfo("ja-JP");
            cookieContainerByCabinetId = new System.Collections.Hashtable();
            CabinetManagement = new Hashtable();
        }

        /// <summary>
        /// クライアントを起動する
        /// </summary>
        /// <param name="authInfo">認証情報</param>
        public void Open(AuthInfo authInfo)
        {
            // errorCode stays 0 unless one of this method's own checks raised the COMException.
            // The COMException catch tests it to choose between rethrowing that code and passing
            // on the ErrorCode of an exception that came from deeper code.
            int errorCode = 0;
            try
            {
                // ユーザIDまたはパスワードが未指定
                if ((authInfo.password == null || authInfo.password == string.Empty) || (authInfo.userId == null || authInfo.userId == string.Empty))
                {
                    // Both the user id and the password must be non-empty. The check runs before
                    // the already-open test, so bad credentials are reported as INVALID_PARAM_PATH
                    // even on a second Open.
                    Logger.Error(Logger.CreateLogMessage(ErrorMessageCreator.GetClientLogCode("Open", (int)HResult_Client.INVALID_PARAM_PATH), string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.INVALID_PARAM_PATH];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }

                // 起動済みフラグによる判定
                if (openNotifyFlag == true)
                {
                    // Calling Open a second time without a successful Close in between is refused
                    // with OPEN_MULTIPLE, and the stored credentials and flags are left as they
                    // are.
                    Logger.Error(Logger.CreateLogMessage(ErrorMessageCreator.GetClientLogCode("Open", (int)HResult_Client.OPEN_MULTIPLE), string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.OPEN_MULTIPLE];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }

                // 初期化済みフラグによる判定
                if (initNotifyFlag == true)
                {
                    // The credentials are kept for LoginCabinet, which sends them on each cabinet
                    // login during Subscribe. Both openNotifyFlag and pollingFlag are set here,
                    // which routes later Subscribe, Unsubscribe and Close calls to their polling
                    // branches.
                    pushNotifyAuthInfo = authInfo;
                    openNotifyFlag = true;
                    //接続開始
                    pollingFlag = true;

                    if (pollingFlag != true)
                    {
                    // Bayeux Protocol Negotiation
                        webSocketTransport = new WebSocketTransport(pushNotifyAddress, pushNotifyProxyInfo, this.pushNotifyAuthInfo);
                        // On the WebSocket route the transport is opened first, and this object is
                        // then registered as both message and error listener. Replies from that
                        // point on arrive in WST_OnMessage and failures arrive in WST_OnError.
                        webSocketTransport.Open();
                        webSocketTransport.AddMessageListener(this);
                        webSocketTransport.AddErrorListener(this);

                        // Handshake only sends the request. GetSuccessfulMessage turns the
                        // handshake reply into a Connect request, and BlockThreadProcess returns
                        // once the connect reply sets connectFlag. It throws if a handshake or
                        // connect failure flag appears or the timeout passes.
                        Handshake();
                        BlockThreadProcess(string.Empty, Constant.ClientTimeout);
                    }
                }
                else
                {
                    // Open before Initialize is reported with the same OPEN_MULTIPLE code as a
                    // double Open, so the HRESULT alone does not tell these two cases apart.
                    Logger.Error(Logger.CreateLogMessage(ErrorMessageCreator.GetClientLogCode("Open", (int)HResult_Client.OPEN_MULTIPLE), string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.OPEN_MULTIPLE];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                // 独自にスローされたエラーはそのままスロー
                if (errorCode != 0)
                {
                    // Rethrowing builds a fresh COMException with an empty message that carries
                    // only the HRESULT. Callers across COM should therefore rely on the error
                    // code, not on the exception text.
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }
                else
                {
                    // Websocket 失敗したらHRESULTエラー番号を返す
                    throw new System.Runtime.InteropServices.COMException(string.Empty, ce.ErrorCode);
                }
            }
            catch (System.Exception e)
            {
                // 拡張WebSocket/Pollingでコネクションされない/認証失敗/購読失敗など永久に接続されない状態になるため、例外として戻す
                if (pollingFlag != true)
                {
                    // Exceptions other than COMException are sorted here. On the WebSocket route
                    // the session is first marked Invalid, so any reply that arrives late is not
                    // treated as part of a live negotiation.
                    if (bayeuxSession != null)
                    {
                        bayeuxSession.State = BayeuxState.Invalid;
                    }

                    // The transport's failure is identified only by substrings of its exception
                    // message. Parameter, authorization, DNS and scheme failures become
                    // COMExceptions with Prefix_HResult_Infos codes. Connection, proxy, SSL and
                    // opening-handshake failures instead switch the client to polling.
                    if (e.Message.Contains("Parameter Type  Check Exception") == true)
                    {
                        errorCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_PARAM_INVALID];
                        // The format "X2" pads a value to at least two hex digits, so a full
                        // HRESULT is logged with all of its digits.
                        Logger.Error(errorCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                    }
                    else if (e.Message.Contains("Websocket is Unauthorized") == true)
                    {
                        errorCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_AUTHENTIC_FAIL];
                        Logger.Error(errorCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                    }
                    else if (e.Message.Contains("TcpClient Connect Is Failed") == true)
                    {
                        // 拡張WebSocket失敗したら、従来のポーリングに移行
                        Logger.Error(Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_CONNECT_FAIL].ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);

                        //接続開始
                        pollingFlag = true;

                        // On a fallback nothing is thrown. The error is logged, polling is
                        // enabled, and openNotifyFlag is kept true, so Open returns normally and
                        // the next Subscribe goes to the polling branch.
                        openNotifyFlag = true;
                    }
                    else if (e.Message.Contains("Proxy Connection Is Failed") == true)
                    {
                        // 拡張WebSocket失敗したら、従来のポーリングに移行
                        Logger.Error(Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_PROXY_CONNECT_FAIL].ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);

                        //接続開始
                        pollingFlag = true;

                        // A proxy connection failure takes the same fallback path as a direct TCP
                        // failure, with its own log code only.
                        openNotifyFlag = true;
                    }
                    else if (e.Message.Contains("SSL Certifacation Is Failed") == true)
                    {
                        // 拡張WebSocket失敗したら、従来のポーリングに移行
                        Logger.Error(Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_SSL_CERTIFACATION_FAIL].ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);

                        //接続開始
                        pollingFlag = true;

                        // An SSL certificate failure also falls back to polling rather than
                        // failing Open; the only difference is the logged code.
                        openNotifyFlag = true;
                    }
                    else if (e.Message.Contains("Websocket Handshake Is Failed") == true)
                    {
                        // 拡張WebSocket失敗したら、従来のポーリングに移行
                        Logger.Error(Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_OPENING_HANDSHAKE_FAIL].ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);

                        //接続開始
                        pollingFlag = true;

                        // A failed WebSocket opening handshake is the fourth case that falls back.
                        // A failure reported later through the Bayeux handshake reply comes back
                        // as a COMException from BlockThreadProcess and is handled by the earlier
                        // catch instead.
                        openNotifyFlag = true;
                    }
                    else if (e.Message.Contains("DNS Resolve Is Failed") == true)
                    {
                        // DNS failure is treated as final: Open throws, because neither WebSocket
                        // nor polling can reach a host that does not resolve.
                        errorCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_DNS_RESOLVING_FAIL];
                        Logger.Error(errorCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                    }
                    else if (e.Message.Contains("Unsupported scheme") == true)
                    {
                        // An unsupported scheme in the address also ends Open with a COMException,
                        // not a fallback to polling.
                        errorCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_UNSUPPORTED_SCHEME];
                        Logger.Error(errorCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                    }
                }
                else
                {
                    // In polling mode any non-COM exception is logged with the UNKNOWN code
                    // through HrError. The bare throw then passes the original exception on with
                    // its stack trace intact.
                    Logger.HrError(pushNotifyLogInfo.logPath, pushNotifyLogInfo.logFlag, "Open", Constant.LogCode[(int)ATCErrorCode.UNKNOWN], string.Empty, e);
                    throw ;
                }
            }
        }

        /// <summary>
        /// JSONレスポンスで受け取ったポーリングデータを解析する response="{"error":{"code":-10000,"message":"Parameter is invalid."}}"
        /// </summary>
        /// <param name="message">エラーのメッセージ</param>
        /// <returns>ステータスコード</returns>
        private string ParsePollingDataForLogin(string message)
        {
            // This parses the error body of a login reply. The whole body is parsed, the "error"
            // value is turned back into text and parsed a second time, and "code" is returned as a
            // string. For the body shown in the summary the result is "-10000".
            JSONDictionary errorDic;

            string statusCode = string.Empty;
            string statusMessage = string.Empty;

            errorDic = JSONDictionary.FromObject(message);
            JSONDictionary dic = JSONDictionary.FromObject(errorDic["error"].ToString());
            statusCode = dic["code"].ToString();
            statusMessage = dic["message"].ToString();

            return statusCode;
        }

        /// <summary>
        /// 購読開始
        /// </summary>
        /// <param name="channel">通知チャネル</param>
        /// <param name="callback">受信メッセージ通知用コールバック</param>
        /// <param name="pollingInterval">ポーリングインターバル</param>
        public void Subscribe(string channel, object callback, int pollingInterval)
        {
            // cabinetId is declared outside the try block so that the general catch can write it
            // to the log. If the failure happens before the channel is split, the log carries an
            // empty value.
            int errorCode = 0;
            string cabinetId = string.Empty;
            string folderId = string.Empty;

            try
            {
                // 引数が未指定時
                if (channel == null || channel == string.Empty || callback == null || pollingInterval <= 0)
                {
                    // All four arguments are checked together. A null or empty channel, a null
                    // callback, or an interval of 0 or less each give INVALID_PARAM_PATH. The raw
                    // channel is prefixed to the log code so the rejected value can be seen.
                    string log = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.INVALID_PARAM_PATH);
                    Logger.Error(Logger.CreateLogMessage(channel + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.INVALID_PARAM_PATH];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }

                // プロトコル自動判定
                if (pollingFlag == true)
                {
                    // チャネルからキャビネットIDとフォルダIDを取得する
                    string[] split = channel.Split('@');
                    // A polling channel must have at least four '@'-separated parts. Anything
                    // shorter cannot supply a cabinet id and a folder id, and is rejected before
                    // any login is attempted.
                    if (split.Length < 4)
                    {
                        string log = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.INVALID_PARAM_PATH);
                        // cabinetId has not been filled in yet at this point, so this log line
                        // carries only the code after the leading comma.
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.INVALID_PARAM_PATH];
                        throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                    }

                    // For example, the channel "a@b@c1@vk:f9" gives cabinetId "c1" and folderId
                    // "f9". Parts after the fourth are ignored, and a folder part without "vk:" is
                    // used as it is.
                    cabinetId = split[2];
                    folderId = split[3].Replace("vk:", string.Empty);

                    // Open済みフラグによる判定
                    if (openNotifyFlag == true)
                    {
                        // The lock serialises login, worker creation and channel registration
                        // across concurrent Subscribe calls. Without it, two callers for the same
                        // cabinet could both log in and both try to add a worker under the same
                        // key.
                        lock (thisLock)
                        {
                            // ポーリング処理（コネクション確立）用の情報
                            pollingTarget = new PollingTarget();
                            // A new PollingTarget replaces the shared field on every polling
                            // Subscribe. It must be assigned before LoginCabinet, because
                            // LoginCabinet calls DoLogin on this field.
                            pollingTarget.FolderId = folderId;

                            // キャビネットにログインしていない
                            if (this.dicCabinetLoginStatus.ContainsKey(cabinetId) == false)
                            {
                                // A cabinet is logged into only once; later channels for it reuse
                                // the login. A failed login throws a COMException out of the lock,
                                // so no worker is created and nothing is recorded for the cabinet.
                                this.LoginCabinet(cabinetId);
                            }

                            // キャビネット毎のコネクション管理用インスタンスを取得
                            PollingWorkerForCabinet tmpPollingWorkerForCabinet = null;

                            // The login URL is looked up by a culture-sensitive string.Compare
                            // over all entries. After a successful login the entry exists, so the
                            // URL is the notification URL that LoginCabinet built.
                            string tmpPollingLoginUrl = string.Empty;
                            foreach(KeyValuePair<string, string> keyValuePair in dicCabinetLoginStatus)
                            {
                                if(string.Compare(keyValuePair.Key,cabinetId) == 0)
                                {
                                    tmpPollingLoginUrl = keyValuePair.Value;
                                    break;
                                }
                            }

                            // 指定したキャビネットに対するPollingWorkerForCabinetのインスタンスがない場合は作る
                            if (this.CabinetManagement.Contains(cabinetId) == false)
                            {
                                // The worker is built once per cabinet from the login URL and that
                                // cabinet's cookie container, so its polling requests carry the
                                // session cookies from login. Later channels for the same cabinet
                                // reuse this worker from CabinetManagement.
                                tmpPollingWorkerForCabinet = new PollingWorkerForCabinet(tmpPollingLoginUrl, pushNotifyLogInfo, pushNotifyProxyInfo, cabinetId, this.GetCookieContainerByCabinet(cabinetId));
                                this.CabinetManagement.Add(cabinetId, tmpPollingWorkerForCabinet);
                            }
                            else
                            {
                                // 指定したキャビネットに対するPollingWorkerForCabinetのインスタンスを取得する
                                tmpPollingWorkerForCabinet = this.CabinetManagement[cabinetId] as PollingWorkerForCabinet;
                            }

                            // ポーリングチャネルリストにチャネルを登録を行う
                            tmpPollingWorkerForCabinet.Subscribe(channel, pollingInterval, callback);
                            // キャビネット用のポーリングコネクションがなければ、ポーリングコネクションを作成して、ポーリングを開始する
                            tmpPollingWorkerForCabinet.CreatePollingThreadByCabinet();
                        }
                    }
                    else
                    {
                        // 未Openエラー
                        string log = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.OPEN_MULTIPLE);
                        // In polling mode, Subscribe before Open is reported as OPEN_MULTIPLE from
                        // CLIENTERROR_HRESULT_INFOS. The WebSocket branch below reports the same
                        // case as OPEN_NOT from Prefix_HResult_Infos.
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.OPEN_MULTIPLE];
                        throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                    }
                }
                else
                {
                    // Open済みフラグによる判定
                    if (openNotifyFlag == true)
                    {
                        // 指定されたchannelに対して、すでに登録が行われていれば、エラー
                        if (this.CheckMultiChannel(channel) == false)
                        {
                            // This block runs only when CheckMultiChannel finds no channel with
                            // this name. A repeated channel therefore returns without an error,
                            // without sending a request and without replacing the first callback.
                            lock (thisLock)
                            {
                                // The callback is stored as a delegate to IPushNotify.PushNotify.
                                // An object that does not implement IPushNotify makes the cast
                                // yield null, and the member access then throws a
                                // NullReferenceException, which the general catch logs and
                                // rethrows.
                                PushNotifyEvent pne = new PushNotifyEvent((callback as IPushNotify).PushNotify);
                                dicPushNotifyEvent.Add(channel, pne);
                            }
                            // The request is sent before the channel is added to ChannelList with
                            // IsSubscribed false. The reply sets that flag to true in
                            // GetSuccessfulMessage, or leaves it false in GetFailedMessage, by
                            // matching the "subscription" value.
                            string msg = BayeuxMessageUtility.CreateSubscribeRequest(this.bayeuxSession, channel);
                            webSocketTransport.Send(msg);
                            BayeuxChannel bc = new BayeuxChannel(channel, false);
                            bayeuxSession.ChannelList.Add(bc);
                            // The Subscribing state routes the reply into the subscribe cases of
                            // GetSuccessfulMessage and GetFailedMessage.
                            bayeuxSession.State = BayeuxState.Subscribing;
                            // A rejected subscription does not throw here. GetFailedMessage has
                            // already passed an ERROR status to the callback, and
                            // BlockThreadProcess returns normally when it sees subscribeFailFlag.
                            BlockThreadProcess(string.Empty, Constant.ClientTimeout);
                        }
                    }
                    else
                    {
                        // 未Openエラー
                        errorCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_NOT];
                        Logger.Error(errorCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                // 独自にスローされたエラーはそのままスロー
                if (errorCode != 0)
                {
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }
                else
                {
                    // Websocket 失敗したらHRESULTエラー番号を返す
                    throw new System.Runtime.InteropServices.COMException(string.Empty, ce.ErrorCode);
                }
            }
            catch (System.Exception e)
            {
                // Any other failure, such as a NullReferenceException from the callback cast or an
                // exception from a polling worker, is logged with the cabinet id and rethrown
                // unchanged.
                Logger.HrError(pushNotifyLogInfo.logPath, pushNotifyLogInfo.logFlag, "Subscribe", Constant.LogCode[(int)ATCErrorCode.UNKNOWN], cabinetId, e);
                throw;
            }
        }

        /// <summary>
        /// Logs into one cabinet over the polling API and records its notification URL and cookies
        /// on success. Any failure is mapped to a COMException. Repeated failures are throttled:
        /// while a failure is recent, the method throws POLLING_UNAUTHORIZED without contacting the
        /// server.
        /// </summary>
        private void LoginCabinet(string cabinetId)
        {
            string statusCode = string.Empty;
            string statusMessage = string.Empty;

            // The debug entry records only the polling address and the log settings. The
            // credentials in pushNotifyAuthInfo are not written.
            if (Logger.IsDebugMode())
            {
                ArrayList iniDataList = new ArrayList();
                iniDataList.Add("pushNotifyPollingAddress:" + pushNotifyPollingAddress);
                iniDataList.Add("pushNotifyLogInfo(logFlag|logPath):" + pushNotifyLogInfo.logFlag.ToString() + "|" + pushNotifyLogInfo.logPath);
                Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.LOGIN], "Begin", iniDataList), pushNotifyLogInfo.logPath);
            }

            // ポーリング回数が1回以上存在する　かつ　最後のログイン失敗した時間から15分または30分以内であるとき
            if (this.pollingLoginFailedCount >= 1)
            {
                // The elapsed value is current local time in milliseconds, taken from DateTime.Now
                // ticks, minus the stamp of the last failure. It is then divided by
                // Constant.MillisecondUnit and floored, so a partial unit counts as zero.
                double elapsedMinutes = Math.Floor((new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds - this.pollingLoginFailedTime) / Constant.MillisecondUnit);

                // An elapsed value of zero or less moves the failure stamp to now, so the waiting
                // window is measured again from this call. A clock that has moved backwards makes
                // the difference negative and lands here.
                if (elapsedMinutes <= 0)
                {
                    this.pollingLoginFailedTime = new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds;
                }

                // The window depends on the count of failures. After one or two consecutive
                // failures PollingIntervalFifteenMin applies, and after three or four
                // PollingIntervalThirtyMin applies. The count is capped at 4, so every later
                // failure keeps the longer window.
                if ((this.pollingLoginFailedCount == 1 || this.pollingLoginFailedCount == 2)){
                    // Inside the window the login is refused before any network call, and the
                    // refusal is not logged. A ServerBusy reply later in this method produces the
                    // same POLLING_UNAUTHORIZED code, so callers see both cases alike.
                    if (elapsedMinutes <= Constant.PollingIntervalFifteenMin)
                    {
                        throw new System.Runtime.InteropServices.COMException(string.Empty, Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_UNAUTHORIZED]);
                    }
                }else{
                    if (elapsedMinutes <= Constant.PollingIntervalThirtyMin)
                    {
                        throw new System.Runtime.InteropServices.COMException(string.Empty, Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_UNAUTHORIZED]);
                    }
                }    
            }

            string response = string.Empty;
            int hRESULT = 0;

            // Each attempt gets a new cookie container. It is stored per cabinet only when the
            // login succeeds, so cookies from a failed attempt are never reused.
            this.cookieContainer = new CookieContainer();

            string pollingLoginUrl = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(this.pushNotifyPollingAddress, "api/"), cabinetId + "/"), "notification/");
            // ポーリング処理に関する制御情報クラスを起動する
            string result = this.pollingTarget.DoLogin(this.pushNotifyAuthInfo, pollingLoginUrl, cookieContainer, out response, pushNotifyProxyInfo, pushNotifyLogInfo);

            if (Logger.IsDebugMode())
            {
                Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.LOGIN], "End", "StatusCode:" + response), pushNotifyLogInfo.logPath);
            }

            // A login counts as failed unless the response is "OK" and the body contains "result"
            // but not "error". Every failure, including NotFound, raises the count and restamps
            // the time before being classified below. For example, a fifth straight failure leaves
            // the count at 4.
            if (string.Compare(response, "OK") != 0 || result.Contains("error") == true || result.Contains("result") == false)
            {
                this.pollingLoginFailedCount += 1;
                this.pollingLoginFailedTime = new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds;
                if (this.pollingLoginFailedCount > 4)
                {
                    this.pollingLoginFailedCount = 4;
                }
            }

            //"OK"かつデータが格納されていれば
            if ((string.Compare(response, "OK") == 0) && (result.Contains("error") == false)
                && (result.Contains("result") == true))
            {
                //正常に開始されたら、キャビネットIDとログイン時にレスポンスされたURLを格納
                dicCabinetLoginStatus.Add(cabinetId, pollingLoginUrl);

                // キャビネットIDから、ログイン時のレスポンスに含まれたクッキー情報取得クラスのインスタンスを返す
                this.cookieContainerByCabinetId.Add(cabinetId, this.cookieContainer);
                // On success the login URL and cookies are both stored under the cabinet id.
                // Subscribe calls this method only when the cabinet is not yet in
                // dicCabinetLoginStatus, so these Add calls do not meet an existing key on that
                // path. The failure count returns to 0, so the next failure starts with the
                // shorter window.
                this.pollingLoginFailedCount = 0;

                return;
            }
            else if (string.Compare(response, "NotFound") == 0 && string.IsNullOrEmpty(result))
            {
                // A NotFound response with an empty body means the notification endpoint does not
                // exist for this cabinet, and is reported as POLLING_NOT_EXIST. The log names
                // Subscribe because that is the public call that reaches this method.
                string log = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.POLLING_NOT_EXIST);
                Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                hRESULT = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_NOT_EXIST];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hRESULT);
            }
            else if (result.Contains("error") == true)
            {
                if (Logger.IsDebugMode())
                {
                    statusMessage = "login result from server :" + result;
                    Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.RESULT_DATA_PROCESS], "Begin", statusMessage), pushNotifyLogInfo.logPath);
                }

                // The server's error code is compared with the Constant exception strings. A body
                // containing "error" that is not valid JSON, or that lacks the expected keys,
                // makes the parse throw instead, and Subscribe's general catch handles it.
                statusCode = ParsePollingDataForLogin(result);

                if (Logger.IsDebugMode())
                {
                    Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.RESULT_DATA_PROCESS], "End", "StatusCode:" + statusCode), pushNotifyLogInfo.logPath);
                }

                // Server codes map as follows: AuthenticationFailed to POLLING_INVALID_PARAM,
                // UnregisteredUser to POLLING_OTHER, SessionQuotaExceeded to
                // POLLING_UNACCTIVED_DATAINVALID, InvalidSessionId to
                // POLLING_CABINET_AUTHENTIC_FAIL, UnspecifiedCabinetId to
                // POLLING_SERVER_IDENTIFY_LOGIN_COUNT, and ServerBusy to POLLING_UNAUTHORIZED.
                if (statusCode.Equals(Constant.AuthenticationFailedException) == true)
                {
                    string log = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.POLLING_INVALID_PARAM);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    hRESULT = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_INVALID_PARAM];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hRESULT);
                }
                else if (statusCode.Equals(Constant.UnregisteredUserException) == true)
                {
                    // サーバ側で例外が発生
                    string log = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.POLLING_OTHER);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    hRESULT = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_OTHER];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hRESULT);
                }
                else if (statusCode.Equals(Constant.SessionQuotaExceededException) == true)
                {
                    string log = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.POLLING_UNACCTIVED_DATAINVALID);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    hRESULT = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_UNACCTIVED_DATAINVALID];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hRESULT);
                }
                else if (statusCode.Equals(Constant.InvalidSessionIdException) == true)
                {
                    string log = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.POLLING_CABINET_AUTHENTIC_FAIL);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    hRESULT = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_CABINET_AUTHENTIC_FAIL];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hRESULT);
                }
                else if (statusCode.Equals(Constant.UnspecifiedCabinetIdException) == true)
                {
                    string log = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.POLLING_SERVER_IDENTIFY_LOGIN_COUNT);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    hRESULT = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_SERVER_IDENTIFY_LOGIN_COUNT];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hRESULT);
                }
                else if (statusCode.Equals(Constant.ServerBusy) == true)
                {
                    string log = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.POLLING_UNAUTHORIZED);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    hRESULT = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_UNAUTHORIZED];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hRESULT);
                }

                /***** ポーリングエラーの規定外のエラーの場合は、「通信エラー」扱い処理 *****/
                string logCode = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.COOPERATION_COMM_FAILED);
                // Any other server code is treated as a communication failure. The raw response
                // and body are appended to the log so the unmapped code can still be seen.
                string message = Logger.CreateLogMessage(cabinetId + "," + logCode, string.Empty, string.Empty, string.Empty);
                Logger.Error(message + "," + response + "," + result, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                hRESULT = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.COOPERATION_COMM_FAILED];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hRESULT);
            }
            else
            {
                // This branch covers failures without "error" in the body. Examples are "OK"
                // without "result", or any status other than NotFound with a body. They are also
                // reported as COOPERATION_COMM_FAILED.
                string logCode = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.COOPERATION_COMM_FAILED);
                string message = Logger.CreateLogMessage(cabinetId + "," + logCode, string.Empty, string.Empty, string.Empty);
                Logger.Error(message + "," + response + "," + result, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                hRESULT = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.COOPERATION_COMM_FAILED];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hRESULT);
            }
        }

        private CookieContainer GetCookieContainerByCabinet(string cabinetId)
        {
            // The method returns null when the cabinet has no stored cookies. That happens if its
            // entry was removed between login and this call, or if the cabinet never logged in.
            // Callers pass the null on to the worker or to DoLogout.
            CookieContainer result = null;

            //ポーリング接続、URLの間に、削除が入ればnullになるので、ハンドリングする
            if (this.cookieContainerByCabinetId.ContainsKey(cabinetId) == true)
            {
                result = this.cookieContainerByCabinetId[cabinetId] as CookieContainer;
            }

            return result;
        }

        /// <summary>
        /// キャビネットで開いているファイルの更新状態を非同期に購読する
        /// </summary>
        /// <param name="subscribeOpt">購読情報配列</param>
        public void Subscribe(SubscribeOperation[] subscribeOpt)
        {
            int hrCode = 0;

            // An empty array is rejected with INVALID_PARAM_PATH. A null array fails earlier, with
            // a NullReferenceException from Length rather than a COMException.
            if (subscribeOpt.Length == 0)
            {
                Logger.Error(Logger.CreateLogMessage(ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.INVALID_PARAM_PATH), string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.INVALID_PARAM_PATH];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
            }

            //購読情報配列の数分ループ
            for (int i = 0; i < subscribeOpt.Length; i++)
            {
                // Each entry goes through the single-channel Subscribe in order. The first failure
                // stops the loop, and channels already subscribed stay registered, so a caller
                // that retries the whole array can hit the duplicate-channel handling.
                Subscribe(subscribeOpt[i].channel, subscribeOpt[i].pCallback, subscribeOpt[i].pollingInterval);
            }
        }

        /// <summary>
        /// 購読解除
        /// </summary>
        /// <param name="channel">通知チャネル</param>
        public void Unsubscribe(string channel)
        {
            // As in Subscribe, a nonzero errorCode marks this method's own rejections for the
            // COMException catch, and cabinetId is kept for the general catch's log line.
            int errorCode = 0;
            string cabinetId = string.Empty;

            try
            {
                //指定された引数が未指定時
                if (channel == null || channel == string.Empty)
                {
                    Logger.Error(Logger.CreateLogMessage(ErrorMessageCreator.GetClientLogCode("Unsubscribe", (int)HResult_Client.INVALID_PARAM_PATH), string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.INVALID_PARAM_PATH];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }

                if (pollingFlag != true)
                {
                    //Open済みフラグによる判定
                    if (openNotifyFlag == true)
                    {
                        //指定された購読解除対象のチャネル情報がなければ、エラー
                        if (dicPushNotifyEvent.ContainsKey(channel) == false)
                        {
                            // On the WebSocket route a channel with no registered callback is
                            // refused with OPEN_PARAM_INVALID, because its callback entry could
                            // not be removed afterwards.
                            errorCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_PARAM_INVALID];
                            Logger.Error(errorCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                        }

                        // A channel whose subscription was never confirmed, with IsSubscribed
                        // still false, is refused with NOTIFICATION_CLIENT_32768 before any
                        // unsubscribe request is sent.
                        for (int j = 0; j < bayeuxSession.ChannelList.Count; j++)
                        {
                            if (bayeuxSession.ChannelList[j].Channel == channel && bayeuxSession.ChannelList[j].IsSubscribed == false)
                            {
                                errorCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.NOTIFICATION_CLIENT_32768];
                                Logger.Error(errorCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                                throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                            }
                        }

                        BayeuxChannel bc = new BayeuxChannel(channel, true);
                        // Whether this probe matches the stored entry is decided by
                        // BayeuxChannel's Equals. When nothing matches, no request is sent and the
                        // method returns without error.
                        if (bayeuxSession.ChannelList != null && bayeuxSession.ChannelList.Contains(bc))
                        {
                            string msg = BayeuxMessageUtility.CreateUnsubscribeRequest(this.bayeuxSession, channel);
                            webSocketTransport.Send(msg);
                            bayeuxSession.State = BayeuxState.Unsubscribing;
                            // The channel and its callback are removed only after
                            // BlockThreadProcess returns. A rejected or timed-out unsubscribe
                            // throws first, so the registration stays in place.
                            BlockThreadProcess(string.Empty, Constant.ClientTimeout);
                            //購読解除できたら、リストから削除
                            bayeuxSession.ChannelList.Remove(bc);
                            lock (thisLock)
                            {
                                dicPushNotifyEvent.Remove(channel);
                            }
                        }
                    }
                    else
                    {
                        // 未Openエラー
                        errorCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.OPEN_NOT];
                        Logger.Error(errorCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                    }
                }
                else
                {
                    //Open済みフラグによる判定
                    if (openNotifyFlag == true)
                    {
                        string cabinetdomain = string.Empty;
                        string roomId = string.Empty;

                        string[] split = channel.Split('@');
                        // The same four-part '@' rule as Subscribe applies here, but only the
                        // cabinet id, part index 2, is needed to find the worker.
                        if (split.Length < 4)
                        {
                            string log = ErrorMessageCreator.GetClientLogCode("Unsubscribe", (int)HResult_Client.INVALID_PARAM_PATH);
                            Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.INVALID_PARAM_PATH];
                            throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                        }

                        cabinetId = split[2];
                        // If no worker exists for the cabinet, the method returns without error
                        // and the channel is treated as already unsubscribed.
                        PollingWorkerForCabinet tmpPollingWorkerForCabinet = null;

                        // キャビネットが存在するとき
                        if (this.CabinetManagement.Contains(cabinetId) == true)
                        {
                            // キャビネット毎に作成されたPollingWorkerForCabinetのインスタンスを取得する
                            tmpPollingWorkerForCabinet = this.CabinetManagement[cabinetId] as PollingWorkerForCabinet;

                            try
                            {
                                // PollingWorkerForCabinetのUnsubscribeのメソッドを呼ぶ
                                tmpPollingWorkerForCabinet.Unsubscribe(channel);
                            }
                            catch (System.Runtime.InteropServices.COMException ce)
                            {
                                // POLLING_CABINET_AUTHENTIC_FAIL means the cabinet's session is no
                                // longer valid. All its state is dropped and its worker stopped,
                                // so the next Subscribe for that cabinet logs in from scratch.
                                // Other codes leave the cabinet as it is.
                                if (ce.ErrorCode == Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_CABINET_AUTHENTIC_FAIL])
                                {
                                    if (this.CabinetManagement.Contains(cabinetId))
                                    {
                                        tmpPollingWorkerForCabinet = this.CabinetManagement[cabinetId] as PollingWorkerForCabinet;
                                        this.CabinetManagement.Remove(cabinetId);
                                        this.cookieContainerByCabinetId.Remove(cabinetId);
                                        this.dicCabinetLoginStatus.Remove(cabinetId);
                                        tmpPollingWorkerForCabinet.DestroyPollingThreadByCabinet();
                                    }
                                }

                                // ポーリングコネクション削除処理で例外になった場合は、拡張プロトコルのコネクション削除は行わないので、ここで処理を抜ける
                                throw;
                            }

                            // チャネル削除後に削除対象のキャビネット配下に登録中のチャネルがなければキャビネットからログアウト
                            if (tmpPollingWorkerForCabinet.IsNullCurrentCabinet() == true)
                            {
                                // The worker is stopped before the logout, which takes it from
                                // the table even when the server rejects the logout.
                                tmpPollingWorkerForCabinet.DestroyPollingThreadByCabinet();
                                // ポーリングユーザログアウト
                                this.LogOutCurrentCabinet(cabinetId);
                            }
                        }
                    }
                    else
                    {
                        // 未Openエラー
                        Logger.Error(Logger.CreateLogMessage(ErrorMessageCreator.GetClientLogCode("Unsubscribe", (int)HResult_Client.OPEN_MULTIPLE), string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        // Polling-mode Unsubscribe before Open uses OPEN_MULTIPLE, matching
                        // polling Subscribe rather than the WebSocket branch's OPEN_NOT.
                        errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.OPEN_MULTIPLE];
                        throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                // 独自にスローされたエラーはそのままスロー
                if (errorCode != 0)
                {
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }
                else
                {
                    // Websocket 失敗したらHRESULTエラー番号を返す
                    throw new System.Runtime.InteropServices.COMException(string.Empty, ce.ErrorCode);
                }
            }
            catch (System.Exception e)
            {
                Logger.HrError(pushNotifyLogInfo.logPath, pushNotifyLogInfo.logFlag, "Unsubscribe", Constant.LogCode[(int)ATCErrorCode.UNKNOWN], cabinetId, e);
                throw;
            }
        }

        /// <summary>
        /// Logs one cabinet out and removes its URL, cookies and worker entry before the server
        /// reply is checked. A failed logout is still reported as an exception, but the cabinet is
        /// gone from every table either way.
        /// </summary>
        private void LogOutCurrentCabinet(string cabinetId)
        {
            string response = string.Empty;
            string statusCode = string.Empty;
            int hrCode = 0;
            string statusMessage = string.Empty;
            string url = string.Empty;
      
            if (Logger.IsDebugMode())
            {
                ArrayList iniDataList = new ArrayList();
                iniDataList.Add("pushNotifyPollingAddress:" + pushNotifyPollingAddress);
                iniDataList.Add("pushNotifyLogInfo(logFlag|logPath):" + pushNotifyLogInfo.logFlag.ToString() + "|" + pushNotifyLogInfo.logPath);
                Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.LOGOUTCABINET], "Begin", iniDataList), pushNotifyLogInfo.logPath);
            }

            // If the cabinet has no stored URL, url stays empty and DoLogout is called with it.
            // The cookie lookup then returns null for the same reason.
            if (dicCabinetLoginStatus != null && dicCabinetLoginStatus.Count > 0)
            {
                foreach(KeyValuePair<string, string> keyValuePair in dicCabinetLoginStatus)
                {
                    if(string.Compare(keyValuePair.Key,cabinetId) == 0)
                    {
                        url = keyValuePair.Value;
                        break;
                    }
                }
            }

            // A new PollingTarget is used here, not the shared pollingTarget field, so a logout
            // does not replace the target that Subscribe set up for login.
            PollingTarget tmpPollingTarget = new PollingTarget();
            string logRequest = tmpPollingTarget.DoLogout(url, this.GetCookieContainerByCabinet(cabinetId), out response, pushNotifyProxyInfo, pushNotifyLogInfo);

            if (Logger.IsDebugMode())
            {
                Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.LOGOUTCABINET], "End", "StatusCode:" + response), pushNotifyLogInfo.logPath);
            }

            // The entries are removed before the reply is checked. This is why the worker must
            // already be stopped by the caller: after this line nothing refers to it any more.
            this.dicCabinetLoginStatus.Remove(cabinetId);
            this.cookieContainerByCabinetId.Remove(cabinetId);
            this.CabinetManagement.Remove(cabinetId);

            // Success requires "OK" with "result" and without "error". The logout codes map as
            // follows: InvalidSessionId to POLLING_CABINET_AUTHENTIC_FAIL, UnspecifiedSessionId to
            // POLLING_NOTHINGTARGET, ServerBusy to POLLING_UNAUTHORIZED, and anything else to
            // COOPERATION_COMM_FAILED.
            if (string.Compare(response, "OK") != 0 || logRequest.Contains("error") == true || logRequest.Contains("result") == false)
            {
                if (string.Compare(response, "NotFound") == 0 && string.IsNullOrEmpty(logRequest))
                {
                    string log = ErrorMessageCreator.GetClientLogCode("Unsubscribe", (int)HResult_Client.POLLING_NOT_EXIST);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_NOT_EXIST];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                }
                else if (logRequest.Contains("error") == true)
                {
                    if (Logger.IsDebugMode())
                    {
                        statusMessage = "close result from server :" + logRequest;
                        Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.LOGOUT_RESULT_INCLUDE_ERROR], "Begin", statusMessage), pushNotifyLogInfo.logPath);
                    }

                    statusCode = this.ParsePollingDataForLogout(logRequest);

                    if (Logger.IsDebugMode())
                    {
                        Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.LOGOUT_RESULT_INCLUDE_ERROR], "End", "StatusCode:" + statusCode), pushNotifyLogInfo.logPath);
                    }

                    if (statusCode.Equals(Constant.InvalidSessionIdException) == true)
                    {
                        string log = ErrorMessageCreator.GetClientLogCode("Unsubscribe", (int)HResult_Client.POLLING_CABINET_AUTHENTIC_FAIL);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_CABINET_AUTHENTIC_FAIL];
                        throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                    }
                    else if (statusCode.Equals(Constant.UnspecifiedSessionIdException) == true)
                    {
                        string log = ErrorMessageCreator.GetClientLogCode("Unsubscribe", (int)HResult_Client.POLLING_NOTHINGTARGET);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_NOTHINGTARGET];
                        throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                    }
                    else if (statusCode.Equals(Constant.ServerBusy) == true)
                    {
                        string log = ErrorMessageCreator.GetClientLogCode("Unsubscribe", (int)HResult_Client.POLLING_UNAUTHORIZED);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_UNAUTHORIZED];
                        throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                    }

                    /***** ポーリングエラーの規定外のエラーの場合は、「通信エラー」扱い処理 *****/
                    string logCode = ErrorMessageCreator.GetClientLogCode("Unsubscribe", (int)HResult_Client.COOPERATION_COMM_FAILED);
                    string logMessage = Logger.CreateLogMessage(cabinetId + "," + logCode, string.Empty, string.Empty, string.Empty);
                    Logger.Error(logMessage + "," + response + "," + logRequest, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.COOPERATION_COMM_FAILED];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                }
                else
                {
                    string logCode = ErrorMessageCreator.GetClientLogCode("Unsubscribe", (int)HResult_Client.COOPERATION_COMM_FAILED);
                    string logMessage = Logger.CreateLogMessage(cabinetId + "," + logCode, string.Empty, string.Empty, string.Empty);
                    Logger.Error(logMessage + "," + response + "," + logRequest, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.COOPERATION_COMM_FAILED];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                }
            }
        }

        /// <summary>
        /// ポーリングログアウト用のメソッド
        /// </summary>
        private void LogOutCabinet()
        {
            // Logs out every cabinet in turn during Close. Each cabinet's entries are removed and
            // its worker stopped only after its own logout succeeds. The first failure throws at
            // once.
            string response = string.Empty;
            string statusCode = string.Empty;
            int hrCode = 0;
            string statusMessage = string.Empty;
            Hashtable tmpTable = new Hashtable();
            System.Collections.ObjectModel.Collection<string> tmpList = new System.Collections.ObjectModel.Collection<string>();
        
            // The keys and URLs are copied first, because the loop removes entries from
            // dicCabinetLoginStatus. Enumerating that dictionary while removing from it would
            // throw an InvalidOperationException.
            if (dicCabinetLoginStatus != null && dicCabinetLoginStatus.Count > 0)
            {
                foreach (KeyValuePair<string, string> keyValuePair in dicCabinetLoginStatus)
                {
                    tmpTable.Add(keyValuePair.Key, keyValuePair.Value);
                    tmpList.Add(keyValuePair.Key);
                }
            }

            string pollingLoginUrl = string.Empty;

            // tmpList keeps the copied keys in index order so each can be reached by position, and
            // tmpTable supplies the matching URL for each key.
            for (int i = 0; i < tmpTable.Count; i++)
            {
                PollingTarget tmpPollingTarget = new PollingTarget();
                // Keyのみを回るように、Listからキーを取得する
                string tmpKeyValue = tmpList[i];
                pollingLoginUrl = tmpTable[tmpKeyValue].ToString();
                if (Logger.IsDebugMode())
                {
                    ArrayList iniDataList = new ArrayList();
                    iniDataList.Add("pushNotifyPollingAddress:" + pushNotifyPollingAddress);
                    iniDataList.Add("pushNotifyLogInfo(logFlag|logPath):" + pushNotifyLogInfo.logFlag.ToString() + "|" + pushNotifyLogInfo.logPath);
                    Logger.Debug(Logger.CreateDebugMessage(tmpKeyValue, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.LOGOUTCABINET], "Begin", iniDataList), pushNotifyLogInfo.logPath);
                }

                string logRequest = tmpPollingTarget.DoLogout(pollingLoginUrl, this.GetCookieContainerByCabinet(tmpKeyValue), out response, pushNotifyProxyInfo, pushNotifyLogInfo);

                if (Logger.IsDebugMode())
                {
                    Logger.Debug(Logger.CreateDebugMessage(tmpKeyValue, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.LOGOUTCABINET], "End", "StatusCode:" + response), pushNotifyLogInfo.logPath);
                }

                // On success the cabinet's URL and cookies are removed, and then its worker is
                // stopped and removed below. A failure throws before that point, so this cabinet
                // and all later ones keep their logins and workers, while earlier ones are already
                // cleared.
                if (string.Compare(response, "OK") == 0 && logRequest.Contains("error") == false && logRequest.Contains("result") == true)
                {
                    this.dicCabinetLoginStatus.Remove(tmpKeyValue);
                    this.cookieContainerByCabinetId.Remove(tmpKeyValue);
                }
                else
                {
                    // The failure mapping matches LogOutCurrentCabinet, except that the log
                    // entries name Close as the calling method.
                    if (string.Compare(response, "NotFound") == 0 && string.IsNullOrEmpty(logRequest))
                    {
                        string log = ErrorMessageCreator.GetClientLogCode("Close", (int)HResult_Client.POLLING_NOT_EXIST);
                        Logger.Error(Logger.CreateLogMessage(tmpKeyValue + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_NOT_EXIST];
                        throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                    }
                    else if (logRequest.Contains("error") == true)
                    {
                        if (Logger.IsDebugMode())
                        {
                            statusMessage = "close result from server :" + logRequest;
                            Logger.Debug(Logger.CreateDebugMessage(tmpKeyValue, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.LOGOUT_RESULT_INCLUDE_ERROR], "Begin", statusMessage), pushNotifyLogInfo.logPath);
                        }

                        statusCode = this.ParsePollingDataForLogout(logRequest);

                        if (Logger.IsDebugMode())
                        {
                            Logger.Debug(Logger.CreateDebugMessage(tmpKeyValue, Constant.LogCode_Debug[(int)PushNotifyDebugLogCode.LOGOUT_RESULT_INCLUDE_ERROR], "End", "StatusCode:" + statusCode), pushNotifyLogInfo.logPath);
                        }

                        if (statusCode.Equals(Constant.InvalidSessionIdException) == true)
                        {
                            string log = ErrorMessageCreator.GetClientLogCode("Close", (int)HResult_Client.POLLING_CABINET_AUTHENTIC_FAIL);
                            Logger.Error(Logger.CreateLogMessage(tmpKeyValue + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_CABINET_AUTHENTIC_FAIL];
                            throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                        }
                        else if (statusCode.Equals(Constant.UnspecifiedSessionIdException) == true)
                        {
                            string log = ErrorMessageCreator.GetClientLogCode("Close", (int)HResult_Client.POLLING_NOTHINGTARGET);
                            Logger.Error(Logger.CreateLogMessage(tmpKeyValue + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_NOTHINGTARGET];
                            throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                        }
                        else if (statusCode.Equals(Constant.ServerBusy) == true)
                        {
                            string log = ErrorMessageCreator.GetClientLogCode("Close", (int)HResult_Client.POLLING_UNAUTHORIZED);
                            Logger.Error(Logger.CreateLogMessage(tmpKeyValue + "," + log, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_UNAUTHORIZED];
                            throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                        }

                        /***** ポーリングエラーの規定外のエラーの場合は、「通信エラー」扱い処理 *****/
                        string logCode = ErrorMessageCreator.GetClientLogCode("Close", (int)HResult_Client.COOPERATION_COMM_FAILED);
                        string logMessage = Logger.CreateLogMessage(tmpKeyValue + "," + logCode, string.Empty, string.Empty, string.Empty);
                        Logger.Error(logMessage + "," + response + "," + logRequest, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.COOPERATION_COMM_FAILED];
                        throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                    }
                    else
                    {
                        string logCode = ErrorMessageCreator.GetClientLogCode("Close", (int)HResult_Client.COOPERATION_COMM_FAILED);
                        string logMessage = Logger.CreateLogMessage(tmpKeyValue + "," + logCode, string.Empty, string.Empty, string.Empty);
                        Logger.Error(logMessage + "," + response + "," + logRequest, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        hrCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.COOPERATION_COMM_FAILED];
                        throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                    }
                }

                // The worker is stopped only after a successful logout, so a cabinet whose logout
                // failed keeps polling until Close is called again.
                if (this.CabinetManagement.Contains(tmpKeyValue))
                {
                    (this.CabinetManagement[tmpKeyValue] as PollingWorkerForCabinet).DestroyPollingThreadByCabinet();

                    this.CabinetManagement.Remove(tmpKeyValue);
                }
            }
        }

        /// <summary>
        /// クライアントを停止
        /// </summary>
        public void Close()
        {
            int errorCode = 0;

            try
            {
                // 停止済みフラグによる判定
                if ((closeNotifyFlag == true && openNotifyFlag != true) || openNotifyFlag != true)
                {
                    // The condition reduces to "not open": the first clause already requires
                    // openNotifyFlag to be false. Close before Open, or a second Close, is
                    // therefore refused with OPEN_MULTIPLE.
                    Logger.Error(Logger.CreateLogMessage(ErrorMessageCreator.GetClientLogCode("Close", (int)HResult_Client.OPEN_MULTIPLE), string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    errorCode = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.OPEN_MULTIPLE];
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }

                // The WebSocket route sends the Bayeux disconnect, then waits for disconnectFlag,
                // then stops the periodic connect thread and closes the transport, in that order.
                if (pollingFlag != true)
                {
                    this.Disconnect();
                    BlockThreadProcess(string.Empty, Constant.ClientTimeout);

                    // ThreadConnect()のスレッドを停止する
                    if (connectThread != null && connectThread.IsAlive == true)
                    {
                        connectThread.Abort();
                    }
                    webSocketTransport.Close();
                }
                else
                {
                    //ポーリング処理を停止する。
                    this.LogOutCabinet();

                    // Cleared only after every cabinet logged out, so a failed Close leaves the
                    // client in polling mode and it can be called again.
                    pollingFlag = false;
                }

                // Both flags change only after a successful close. An exception leaves
                // openNotifyFlag true, so Close can be called again and Open still refuses a new
                // start.
                openNotifyFlag = false;
                closeNotifyFlag = true;
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                // 独自にスローされたエラーはそのままスロー
                if (errorCode != 0)
                {
                    throw new System.Runtime.InteropServices.COMException(string.Empty, errorCode);
                }
                else
                {
                    // Websocket 失敗したらHRESULTエラー番号を返す
                    throw new System.Runtime.InteropServices.COMException(string.Empty, ce.ErrorCode);
                }
            }
            catch (System.Exception e)
            {
                Logger.HrError(pushNotifyLogInfo.logPath, pushNotifyLogInfo.logFlag, "Unsubscribe", Constant.LogCode[(int)ATCErrorCode.UNKNOWN], string.Empty, e);
                throw;
            }
        }

        /// <summary>
        /// JSONレスポンスで受け取ったポーリングデータを解析する
        /// </summary>
        /// <param name="message">エラーのメッセージ</param>
        /// <returns>ステータスコード</returns>
        private string ParsePollingDataForLogout(string message)
        {
            JSONDictionary errorDic;

            string statusCode = string.Empty;
            string statusMessage = string.Empty;
            // Parses the error body of a logout reply in the same two steps as the login parser
            // and returns "code" as a string for comparison with the Constant values.
            errorDic = JSONDictionary.FromObject(message);
            JSONDictionary dic = JSONDictionary.FromObject(errorDic["error"].ToString());
            statusCode = dic["code"].ToString();
            statusMessage = dic["message"].ToString();
            return statusCode;
        }

        /// <summary>Bayeux Protocol Negotiation
        /// ハンドシェイク要求
        /// </summary>
        private void Handshake()
        { 
            // Setting the Handshaking state routes the server's reply into the handshake cases of
            // GetSuccessfulMessage and GetFailedMessage.
            string msg = BayeuxMessageUtility.CreateHandshakeRequest();
            webSocketTransport.Send(msg);
            bayeuxSession.State = BayeuxState.Handshaking;
        }
        /// <summary>
        /// 接続要求
        /// </summary>
        private void Connect()
        {
            // Connect is sent once after the handshake and then repeatedly by GetConnection. Each
            // call resets the state to Connecting, so pushed data keeps being handled in the
            // Connecting case between calls.
            string msg = BayeuxMessageUtility.CreateConnectRequest(this.bayeuxSession);
            webSocketTransport.Send(msg);
            bayeuxSession.State = BayeuxState.Connecting;
        }
        /// <summary>
        /// 切断要求
        /// </summary>
        private void Disconnect()
        {
            // The Disconnecting state lets GetSuccessfulMessage set disconnectFlag for Close's
            // wait, and lets GetFailedMessage set disconnectFailFlag.
            string msg = BayeuxMessageUtility.CreateDisconnectRequest(this.bayeuxSession);
            webSocketTransport.Send(msg);
            bayeuxSession.State = BayeuxState.Disconnecting;
        }
        
        /// <summary>
        /// スレッド起動処理
        /// </summary>
        private void Thread_Connect()
        {
            // The periodic connect loop starts only while no disconnect has been confirmed.
            if(this.disconnectFlag == false)
            {
                // An interval of 0 or less cannot drive the loop, so connectFailFlag is set
                // instead. A waiting BlockThreadProcess then throws NOTIFICATION_CLIENT_1024.
                if (bayeuxSession.Interval > 0) 
                {
                    connectThread = new Thread(new ThreadStart(this.GetConnection));
                    connectThread.Start();
                }
                else
                {
                    connectFailFlag = true;
                }
            }
        }
        /// <summary>
        /// スレッド起動処理（既定のインターバルで接続情報取得メソッドを呼出し続ける）
        /// </summary>
        private void GetConnection()
        {
            // The loop has no exit of its own; it ends only when the thread is aborted in Close or
            // BlockThreadProcess. With an Interval of 30000, a connect request is sent about every
            // 30 seconds, because Thread.Sleep takes milliseconds.
            while (true)
            {
                this.Connect();
                System.Threading.Thread.Sleep(bayeuxSession.Interval);
            }
        }

        /// <summary>
        /// WebSocketデータ受信時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="eventdata">受信データ</param>
        public void WST_OnMessage(Object sender, String eventdata)
        {
            // The utility's verdict is overridden to success when the raw text contains "data" and
            // not "error". Pushed notifications are therefore always handled by
            // GetSuccessfulMessage.
            bool flag = BayeuxMessageUtility.GetSuccessfulOrError(eventdata);
            if (eventdata.Contains("data") == true && eventdata.Contains("error") == false)
            {
                flag = true;
            }
            if (flag == true)
            {
                this.GetSuccessfulMessage(eventdata);
            }
            else
            {
                this.GetFailedMessage(eventdata);
            }
        }
        /// <summary>
        /// 成功メッセージ取得
        /// </summary>
        /// <param name="msg">サーバからのメッセージ</param>
        private void GetSuccessfulMessage(string msg)
        {
            // Replies are dispatched by the current session state, not by any request id. The
            // state set by the last request sent decides how a message is read, and each case
            // tests the raw text for substrings.
            BayeuxState status = bayeuxSession.State;
            switch (status)
            {
                case BayeuxState.Handshaking:
                    //ハンドシェイクの応答で、成功メッセージが戻ってきた場合
                    if (msg.Contains("handshake") == true)
                    {
                        // The clientId from the handshake reply is stored before Connect is sent,
                        // because the connect request is built from the session.
                        bayeuxSession.ClientId = BayeuxMessageUtility.GetValueFromResponse(msg, "clientId");
                        bayeuxSession.State = BayeuxState.Handshaked;

                        //ハンドシェイク処理が成功したら、接続処理継続
                        this.Connect();
                    }
 
                    break;
               
                // In the Connecting state the blocks below are independent substring tests, so one
                // message can trigger more than one of them. For example, text containing both
                // "connect" and "data" both sets connectFlag and delivers the data.
                case BayeuxState.Connecting:

                    // 接続要求の応答の場合
                    if (msg.Contains("connect") == true)
                    {
                        bayeuxSession.State = BayeuxState.Connected;

                        if (msg.Contains("interval") == true)
                        {
                            string advice = BayeuxMessageUtility.GetValueFromResponse(msg, "advice");
                            // The interval is read from the nested advice object and parsed with
                            // Convert.ToInt32, which throws on non-numeric text. Thread_Connect
                            // then starts the periodic connect loop with that value.
                            bayeuxSession.Interval = System.Convert.ToInt32(BayeuxMessageUtility.GetValueFromResponse(advice, "interval"));
                            this.Thread_Connect();

                        }
                        bayeuxSession.State = BayeuxState.Connected;
                        // connectFlag is what ends Open's wait on the WebSocket route.
                        connectFlag = true;
                    }

                    // チャネルに変更が通知された場合
                    if (msg.Contains("data") == true)
                    {
                        string clientsidemessage = BayeuxMessageUtility.GetValueFromResponse(msg, "data");
                        string channel = BayeuxMessageUtility.GetValueFromResponse(msg, "channel");

                        // Callbacks run under thisLock, so Subscribe and Unsubscribe cannot change
                        // dicPushNotifyEvent while a notification is being delivered.
                        lock (thisLock)
                        {
                            this.InnerMessageProcess(channel, clientsidemessage);
                        }
                    }

                    // 購読要求の応答の場合
                    if (msg.Contains("subscribe") == true)
                    {
                        // The channel named in "subscription" is marked as subscribed at its first
                        // match in ChannelList. The state then moves to Subscribed and
                        // subscribeFlag releases Subscribe's wait.
                        string channel = BayeuxMessageUtility.GetValueFromResponse(msg, "subscription");

                        for (int i = 0; i < bayeuxSession.ChannelList.Count; i++)
                        {
                            if (bayeuxSession.ChannelList[i].Channel == channel)
                            {
                                bayeuxSession.ChannelList[i].IsSubscribed = true;
                                break;
                            }
                        }

                        bayeuxSession.State = BayeuxState.Subscribed;
                        subscribeFlag = true;
                    }

                    break;

                case BayeuxState.Subscribing:

                    // 購読要求の応答の場合
                    if (msg.Contains("subscribe") == true)
                    {
                        string channel = BayeuxMessageUtility.GetValueFromResponse(msg, "subscription");

                        for (int i = 0; i < bayeuxSession.ChannelList.Count; i++)
                        {
                            if (bayeuxSession.ChannelList[i].Channel == channel)
                            {
                                bayeuxSession.ChannelList[i].IsSubscribed = true;
                                break;
                            }
                        }

                        bayeuxSession.State = BayeuxState.Subscribed;
                        subscribeFlag = true;
                    }

                    break;

                // Once subscribed, only pushed data is handled. Other replies in this state are
                // ignored.
                case BayeuxState.Subscribed:

                    // チャネルに変更が通知された場合
                    if (msg.Contains("data") == true) 
                    {
                        string clientsidemessage = BayeuxMessageUtility.GetValueFromResponse(msg, "data");
                        string channel = BayeuxMessageUtility.GetValueFromResponse(msg, "channel");

                       lock (thisLock)
                       {
                           this.InnerMessageProcess(channel, clientsidemessage);
                       }

                    }

                    break;

                case BayeuxState.Unsubscribing:

                    //購読解除の応答の場合
                    if (msg.Contains("unsubscribe") == true)
                    {
                        string channel = BayeuxMessageUtility.GetValueFromResponse(msg, "channel");
                        // unsubscribeFlag releases Unsubscribe's wait. Unsubscribe then removes
                        // the channel and its callback.
                        unsubscribeFlag = true;
                        bayeuxSession.State = BayeuxState.Unsubscribed;
                    }
                 
                    break;

                case BayeuxState.Disconnecting:

                    // 切断要求の応答の場合
                    if (msg.Contains("disconnect") == true)
                    {
                        //切断処理が成功したら、接続処理停止
                        bayeuxSession.State = BayeuxState.Disconnected;
                     
                        // disconnectFlag ends Close's wait and also keeps Thread_Connect from
                        // starting a new connect loop.
                        disconnectFlag = true;
                    }

                    break;
            }
        }
        /// <summary>
        /// 失敗メッセージ取得
        /// </summary>
        /// <param name="msg">サーバからのメッセージ</param>
        private void GetFailedMessage(string msg)
        {
            BayeuxState status = bayeuxSession.State;
            switch (status)
            {
                case BayeuxState.Handshaking:

                    // The handshake error text is kept in ErrorInfo, and handshakeFailFlag makes
                    // BlockThreadProcess throw NOTIFICATION_CLIENT_4096.
                    bayeuxSession.ErrorInfo = BayeuxMessageUtility.GetValueFromResponse(msg, "error");
                    bayeuxSession.State = BayeuxState.Invalid;
                    handshakeFailFlag = true;

                    break;

                case BayeuxState.Connecting:

                    bayeuxSession.ErrorInfo = BayeuxMessageUtility.GetValueFromResponse(msg, "error");
                    bayeuxSession.State = BayeuxState.Invalid;
                    // connectFailFlag makes a waiting BlockThreadProcess throw
                    // NOTIFICATION_CLIENT_1024 and mark the session Invalid.
                    connectFailFlag = true;
                    break;

                case BayeuxState.Subscribing:

                    bayeuxSession.ErrorInfo = BayeuxMessageUtility.GetValueFromResponse(msg, "error");

                    // The channel named in "subscription" is marked as not subscribed, so a later
                    // Unsubscribe for it is refused with NOTIFICATION_CLIENT_32768.
                    string channel = BayeuxMessageUtility.GetValueFromResponse(msg, "subscription");

                    for (int i = 0; i < bayeuxSession.ChannelList.Count; i++)
                    {
                        if (bayeuxSession.ChannelList[i].Channel == channel)
                        {
                            bayeuxSession.ChannelList[i].IsSubscribed = false;
                            break;
                        }
                    }

                    // StatusCode.SUCCESSで通知すると受け付け解除の処理が入ってしまうため、StatusCode.ERRORで通知する
                    PUSHNOTIFY_DATA pnEvent = new PUSHNOTIFY_DATA();
                    pnEvent.channel = channel;
                    pnEvent.statusCode = StatusCode.ERROR;

                    // The callback is looked up by the channel in the reply. A channel with no
                    // registered callback makes the indexer throw KeyNotFoundException on the
                    // receive path.
                    dicPushNotifyEvent[channel](ref pnEvent);
                    // The state goes back to Subscribed so that pushed data for the other channels
                    // keeps being delivered, and subscribeFailFlag ends Subscribe's wait without
                    // an exception.
                    bayeuxSession.State = BayeuxState.Subscribed;
                    subscribeFailFlag = true;
                    break;

                case BayeuxState.Unsubscribing:

                    bayeuxSession.ErrorInfo = BayeuxMessageUtility.GetValueFromResponse(msg, "error");
                    // The state stays Unsubscribing here. BlockThreadProcess then throws
                    // NOTIFICATION_CLIENT_32768 and marks the session Invalid.
                    unsubscribeFailFlag = true;
                    break;

                case BayeuxState.Disconnecting:

                    bayeuxSession.ErrorInfo = BayeuxMessageUtility.GetValueFromResponse(msg, "error");
                    bayeuxSession.State = BayeuxState.Invalid;
                    // A failed disconnect makes BlockThreadProcess close the transport and throw
                    // NOTIFICATION_CLIENT_8192.
                    disconnectFailFlag = true;
                    break;
            }
        }

        /// <summary>
        /// 受信メッセージ内部処理
        /// </summary>
        /// <param name="channel">チャネル</param>
        /// <param name="message">受信メッセージ</param>
        private void InnerMessageProcess(string channel, string message)
        {

            // 複数チャネル登録時（カンマ区切りで通知される場合）
            if (channel.Contains(",") == true)
            {
                // The server may report several channels joined by commas, and each registered one
                // gets its own callback with the same message. For example, "x,y" with only x
                // registered gives one callback. Parts are not trimmed, so "x, y" does not match
                // y.
                string[] splitchannel = channel.Split(',');
                for (int i = 0; i < splitchannel.Length; i++)
                {
                    if (dicPushNotifyEvent.ContainsKey(splitchannel[i]))
                    {
                        // "modified" is checked first. When the message contains it but the value
                        // is not TRUE, the "r" branch is not tried and no callback fires.
                        if (message.Contains("modified"))
                        {
                            // The value is upper-cased with the invariant culture, so "true" and
                            // "True" both count. Only an exact TRUE after upper-casing triggers
                            // the callback.
                            if (string.Compare(BayeuxMessageUtility.GetValueFromResponse(message, "modified").ToUpper(System.Globalization.CultureInfo.InvariantCulture), "TRUE") == 0)
                            {
                                PUSHNOTIFY_DATA pnEvent = new PUSHNOTIFY_DATA();

                                pnEvent.channel = splitchannel[i];
                                pnEvent.statusCode = StatusCode.SUCCESS;
                                pnEvent.data = message;

                                dicPushNotifyEvent[splitchannel[i]](ref pnEvent);
                            }
                        }
                        else if (message.Contains("r"))
                        {
                            // Contains("r") is true for any text holding that letter. Whether the
                            // callback fires in this branch therefore depends on the r value that
                            // GetValueFromResponse returns.
                            if (string.Compare(BayeuxMessageUtility.GetValueFromResponse(message, "r").ToUpper(System.Globalization.CultureInfo.InvariantCulture), "TRUE") == 0)
                            {
                                PUSHNOTIFY_DATA pnEvent = new PUSHNOTIFY_DATA();

                                pnEvent.channel = splitchannel[i];
                                pnEvent.statusCode = StatusCode.SUCCESS;
                                pnEvent.data = message;

                                dicPushNotifyEvent[splitchannel[i]](ref pnEvent);
                            }
                        }
                    }
                }
            }
            // 単一チャネル登録時
            else
            {
                // Single-channel messages follow the same rules. A channel without a registered
                // callback is skipped without error.
                if (dicPushNotifyEvent.ContainsKey(channel))
                {
                    if (message.Contains("modified"))
                    {
                        if (string.Compare(BayeuxMessageUtility.GetValueFromResponse(message, "modified").ToUpper(System.Globalization.CultureInfo.InvariantCulture), "TRUE") == 0)
                        {
                            PUSHNOTIFY_DATA pnEvent = new PUSHNOTIFY_DATA();

                            pnEvent.channel = channel;
                            pnEvent.statusCode = StatusCode.SUCCESS;
                            pnEvent.data = message;

                            dicPushNotifyEvent[channel](ref pnEvent);
                        }
                    }
                    else if (message.Contains("r"))
                    {
                        if (string.Compare(BayeuxMessageUtility.GetValueFromResponse(message, "r").ToUpper(System.Globalization.CultureInfo.InvariantCulture), "TRUE") == 0)
                        {
                            PUSHNOTIFY_DATA pnEvent = new PUSHNOTIFY_DATA();

                            pnEvent.channel = channel;
                            pnEvent.statusCode = StatusCode.SUCCESS;
                            pnEvent.data = message;

                            dicPushNotifyEvent[channel](ref pnEvent);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// WebSocketエラー時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="eventdata">エラー発生時のイベント情報</param>
        public void WST_OnError(Object sender, String eventdata)
        {
            // A transport error invalidates the session, and BlockThreadProcess with "error" then
            // throws WST_ON_ERROR after one sleep interval, out of this listener call.
            if (bayeuxSession != null)
            {
                bayeuxSession.State = BayeuxState.Invalid;
            }

            BlockThreadProcess("error", Constant.ClientTimeout);
        }

        /// <summary>
        /// クライアントブロックスレッド
        /// </summary>
        /// <param name="msg">サーバからのメッセージ</param>
        /// <param name="clientTimeout">クライアントタイムアウト</param>
        private void BlockThreadProcess(string msg, int clientTimeout)
        {
            // Waits on the flags that the message handlers set, checking them after each short
            // sleep. An error message is checked first, then the failure flags, then the success
            // flags. The first flag found set is cleared and acted on, so each reply ends exactly
            // one wait.
            int waitTime = 0;
            int hrCode;

            // waitTime grows by one interval per pass and the loop continues while it is at most
            // the timeout. With an interval of 100 and a timeout of 1000 there are 11 sleeps,
            // about 1.1 seconds, before the timeout error.
            do
            {
                //小刻みにブロックする
                System.Threading.Thread.Sleep(Constant.ThreadCommonSleepInterval);

                //WebSocketエラー処理の場合、即時にエラーリターンする
                if (msg.Equals("error"))
                {
                    // A transport error ends the wait at once. The periodic connect thread is
                    // aborted, so it stops sending on a transport that has failed.
                    hrCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.WST_ON_ERROR];

                    // ThreadConnect()のスレッドを停止する
                    if (connectThread != null && connectThread.IsAlive == true)
                    {
                        connectThread.Abort();
                    }
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                }

                //メッセージ受信によるエラー判定
                if (handshakeFailFlag)
                {
                    // Each failure flag is cleared before throwing, so the next wait does not see
                    // the same failure again.
                    handshakeFailFlag = false;
                    hrCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.NOTIFICATION_CLIENT_4096];
                    Logger.Error(hrCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);

                    if (bayeuxSession != null)
                    {
                        bayeuxSession.State = BayeuxState.Invalid;
                    }

                    throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                }
                if (connectFailFlag)
                {
                    connectFailFlag = false;
                    hrCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.NOTIFICATION_CLIENT_1024];
                    Logger.Error(hrCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);

                    if (bayeuxSession != null)
                    {
                        bayeuxSession.State = BayeuxState.Invalid;
                    }

                    throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                }

                // A subscribe failure returns normally, because GetFailedMessage has already
                // reported it to the channel's callback.
                if (subscribeFailFlag)
                {
                    subscribeFailFlag = false;
                    return;
                }
                if (unsubscribeFailFlag)
                {
                    unsubscribeFailFlag = false;
                    hrCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.NOTIFICATION_CLIENT_32768];
                    Logger.Error(hrCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);

                    if (bayeuxSession != null)
                    {
                        bayeuxSession.State = BayeuxState.Invalid;
                    }

                    throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                }
                if (disconnectFailFlag)
                {
                    disconnectFailFlag = false;
                    hrCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.NOTIFICATION_CLIENT_8192];
                    Logger.Error(hrCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);

                    if (bayeuxSession != null)
                    {
                        bayeuxSession.State = BayeuxState.Invalid;
                    }

                    // A failed disconnect closes the transport here, because Close's own call to
                    // Close the transport is skipped when this exception is thrown.
                    webSocketTransport.Close();
                    throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
                }

                //メッセージ受信による成功判定
                if (connectFlag)
                {
                    // Any success flag ends the wait, whichever request was sent, because the
                    // flags are not tied to a particular request.
                    connectFlag = false;
                    return;
                }
                if (subscribeFlag)
                {
                    subscribeFlag = false;
                    return;
                }
                if (unsubscribeFlag)
                {
                    unsubscribeFlag = false;
                    return;
                }
                if (disconnectFlag)
                {
                    disconnectFlag = false;
                    return;
                }

                waitTime = waitTime + Constant.ThreadCommonSleepInterval;

            }
            while (waitTime <= clientTimeout);

            //スレッド待ちタイムアウトの場合
            hrCode = Constant.Prefix_HResult_Infos[(int)HResult_Client.NOTIFICATION_CLIENT_1];
            // When no flag appears within the timeout, the session is marked Invalid and
            // NOTIFICATION_CLIENT_1 is thrown.
            Logger.Error(hrCode.ToString("X2", this.culture), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);

            if (bayeuxSession != null)
            {
                bayeuxSession.State = BayeuxState.Invalid;
            }

            throw new System.Runtime.InteropServices.COMException(string.Empty, hrCode);
        }

        /// <summary>
        /// 通知チャネルが既に登録されているかどうかを確認する
        /// </summary>
        /// <param name="channel">通知チャネル</param>
        /// <returns>true:既に通知チャネルは登録されている/false:これから登録しないといけない</returns>
        private bool CheckMultiChannel(string channel)
        {
            // Returns true at the first ChannelList entry whose name equals the channel exactly,
            // with a case-sensitive comparison. A null or empty list gives false. Subscribe sends
            // a request only on false.
            bool result = false;

            //すでにハンドシェイク済みであれば
            if (this.bayeuxSession.ChannelList != null && this.bayeuxSession.ChannelList.Count > 0)
            {
                for (int i = 0; i < bayeuxSession.ChannelList.Count; i++)
                {
                    //複数回同じチャネルを登録していないかチェック
                    if (bayeuxSession.ChannelList[i].Channel == channel)
                    {
                        result = true;
                        return result;
                    }
                }
            }

            return result;
        }
    }
}
