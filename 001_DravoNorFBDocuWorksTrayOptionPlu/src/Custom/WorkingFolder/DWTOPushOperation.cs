/*
 * Keeps one shared push-notification session for tray channels. It reads the polling server
 * address from the registry and proxy settings from a native DLL, then opens a
 * PushNotifyClient4Net session with the stored AuthInfo. Callers get the single instance from
 * GetInstance, set AuthInfo, and call PushOpen before subscribing, because subscribe and
 * unsubscribe do nothing while IsConnected is false. Each subscribed channel gets an update flag
 * and an error code in two dictionaries that share the same keys. The session is closed once the
 * last channel is unsubscribed.
 */
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;


namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    /// Pushクラス
    /// </summary>
    public class DWTOPushOperation
    {
        #region 使用するPush通知の機能
        private PushNotifyClient4Net pushNotifyClient;
        #endregion

        #region メンバー変数
        private string pollingAddress;
        /// <summary>
        /// Polling interval in milliseconds: 60 * 1000 = 60000, one minute. PushSubscribe casts it
        /// to int, so in the default unchecked context a value above int.MaxValue becomes negative.
        /// </summary>
        private uint interval = 60 * 1000;	// 初期化値1分
        private LogInfo logInfo;
        private AuthInfo authInfo;
        /// <summary>
        /// Set to true only after PushOpen's Initialize and Open both return. Set back to false by
        /// the close-after-unsubscribe methods. PushClose alone does not reset it.
        /// </summary>
        private bool isConnected = false;
        #endregion

        #region メンバ定数
        /// <summary>
        /// POLLINGサーバー
        /// </summary>
        public const string PollingServer = "POLLING_SERVER";

        /// <summary>
        /// ログファイルパス
        /// </summary>
        private const string LogPathTemplate = "{0}|_dwtoplgwf";
        #endregion

        #region 各通知値のenum
        /// <summary>
        /// 更新フラグ
        /// </summary>
        public const string MODIFIED = "modified";
        #endregion

        #region ConnectionCode定義

        /// <summary>
        /// 通信成功(True)
        /// </summary>
        public const string TRUE = "true";
        #endregion

        #region リソースからよみだす定数
        public const string TRAY = "/tray";
        public const string AT = "@";
        public const char SEMICOLON = ':';

        #endregion

        #region Proxy用(ProxyInfo構造体で使用)
        /// <summary>
        /// ホスト(アドレス+ポート)の長さ
        /// </summary>
        private const int HOST_LENGTH = 255;

        /// <summary>
        /// ポート規定値
        /// </summary>
        private const int PORT_DEFAULT = 0;

        /// <summary>
        /// ユーザー名の長さ
        /// </summary>
        private const int USERNAME_LENGTH = 255;

        /// <summary>
        /// パスワードの長さ
        /// </summary>
        private const int PASSWORD_LENGTH = 255;

        /// <summary>
        /// 成功終了値
        /// </summary>
        private const int SUCCEED_RETURN = 0;
        #endregion

        /// <summary>
        /// シングルトンインスタンス
        /// </summary>
        static DWTOPushOperation instance;

        /// <summary>
        /// DLLImport
        /// </summary>
        [DllImport("DWNetSet.dll", EntryPoint = "GetProxyInfo",
                CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetProxyInfo(
            ref bool bUseFlag,
            StringBuilder host,
            ref int port,
            StringBuilder username,
            StringBuilder password);

        #region プロパティ
        /// <summary>
        /// POLLINGアドレス
        /// 通知サーバー指定化
        /// </summary>
        public string PollingAddress
        {
            // Reads the registry on every get rather than once, so a changed POLLING_SERVER value
            // is picked up by the next PushOpen.
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                        DWTORegisterInfo.subKey))
                    {
                        // GetValue returns null for a missing value, and the cast then stores
                        // null. A value that is not a string throws and falls to the catch.
                        this.pollingAddress = (string)key.GetValue(PollingServer);
                        key.Close();
                        return this.pollingAddress;
                    }
                }
                catch
                {
                    // If the subkey cannot be opened, key is null and the GetValue call throws.
                    // The last successfully read address is returned instead, which is null before
                    // any read has succeeded.
                    return this.pollingAddress;
                }
            }
        }

        /// <summary>
        /// AuthInfoプロパティ
        /// </summary>
        public AuthInfo AuthInfo
        {
            get { return authInfo; }
            set { authInfo = value; }
        }

        /// <summary>
        /// Push通知インターバルのプロパティ
        /// </summary>
        public uint Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        /// <summary>
        /// Pushサーバーと接続中かのプロパティ
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            set { isConnected = value; }
        }

        /// <summary>
        /// 更新フラグの辞書
        /// </summary>
        public Dictionary<string, bool> HasUpdateDic
        {
            get { return hasUpdateDic; }
        }
        private Dictionary<string, bool> hasUpdateDic = new Dictionary<string, bool>();

        /// <summary>
        /// トレイのウィンドウハンドル辞書
        /// </summary>
        public Dictionary<string, IntPtr> TrayHwndDic
        {
            get { return trayHwndDic; }
        }
        private Dictionary<string, IntPtr> trayHwndDic = new Dictionary<string, IntPtr>();

        /// <summary>
        /// Push通知エラー辞書
        /// </summary>
        public Dictionary<string, int> PollingErrorCodeDic
        {
            get { return pollingErrorCodeDic; }
        }
        private Dictionary<string, int> pollingErrorCodeDic = new Dictionary<string, int>();
        #endregion

        #region メソッド
        /// <summary>
        /// コンストラクタ
        /// </summary>
        private DWTOPushOperation()
        {
            // The log template is formatted with the shared log folder path once, here, so later
            // changes to that folder path do not reach this client.
            pushNotifyClient = new PushNotifyClient4Net();

            // ログ情報
            this.logInfo.logFlag = true;
            this.logInfo.logPath = string.Format(LogPathTemplate, DWTOWebAPIOperation.LogFolderPath);
        }

        /// <summary>
        /// シングルトンインスタンスを取得する。
        /// </summary>		
        public static DWTOPushOperation GetInstance()
        {
            // Created lazily on first call, and every later call returns the same object, so all
            // callers share one client, one connection flag and the same dictionaries.
            if (instance == null)
            {
                instance = new DWTOPushOperation();
            }
            return instance;
        }

        /// <summary>
        /// Push開始
        /// </summary>
        public void PushOpen()
        {
            // Initialize must come before Open. If either call throws, isConnected stays false and
            // later subscribe calls are skipped.
            pushNotifyClient.Initialize(this.PollingAddress, this.logInfo, CreateProxyInfo());
            pushNotifyClient.Open(this.authInfo);
            this.isConnected = true;
        }

        /// <summary>
        /// プロキシ情報を生成する
        /// </summary>
        /// <returns>
        /// プロキシ情報
        /// </returns>
        public static ProxyInfo CreateProxyInfo()
        {
            ProxyInfo proxyInfo = new ProxyInfo();

            int flag = 0;                                               // プロキシを使用するか否か
            string address = string.Empty;                              // アドレス部分
            string port = string.Empty;                                 // ポート部分
            string username = string.Empty;                             // ユーザー名
            string password = string.Empty;                             // パスワード

            bool useFlag = false;                                       // 使用フラグの格納変数
            StringBuilder host = new StringBuilder(HOST_LENGTH);        // ホスト(アドレス+ポート)の格納変数
            int proxyPort = PORT_DEFAULT;                               // ポートの格納変数
            StringBuilder userName = new StringBuilder(USERNAME_LENGTH);// ユーザー名の格納変数
            StringBuilder pass = new StringBuilder(PASSWORD_LENGTH);    // パスワードの格納変数
            // Any failure, such as the DLL not loading, is treated as "no proxy" rather than
            // passed on to PushOpen.
            try
            {
                // プロキシを扱うDllのインポートメソッドを呼び出し、プロキシ情報を取得する。
                if (GetProxyInfo(ref useFlag, host, ref proxyPort, userName, pass) != SUCCEED_RETURN)
                {
                    // A nonzero result from the native call returns a ProxyInfo with no endpoint,
                    // user or password set, which means no proxy is used.
                    return proxyInfo;
                }
                // Converting useFlag gives 1 for true and 0 for false, so only an enabled proxy
                // fills in the fields below.
                flag = Convert.ToInt32(useFlag);                        // プロキシを使用するか否か
                if (flag == 1)
                {
                    address = host.ToString();                          // アドレス部分
                    port = Convert.ToString(proxyPort);                 // ポート部分
                    username = userName.ToString();                     // ユーザー名
                    password = pass.ToString();                         // パスワード

                }
            }
            catch (Exception)
            {
                // プロキシ未使用
                flag = 0;
                address = string.Empty;
                port = string.Empty;
                username = string.Empty;
                password = string.Empty;
            }
            // プロキシ情報を生成する
            if (flag == 1)
            {
                proxyInfo.endpoint = string.Format("http://{0}:{1}", address, port);
                proxyInfo.userName = username;
                proxyInfo.password = password;
            }
            return proxyInfo;
        }

        /// <summary>
        /// Push通知の購読を開始する
        /// </summary>
        public void PushSubscribe(string channel, object callback)
        {
            if (isConnected)
            {
                // The interval at the time of this call is the one used for this channel; changing
                // Interval later does not affect channels already subscribed.
                pushNotifyClient.Subscribe(channel, callback, (int)this.interval);
                // A repeated subscription to the same channel keeps its existing flag and error
                // code instead of resetting them. The ContainsKey check also keeps Add from
                // throwing on a duplicate key.
                if (!hasUpdateDic.ContainsKey(channel))
                {
                    hasUpdateDic.Add(channel, false);
                    pollingErrorCodeDic.Add(channel, 0);
                }
            }
        }

        /// <summary>
        /// Push通知の購読を解除する
        /// </summary>
        public void PushUnsubscribe(string channel)
        {
            // While not connected, neither the client nor the dictionaries are touched, so a
            // channel's entries survive an unsubscribe made after the session was closed.
            if (isConnected)
            {
                pushNotifyClient.Unsubscribe(channel);
                // Both dictionaries are removed together because they are only ever added to
                // together in PushSubscribe.
                if (hasUpdateDic.ContainsKey(channel))
                {
                    hasUpdateDic.Remove(channel);
                    pollingErrorCodeDic.Remove(channel);
                }
            }
        }

        /// <summary>
        /// Push通知の購読を解除する
        /// </summary>
        public void PushUnsubscribeClose(string channel)
        {
            PushUnsubscribe(channel);
            // The session closes only when this was the last channel. If PushUnsubscribe was
            // skipped because the client was not connected, the count may still be nonzero and
            // nothing closes.
            if (hasUpdateDic.Count == 0)
            {
                this.PushClose();
                this.isConnected = false;
            }

        }

        /// <summary>
        /// Push通知の購読を解除する
        /// </summary>
        public void PushAllUnsubscribeClose()
        {
            // Keys are copied into a list first, because PushUnsubscribe removes entries and
            // removing while enumerating Keys directly would throw.
            foreach (string channel in new List<string>(hasUpdateDic.Keys))
            {
                PushUnsubscribe(channel);
            }
            // If the client was not connected, no entries were removed, so the count check fails
            // and the close is skipped.
            if (hasUpdateDic.Count == 0)
            {
                this.PushClose();
                this.isConnected = false;
            }
        }

        /// <summary>
        /// Push通知のセッションを閉じる
        /// </summary>
        public void PushClose()
        {
            // Guards against closing a client that was never opened or was already closed. Callers
            // reset isConnected themselves after this call.
            if (isConnected)
            {
                pushNotifyClient.Close();
            }
        }
        #endregion
    }
}
