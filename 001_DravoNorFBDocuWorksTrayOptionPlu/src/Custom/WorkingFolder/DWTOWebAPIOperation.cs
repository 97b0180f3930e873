/*
 * Runs web API server operations for working folders: each derived operation supplies DoWork,
 * which Run or RunWithCallback starts on a worker thread while the calling thread polls every 500
 * ms for a cancel request or a timeout. Process-wide static state is shared by every operation. It
 * covers the single WFServer, the proxy-aware CommunicationOptions, the authentication values, the
 * logged-in cabinet IDs and the moved-file and no-page file lists. The authentication helpers loop
 * between the credential dialog, a Login operation and the requested operation, and adjust the
 * credibility and dialog-hiding flags after each result. Accepted credentials are encrypted into
 * the per-user registry with a Base64 MD5 check value and read back when the type is first used.
 * Timeouts and retry counts come lazily from the machine registry and are cached in milliseconds.
 */
using System;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOResources;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOForms;

using Microsoft.Win32;

using wfolderCommunicationModel;

using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Reflection;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    /// Web API接続時の抽象クラスです。
    /// </summary>
    public abstract class DWTOWebAPIOperation : wfolderCommunicationModel.IProgressEvent, IDisposable, wfolderCommunicationModel.IWorkingFolderRegister
    {
        #region 字段

        /// <summary>
        /// Guards Dispose so the cancel form controller is released at most once, whether Dispose
        /// or the finalizer runs first.
        /// </summary>
        private bool isDisposed = false;
        /// <summary>
        /// 移動済みファイルの一覧
        /// </summary>
        private static List<string> hasMoveFileList = new List<string>();
        /// <summary>
        /// ページのないファイルの一覧
        /// </summary>
        private static List<string> noPageFileList = new List<string>();
        /// <summary>
        /// トレイ連携ファイルから読み出したキャビネットのID
        /// </summary>
        private static IList<string> cabinetListFromTrayFiles = new List<string>();
        /// <summary>
        /// コロン
        /// </summary>
        public const string ColonLetter = ":";

        public const string EFSMPUBLICDRAWER = "efsmPublicDrawer";

        private const string NoCabinetID = "NoCabinetID";

        /// <summary>
        /// ファイル操作スレッドのタイムアウト時間設定（ミリ秒）
        /// </summary>
        private static int m_THREAD_TIMEOUT = -1;

        /*
         * 秒数設定用の名称
         */
        private const string LoginTimeOut = "LOGIN_TIMEOUT";
        /// <summary>
        /// Registry value names for the login and other-operation timeouts; the stored numbers are
        /// seconds and the properties below multiply them by 1000.
        /// </summary>
        private const string OperationTimeOut = "TIMEOUT";

        /// <summary>
        /// スレッドの通常監視間隔(ミリ秒)
        /// </summary>
        private const int ThreadCommonSleepInterval = 500;

        private const string Thread_TimeOut = "THREAD_TIMEOUT";//文件操作线程的超时设置值的键
        private const string Retry_Times = "RETRY_TIMES";//文件操作的重试次数设置值的键

        /// <summary>
        /// ファイル操作スレッドのタイムアウトのデフォルト値（秒）
        /// </summary>
        private const int THREAD_TIMEOUT_DEFAULT_SECOND = 7200;

        /// <summary>
        /// ログイン操作をしているスレッドのタイムアウト時間設定（秒）
        /// </summary>
        private const int THREADLOGIN_TIMEOUT_DEFAULT_SECOND = 30;

        /// <summary>
        /// 履歴取得等のその他の操作をしているスレッドのタイムアウト時間設定（秒）
        /// </summary>
        private const int THREADOTHEROPERATION_TIMEOUT_DEFAULT_SECOND = 180;

        /// <summary>
        /// 重试次数默认值
        /// </summary>
        private const int RETRYTIMES_DEFAULT = 2;


        /// <summary>
        /// プロキシサーバー名の文字数制限
        /// </summary>
        private const int HOST_LENGTH = 255;

        /// <summary>
        /// ポート番号のデフォルト値
        /// </summary>
        private const int PORT_DEFAULT = 0;

        /// <summary>
        /// ユーザー名の文字数制限
        /// </summary>
        private const int USERNAME_LENGTH = 255;

        /// <summary>
        /// パスワードの文字数制限
        /// </summary>
        private const int PASSWORD_LENGTH = 255;


        /// <summary>
        /// 处理成功
        /// </summary>
        private const int SUCCEED_RETURN = 0;

        /// <summary>
        /// WFSのwebapi接続用
        /// </summary>
        private static WFServer webapiServer = new WFServer();

        /// <summary>
        /// logFolderを格納します。
        /// </summary>
        private static string logFolderPath = @"C:\Log";

        /// <summary>
        /// webapi通信のオプションです。
        /// </summary> 
        private static CommunicationOptions webapiOptions;

        /// <summary>
        /// ユーザー情報を格納します。
        /// </summary>
        private static CheckInfo authInfo = GetAuthInfoForRegister();

        /// <summary>
        /// ログイン済キャビネット一覧
        /// </summary>
        private static IList<string> loginedCabinetList = new List<string>();

        /// <summary>
        /// サーバー操作の排他用オブジェクト
        /// </summary>
        private static object webapiLock = new object();

        /// <summary>
        /// The {0} placeholder receives LogFolderPath; with the default folder the log path becomes
        /// C:\Log|_dwtoplgwf.
        /// </summary>
        private const string LogPathTemplate = @"{0}|_dwtoplgwf";
        /// <summary>
        /// The placeholder receives the OS version string, formatted with the invariant culture so
        /// the header does not vary with the user's locale.
        /// </summary>
        private const string UserAgent = "DocuWorks Tray Option/2.3.1/{0}";

        /// <summary>
        /// スレッド
        /// </summary>
        private Thread thread = null;

        /// <summary>
        /// サーバー操作の戻り値を格納します。
        /// </summary>
        private int result;

        /// <summary>
        /// 戻り値の排他用オブジェクト
        /// </summary>
        private object resultLock = new object();

        /// <summary>
        /// URL情報を格納します。
        /// </summary>
        private DWTOUrlInfo urlInfo = null;

        /// <summary>
        /// 通信処理中のキャンセルフォームのコントローラーを格納します。
        /// </summary>
        private DWTOCancelFormController cancelFormController = null;

        /// <summary>
        /// ファイル転送を中断するかどうか
        /// </summary>
        private bool isStop;

        /// <summary>
        /// タイムアウトしたかどうか
        /// </summary>
        private bool isTimeOut;

        #endregion

        #region 构造函数

        /// <summary>
        /// 指定パスのUrlInfo情報で初期化します。
        /// </summary>
        /// <param name="info">UrlInfo情報</param>
        protected DWTOWebAPIOperation(DWTOUrlInfo info)
        {
            // CheckInfo, IsLogin and UrlInfo all read urlInfo, so the authentication helpers need
            // instances built through this constructor.
            this.urlInfo = info;
        }
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        protected DWTOWebAPIOperation()
        {
        }

        #endregion

        #region 属性

        /// <summary>
        /// 移動済みファイルの一覧
        /// </summary>
        public static List<string> HasMoveFileList
        {
            // Returns the shared list itself, so additions and clears by callers are seen by every
            // operation.
            get { return hasMoveFileList; }
        }

        /// <summary>
        /// ページのないファイルの一覧
        /// </summary>
        public static List<string> NoPageFileList
        {
            get { return noPageFileList; }
        }

        /// <summary>
        /// Lazily computes the pull/push timeout in milliseconds. The stored value 7200, or a
        /// missing key or value, gives 7200 × 1000 = 7,200,000 ms. Any other value r seconds gives
        /// r × 1000 × RetryTimes + ThreadOtherOperationTimeOut; for example 600 with 2 retries and
        /// a 180-second other timeout gives 1,200,000 + 180,000 = 1,380,000 ms. An explicit 7200 in
        /// the registry also takes the first branch.
        /// </summary>
        private static int THREAD_TIMEOUT
        {
            get
            {
                if (m_THREAD_TIMEOUT < 0)
                {
                    m_THREAD_TIMEOUT = ReadRegisterInt(DWTORegisterInfo.subKey, Thread_TimeOut, THREAD_TIMEOUT_DEFAULT_SECOND);
                    if (m_THREAD_TIMEOUT == THREAD_TIMEOUT_DEFAULT_SECOND)
                    {
                        m_THREAD_TIMEOUT = m_THREAD_TIMEOUT * 1000;
                        return m_THREAD_TIMEOUT;
                    }
                    else
                    {
                        int times = RetryTimes;
                        m_THREAD_TIMEOUT = (m_THREAD_TIMEOUT * 1000 * times) + ThreadOtherOperationTimeOut;  //比进程设置的超时时间多一点时间，留给进程做出响应的时间
                        return m_THREAD_TIMEOUT;
                    }
                }
                else
                {
                    return m_THREAD_TIMEOUT;
                }

            }
        }

        /// <summary>
        /// -1 marks the retry count as unread; a negative registry value keeps this condition true,
        /// so the registry is read again on every access.
        /// </summary>
        private static int m_RetryTimes = -1;
        private static int RetryTimes
        {
            get
            {
                if (m_RetryTimes < 0)
                {
                    m_RetryTimes = ReadRegisterInt(DWTORegisterInfo.subKey, Retry_Times, RETRYTIMES_DEFAULT);
                    return m_RetryTimes;
                }
                else
                {
                    return m_RetryTimes;
                }
            }
        }

        /// <summary>
        /// 从注册表中读取int类型的值
        /// </summary>
        /// <param name="valueName">注册表中值的名字</param>
        /// <param name="subKey">注册表中的键值</param>
        /// <param name="defaultValue">出错时的默认值</param>
        /// <returns>注册表中的int值，出错时返回默认值</returns>
        private static int ReadRegisterInt(string subKey, string valueName, int defaultValue)
        {
            // Opens the machine-wide subkey read-only. A missing key or value yields defaultValue.
            // A value stored as anything other than a DWORD makes the int cast throw, and that
            // exception reaches the caller.
            int value = defaultValue;
            using (RegistryKey localKey = Registry.LocalMachine.OpenSubKey(subKey))
            {
                if (localKey != null)
                {
                    value = (int)localKey.GetValue(valueName, defaultValue);
                    localKey.Close();
                }
            }
            return value;
        }


        /// <summary>
        /// Cached login timeout in milliseconds; the default 30 seconds becomes 30,000 ms.
        /// </summary>
        private static int m_ThreadLoginTimeOut = -1;
        private static int ThreadLoginTimeOut
        {
            get
            {
                if (m_ThreadLoginTimeOut < 0)
                {
                    m_ThreadLoginTimeOut = ReadRegisterInt(DWTORegisterInfo.subKey, LoginTimeOut, THREADLOGIN_TIMEOUT_DEFAULT_SECOND);
                    m_ThreadLoginTimeOut = m_ThreadLoginTimeOut * 1000;
                    return m_ThreadLoginTimeOut;
                }
                else
                {
                    return m_ThreadLoginTimeOut;
                }

            }
        }
        /// <summary>
        /// Cached timeout for other operations in milliseconds; the default 180 seconds becomes
        /// 180,000 ms. THREAD_TIMEOUT adds it as a margin.
        /// </summary>
        private static int m_ThreadOtherOperationTimeOut = -1;
        private static int ThreadOtherOperationTimeOut
        {
            get
            {
                if (m_ThreadOtherOperationTimeOut < 0)
                {
                    m_ThreadOtherOperationTimeOut = ReadRegisterInt(DWTORegisterInfo.subKey, OperationTimeOut, THREADOTHEROPERATION_TIMEOUT_DEFAULT_SECOND);
                    m_ThreadOtherOperationTimeOut = m_ThreadOtherOperationTimeOut * 1000;
                    return m_ThreadOtherOperationTimeOut;
                }
                else
                {
                    return m_ThreadOtherOperationTimeOut;
                }
            }
        }

        /// <summary>
        /// Chooses the timeout by exact runtime type. Login uses the login timeout, and pull or
        /// push use THREAD_TIMEOUT. Every other type, including classes derived further from those
        /// three, gets the other-operation timeout, because GetType() is compared with ==.
        /// </summary>
        private int ThreadTimeOut
        {
            get
            {
                int opTimeout = ThreadOtherOperationTimeOut;
                //判断当前操作是否为Login类型,设置相应的超时时间
                if (this.GetType() == typeof(DWTOWebAPIOperation_Login))
                {
                    opTimeout = ThreadLoginTimeOut;
                }
                else if (this.GetType() == typeof(DWTOWebAPIOperation_PullFile) || this.GetType() == typeof(DWTOWebAPIOperation_PushFile))
                {
                    opTimeout = THREAD_TIMEOUT;
                }
                return opTimeout;
            }
        }

        /// <summary>
        /// WFSのwebapi接続用サーバーです。
        /// </summary>
        public static WFServer WebapiServer
        {
            get
            {
                // The registry root is reapplied on every read, so callers always get the server
                // configured for the plugin's subkey.
                webapiServer.SetRegistryRoot(DWTORegisterInfo.subKey);
                return webapiServer;
            }
        }

        /// <summary>
        /// 设置Log文件夹属性格式
        /// </summary>
        public static string LogFolderPath
        {
            get { return logFolderPath; }
            set { logFolderPath = value; }
        }


        /// <summary>
        /// webapiの接続オプションです。
        /// </summary>
        public static CommunicationOptions WebapiOptions
        {
            get
            {
                // Rebuilt on every read: the timeouts are taken from the cached properties, and
                // the proxy settings are queried again through CreateProxyInfo each time.
                webapiOptions.loginTimeOut = ThreadLoginTimeOut;
                webapiOptions.logFlag = true;
                webapiOptions.logPath = String.Format(LogPathTemplate, LogFolderPath);
                webapiOptions.operationTimeOut = ThreadOtherOperationTimeOut;
                webapiOptions.userAgent = String.Format(CultureInfo.InvariantCulture, UserAgent, System.Environment.OSVersion.VersionString);

                PROXYINFOMANAGER pi = CreateProxyInfo();

                webapiOptions.proxyUseFlag = pi.bflag;
                webapiOptions.Host = pi.strAddress;
                webapiOptions.Port = pi.nPortNumber;
                webapiOptions.userName = pi.strUserName;
                webapiOptions.password = pi.strPassword;
                return webapiOptions;
            }
        }
        /// <summary>
        /// DocuWorksのプロキシサーバー情報を取得しプロキシ情報の構造体に設定して返します。
        /// プロキシサーバーの設定を取得できない場合は、プロキシを無効にした状態を返します。
        /// </summary>
        /// <returns>プロキシサーバーの情報構造体</returns>
        private static PROXYINFOMANAGER CreateProxyInfo()
        {
            // The native call fills the StringBuilder buffers and the ref parameters. When it
            // fails, reports no proxy, or throws, the returned value keeps the state it had when
            // constructed, so the proxy stays off.
            PROXYINFOMANAGER proxyParams = new PROXYINFOMANAGER();

            int stat = -1; 	// DWNetSetの関数の戻り値
            int useFlag = 0; 	// プロキシ使用フラグ（数値）

            bool flag = false; 	// プロキシ使用フラグ
            string address = string.Empty; 	// プロキシ名
            string name = string.Empty; 	// プロキシサーバのユーザ名
            string pass = string.Empty; 	// プロキシサーバのパスワード

            // API向けのパラメータ：文字型
            StringBuilder paramHost = new StringBuilder(HOST_LENGTH);
            int paramPort = PORT_DEFAULT;
            StringBuilder paramName = new StringBuilder(USERNAME_LENGTH);
            StringBuilder paramPass = new StringBuilder(PASSWORD_LENGTH);

            try
            {
                // プロキシサーバーの情報を取得
                stat = GetProxyInfo(ref flag, paramHost, ref paramPort, paramName, paramPass);
                // Any non-zero status returns at once with nothing copied.
                if (stat != SUCCEED_RETURN)
                {
                    return proxyParams;
                }

                // 取得した値を「C#」の変数に格納
                useFlag = Convert.ToInt32(flag);
                // Convert.ToInt32 maps true to 1, so this branch runs only when the native call
                // asked for a proxy.
                if (useFlag == 1)
                {
                    address = paramHost.ToString(); // プロキシ名
                    name = paramName.ToString(); // プロキシサーバのユーザ名
                    pass = paramPass.ToString(); // プロキシサーバのパスワード
                }
            }
            catch (Exception)
            {
                // A missing native library or entry point throws on the call and ends up here too,
                // which turns the proxy off.
                useFlag = 0;
                address = string.Empty; 	// プロキシ名
                name = string.Empty; 	// プロキシサーバのユーザ名
                pass = string.Empty; 	// プロキシサーバのパスワード
            }

            // The port and credentials are copied only with the flag set, so a disabled proxy
            // never carries a host or password.
            if (useFlag == 1)
            {
                proxyParams.bflag = flag;
                proxyParams.strAddress = address;
                proxyParams.nPortNumber = paramPort;
                proxyParams.strUserName = name;
                proxyParams.strPassword = pass;
            }

            return proxyParams;
        }


        /// <summary>
        /// DWNetSet.dllにあるプロキシサーバーの情報を返す関数を定義。
        /// 
        /// 引数の意味：
        ///   flag         プロキシを使用フラグを返します。0:使わない、1:使う
        ///   address      プロキシのアドレスを返します
        ///   port         プロキシのポート番号を返します
        ///   username     プロキシサーバのユーザ名を返します
        ///   password     プロキシサーバのパスワードを返します
        /// </summary>
        [DllImport("DWNetSet.dll", CharSet = CharSet.Unicode)]
        private static extern int GetProxyInfo(ref bool bUseFlag, StringBuilder host, ref int nProxyPort, StringBuilder username, StringBuilder strPwd);



        /// <summary>
        /// Lets derived operations and the static auth helpers pass the same URL information to a
        /// new Login operation.
        /// </summary>
        protected DWTOUrlInfo UrlInfo
        {
            get { return this.urlInfo; }
        }

        /// <summary>
        /// MD5 Hash値を算出する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static byte[] CalcMD5Hash(byte[] value)
        {
            // Produces the 16-byte digest used as the tamper check value stored beside each
            // encrypted registry entry.
            byte[] hash = null;
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(value);
            }
            return hash;
        }

        /// <summary>
        /// MD5 Hash値を算出する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static byte[] CalcMD5Hash(string value)
        {
            // Hashes the UTF-8 bytes of the string, so the check value depends only on the exact
            // characters of the encrypted text.
            return CalcMD5Hash(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// SHA256 Hash値を算出する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static byte[] CalcSHA256Hash(byte[] value)
        {
            byte[] hash = null;
            using (SHA256 sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(value);
            }
            return hash;
        }

        /// <summary>
        /// SHA256 Hash値を算出する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static byte[] CalcSHA256Hash(string value)
        {
            return CalcSHA256Hash(Encoding.UTF8.GetBytes(value));
        }
        private static byte[] GetIV()
        {
            SecurityIdentifier securityIdentifier = WindowsIdentity.GetCurrent().User;
            byte[] binaryForm = new byte[securityIdentifier.BinaryLength];
            securityIdentifier.GetBinaryForm(binaryForm, 0);
            return CalcMD5Hash(binaryForm);
        }
        private static byte[] GetKey()
        {
            SecurityIdentifier securityIdentifier = WindowsIdentity.GetCurrent().User;
            byte[] binaryForm = new byte[securityIdentifier.BinaryLength];
            securityIdentifier.GetBinaryForm(binaryForm, 0);
            return CalcSHA256Hash(binaryForm);
        }

        /// <summary>
        /// While true, GetUserInfo blanks the dialog's user name and password and
        /// SetAuthInfoForRegister writes nothing; an OK in the dialog resets it to false.
        /// </summary>
        private static bool _isUserInfoCleared = false;
        /// <summary>
        /// ユーザー情報をクリアしたか
        /// </summary>
        public static bool IsUserInfoCleared
        {
            get { return _isUserInfoCleared; }
            set { _isUserInfoCleared = value; }
        }
        /// <summary>
        /// ユーザー情報を設定します。
        /// </summary>
        public static CheckInfo AuthInfo
        {
            // Replaced wholesale by GetUserInfo after the dialog is accepted; read back when
            // credentials are written to the registry.
            get { return authInfo; }
            set { authInfo = value; }
        }
        /// <summary>
        /// パスワードをクリアする
        /// </summary>
        public static void ClearPassword()
        {
            // Called after failed or cancelled logins when the password is not to be saved, so the
            // next dialog opens with an empty password field.
            authInfo.password = string.Empty;
        }
        /// <summary>
        /// ユーザーＩＤをクリアする
        /// </summary>
        public static void ClearUserId()
        {
            authInfo.userName = string.Empty;
        }

        /// <summary>
        /// 認証情報を返します。
        /// </summary>
        protected CheckInfo CheckInfo
        {
            get
            {
                // Starts from the shared authentication values and sets cabinetId to this
                // operation's cabinet before returning them.
                CheckInfo info = authInfo;
                info.cabinetId = urlInfo.CabinetID;
                return info;
            }
        }

        protected bool IsLogin
        {
            // True only when a login for this operation's cabinet has been recorded through
            // AddLoginedCabinet.
            get { return loginedCabinetList.Contains(this.urlInfo.CabinetID); }
        }

        public static IList<string> LoginedCabinetList
        {
            get { return loginedCabinetList; }
        }
        /// <summary>
        /// 指定したキャビネットをログイン済に追加する
        /// </summary>
        /// <param name="cabinetID"></param>
        protected static void AddLoginedCabinet(string cabinetID)
        {
            // Duplicate IDs are ignored, so one Remove in DeleteLoginedCabinet is enough to drop a
            // cabinet.
            if (loginedCabinetList.Contains(cabinetID))
            {
                return;
            }

            loginedCabinetList.Add(cabinetID);
        }
        /// <summary>
        /// 指定したキャビネットをログイン済から削除する
        /// </summary>
        /// <param name="cabinetID"></param>
        protected static void DeleteLoginedCabinet(string cabinetID)
        {
            // List.Remove leaves the list unchanged when the ID is absent.
            loginedCabinetList.Remove(cabinetID);
        }
        /// <summary>
        /// ログイン済みキャビネットがあるか
        /// </summary>
        public static bool HasLoginedCabinets
        {
            get { return loginedCabinetList.Count > 0; }
        }
        /// <summary>
        /// Set true after a login succeeds and false after one fails; while true, the auth loops
        /// skip the credential dialog.
        /// </summary>
        private static bool userIsCredible;
        /// <summary>
        /// ユーザー情報が信頼できるかどうか
        /// </summary>
        public static bool UserIsCredible
        {
            get { return userIsCredible; }
            set { userIsCredible = value; }
        }
        /// <summary>
        /// Approve resets this to false before it may show the dialog; when true, GetUserInfo hides
        /// the keep-login checkbox.
        /// </summary>
        private static bool isHideLoginCb;
        /// <summary>
        /// ログイン状態維持チェックボックスを隠すかどうかの設定
        /// </summary>
        public static bool IsHideLoginCb
        {
            get { return isHideLoginCb; }
            set { isHideLoginCb = value; }
        }
        /// <summary>
        /// ログイン状態の維持を有効にするかどうか
        /// True	有効にする
        /// False	有効にしない
        /// </summary>
        private const string StartLoginFlagItem = "StartLogin";
        /// <summary>
        /// Per-user DWORD flag. A missing key makes regKey null and a non-DWORD value fails the
        /// cast; both exceptions are caught and read as false. Any non-zero value reads true. The
        /// setter creates the key if needed, writes 1 or 0, and ignores failures.
        /// </summary>
        public static bool StartLoginFlag
        {
            get
            {
                try
                {
                    using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(DWTORegisterInfo.subKey))
                    {
                        if ((int)regKey.GetValue(StartLoginFlagItem, 0) == 0)
                        {
                            regKey.Close();
                            return false;
                        }
                        else
                        {
                            regKey.Close();
                            return true;
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                int flag = 0;
                if (value)
                {
                    flag = 1;
                }
                try
                {
                    using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(DWTORegisterInfo.subKey))
                    {
                        regKey.SetValue(StartLoginFlagItem, flag, RegistryValueKind.DWord);
                        regKey.Close();
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// When true, the auth loops skip the dialog even if the user is not yet credible; after a
        /// successful login it copies SavePasswordFlag, so only a saved password keeps the dialog
        /// hidden.
        /// </summary>
        private static bool isHideAuthenticationForm;
        /// <summary>
        /// ユーザー認証フォームを隠すかどうか
        /// </summary>
        public static bool IsHideAuthenticationForm
        {
            get { return isHideAuthenticationForm; }
            set { isHideAuthenticationForm = value; }
        }
        /// <summary>
        /// ログイン時にパスワードを保存するかどうか
        /// </summary>
        private static bool savePasswordFlag;
        public static bool SavePasswordFlag
        {
            get { return savePasswordFlag; }
            set { savePasswordFlag = value; }
        }

        #endregion
        #region 属性 - 認証情報のレジストリ項目

        private const string UserNameItem = "name";
        private const string PasswordItem = "pass";
        private const string SavePasswordFlagItem = "SaveFlag";

        /// <summary>
        /// Joins the encrypted text and its Base64 MD5 check value; the Base64 alphabet has no dot,
        /// so the check-value half never contains the separator.
        /// </summary>
        private const string HashSeparator = ".";

        #endregion
        #region 属性 - トレイ連携ファイルのキャビネット

        /// <summary>
        /// 指定したキャビネットをキャビネット履歴に追加する
        /// </summary>
        /// <param name="cabinetID"></param>
        public static void AddCabinetFromTrayFile(string cabinetID)
        {
            // Keeps each cabinet ID once, in order of first appearance.
            if (cabinetListFromTrayFiles.Contains(cabinetID))
            {
                return;
            }

            cabinetListFromTrayFiles.Add(cabinetID);
        }
        public static IList<string> CabinetListFromTrayFiles
        {
            get { return cabinetListFromTrayFiles; }
        }

        #endregion
        /// <summary>
        /// Implements the library's progress callback; transferredSize is not used, and the reply
        /// depends only on the stop flag.
        /// </summary>
        public void TransferFile(uint transferredSize, ref bool isContinue)
        {
            // The transfer goes on until CancelSoap sets isStop for a pull or push.
            isContinue = !isStop;
        }

        #region 事件 - 资源释放

        /// <summary>
        /// 破棄用のデストラクタです。
        /// </summary>
        ~DWTOWebAPIOperation()
        {
            // Passes false so the finalizer does not touch the cancel form controller, which may
            // already have been finalized.
            this.Dispose(false);
        }
        /// <summary>
        /// リソースを破棄します。
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose the finalizer is not needed, so it is suppressed.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// リソースの破棄用メソッドです。
        /// </summary>
        /// <param name="disposing">破棄中にtrueを設定します。干渉を避けるため。</param>
        protected virtual void Dispose(bool disposing)
        {
            // The controller is disposed only on an explicit Dispose call; later calls do nothing
            // because isDisposed stays true.
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (this.cancelFormController != null)
                    {
                        this.cancelFormController.Dispose();
                    }
                }
            }
            isDisposed = true;
        }

        #endregion

        #region 方法

        /// <summary>
        /// サーバー操作の本体です。
        /// </summary>
        protected abstract void DoWork();

        /// <summary>
        /// コールバック付きでスレッドを実行します。
        /// </summary>
        /// <param name="callBack"></param>
        /// <returns>処理結果</returns>
        public int RunWithCallback(IDWTOCallback callBack)
        {
            // Starts the worker and polls the callback instead of showing a cancel form or error
            // dialog. Pull and push run outside webapiLock so they can overlap other work; all
            // other operations hold the lock until the watch loop returns. The value returned is
            // whatever result holds then.
            if (this.GetType() == typeof(DWTOWebAPIOperation_PullFile) || this.GetType() == typeof(DWTOWebAPIOperation_PushFile))
            {
                thread = new Thread(new ThreadStart(SubThreadProc));
                thread.Start();
                WatchWithCallback(callBack);
            }
            else
            {
                lock (webapiLock)
                {
                    thread = new Thread(new ThreadStart(SubThreadProc));
                    thread.Start();
                    WatchWithCallback(callBack);
                }
            }

            return result;
        }

        private bool IsTimeOut
        {
            get { return isTimeOut; }
            set { isTimeOut = value; }
        }

        /// <summary>
        /// On each 500 ms tick a DWTO_S_FALSE answer from QueryContinue triggers CancelSoap, and
        /// the request is repeated on every tick while the callback keeps answering so. A null
        /// callback leaves only the timeout as a way to stop.
        /// </summary>
        private void WatchWithCallback(IDWTOCallback callBack)
        {
            int iSleepTime = 0;
            int timeout = ThreadTimeOut;
            while (thread.IsAlive)
            {

                if (null != callBack && DWTOError.DWTO_S_FALSE == callBack.QueryContinue())
                {
                    CancelSoap();
                }

                // Reached once the accumulated sleep reaches the timeout; for a 30,000 ms login
                // timeout that happens after 60 sleeps.
                if (iSleepTime >= timeout)
                {
                    this.IsTimeOut = true;
                    CancelSoap();
                    // Watching stops here even if the worker is still running. RunWithCallback
                    // then returns the timeout, as the worker reports it when it ends.
                    lock (resultLock)
                    {
                        result = DWTOError.DWTO_E_TIMEOUT;
                    }
                    return;
                }

                Thread.Sleep(ThreadCommonSleepInterval);
                iSleepTime += ThreadCommonSleepInterval;
            }
        }

        /// <summary>
        /// スレッドを実行します。
        /// </summary>
        /// <returns>処理結果</returns>
        public int Run()
        {
            // The cancel form is shown before the worker starts so the user can cancel at once; it
            // is closed only after Watch returns, and any error is shown after that.
            cancelFormController = new DWTOCancelFormController();
            cancelFormController.ShowCancelForm();
            if (this.GetType() == typeof(DWTOWebAPIOperation_PullFile) || this.GetType() == typeof(DWTOWebAPIOperation_PushFile))
            {
                thread = new Thread(new ThreadStart(SubThreadProc));
                thread.Start();
                Watch();
            }
            else
            {
                lock (webapiLock)
                {
                    thread = new Thread(new ThreadStart(SubThreadProc));
                    thread.Start();
                    Watch();
                }
            }

            cancelFormController.CloseCancelForm();
            this.ShowError();

            return result;
        }

        /// <summary>
        /// スレッドの状態を監視、WebAPI中断操作を実行します。
        /// </summary>
        private void Watch()
        {
            // Unlike WatchWithCallback, this loop does not leave at the timeout: it marks the
            // timeout and calls CancelSoap on every later tick until the worker exits, so Run
            // returns only once DoWork has ended.
            int iSleepTime = 0;
            int timeout = ThreadTimeOut;
            while (thread.IsAlive)
            {
                if (cancelFormController.IsCancel)
                {
                    CancelSoap();
                }

                if (iSleepTime >= timeout)
                {
                    this.IsTimeOut = true;
                    CancelSoap();
                }

                Thread.Sleep(ThreadCommonSleepInterval);
                iSleepTime += ThreadCommonSleepInterval;
            }
        }
        /// <summary>
        /// サーバー呼出中にエラーが発生した場合エラーを表示します。
        /// </summary>
        private void ShowError()
        {
            // Logout never shows a message. Success, user cancellation and an invalid session stay
            // silent; an invalid session is handled by the re-login loop in
            // StartOperationWithAuth. Other codes go through GetErrorForHResult, and an empty
            // message shows nothing.
            if (this.GetType() == typeof(DWTOWebAPIOperation_Logout))
            {
                return;
            }
            if (result == DWTOError.DWTO_S_OK ||
                result == DWTOError.DWTO_E_CANCELED ||
                result == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
            {
                return;
            }
            string message = GetErrorForHResult(result);
            if (String.IsNullOrEmpty(message))
            {
                return;
            }
            DWTORtlAwareMessageBox.Show(message, DWTOWFResource.PluginName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
        }
        /// <summary>
        /// 取得したHResultごとのエラーメッセージを定義
        /// </summary>
        /// <param name="hResult"></param>
        /// <returns></returns>
        protected virtual string GetErrorForHResult(int hResult)
        {
            // The base mapping knows only access denied and timeout; derived operations can
            // override it to add their own codes, and everything else maps to an empty string.
            switch (hResult)
            {
                case DWTOError.DWTO_E_NETWORK_ACCESS_DENIED:
                    return DWTOWFResource.ErrorConnectFail;
                case DWTOError.DWTO_E_TIMEOUT:
                    return DWTOWFResource.ErrorConnectTimeOut;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// スレッドを実行します。
        /// </summary>
        private void SubThreadProc()
        {
            // Starts from success so that a DoWork that returns normally reports OK unless a
            // timeout has been flagged. A COMException passes its own error code;
            // ThreadAbortException becomes unexpected unless a timeout or cancel was already
            // recorded. Other exceptions become unexpected, except for the disk-full code detected
            // in the SystemException branch.
            this.result = DWTOError.DWTO_S_OK;
            try
            {
                // Applies the plugin's locale to the worker so messages and parsing inside DoWork
                // follow it; an unknown locale name throws before DoWork runs and is reported
                // through the SystemException branch.
                thread.CurrentCulture = new CultureInfo(DWTOModule.LocaleLanguage);
                thread.CurrentUICulture = new CultureInfo(DWTOModule.LocaleLanguage);

                DoWork();

            }
            catch (COMException ce)
            {
                lock (resultLock)
                {
                    result = ce.ErrorCode;
                }
            }
            catch (ThreadAbortException)
            {
                lock (resultLock)
                {
                    if (result != DWTOError.DWTO_E_TIMEOUT && result != DWTOError.DWTO_E_CANCELED)
                    {
                        result = DWTOError.DWTO_E_UNEXPECTED;
                    }
                }
            }
            catch (SystemException ex)
            {
                result = DWTOError.DWTO_E_UNEXPECTED;

                // Reads the exception's HRESULT through its non-public _HResult field and compares
                // it with the disk-full code.
                if ((int)ex.GetType().GetField("_HResult", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ex) == DWTOError.DWTO_E_DISK_FULL)
                {
                    result = DWTOError.DWTO_E_DISK_FULL;
                }
            }
            catch (Exception)
            {
                lock (resultLock)
                {
                    result = DWTOError.DWTO_E_UNEXPECTED;
                }
            }
            finally
            {
                // A flagged timeout overrides any result from DoWork or the handlers, so a worker
                // that finishes after the watcher timed out still reports a timeout.
                if (IsTimeOut)
                {
                    result = DWTOError.DWTO_E_TIMEOUT;
                }
            }

        }

        /// <summary>
        /// サーバー呼び出しを中断します。
        /// </summary>
        private void CancelSoap()
        {
            // Pull and push stop cooperatively: isStop is seen on the next TransferFile callback.
            // Other operations ask the shared server object to cancel instead.
            if (this.GetType() == typeof(DWTOWebAPIOperation_PullFile) || this.GetType() == typeof(DWTOWebAPIOperation_PushFile))
            {
                isStop = true;
                return;
            }
            WebapiServer.SetWFUserCanceled();
        }
        /// <summary>
        /// 操作を認証付きで実行します。
        /// </summary>
        /// <param name="operation">実行する操作</param>
        /// <param name="hwndOwner">オーナーハンドル</param>
        /// <returns></returns>
        public static int StartOperationWithAuth(DWTOWebAPIOperation operation, IntPtr hwndOwner)
        {
            // The cabinet list runs in its own credential loop and saves the credentials on
            // success. For other operations the loop runs the operation while its cabinet is
            // logged in and returns any result except an invalid session. Otherwise it logs in
            // through RecordTrueAuthentication and saves the credentials. A Login operation stops
            // there with OK, while others loop again and run only if the cabinet is now in
            // loginedCabinetList.
            if (operation.GetType() == typeof(DWTOWebAPIOperation_GetCabinetList))
            {
                int result = GetCabinetListWithAuth(operation, hwndOwner);
                if (result != DWTOError.DWTO_S_OK)
                    return result;

                SetAuthInfoForRegister(DWTOWebAPIOperation.AuthInfo);
                return DWTOError.DWTO_S_OK;
            }
            else
            {
                while (true)
                {
                    if (operation.IsLogin)
                    {
                        int result = operation.Run();
                        if (result != DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                            return result;
                    }

                    int ret = RecordTrueAuthentication(hwndOwner, operation.UrlInfo);
                    if (ret != DWTOError.DWTO_S_OK)
                        return ret;

                    DWTOWebAPIOperation.SetAuthInfoForRegister(DWTOWebAPIOperation.AuthInfo);

                    if (operation.GetType() == typeof(DWTOWebAPIOperation_Login))
                        break;
                }
                return DWTOError.DWTO_S_OK;
            }
        }
        /// <summary>
        /// キャビネット一覧取得を認証付きで実行します。
        /// </summary>
        /// <param name="operation">実行する操作</param>
        /// <param name="hwndOwner">オーナーハンドル</param>
        /// <returns></returns>
        private static int GetCabinetListWithAuth(DWTOWebAPIOperation operation, IntPtr hwndOwner)
        {
            // Repeats until the operation returns OK or is cancelled through the cancel form. Each
            // other failure marks the user not credible, clears the password unless it is saved,
            // and forces the dialog on the next pass. Cancelling the dialog returns
            // DWTO_E_CANCELED at once, skipping the post-loop handling.
            int result;
            while (true)
            {
                if (!UserIsCredible && !IsHideAuthenticationForm)
                {
                    int ret = DWTOWebAPIOperation.GetUserInfo(hwndOwner);

                    if (ret != DWTOError.DWTO_S_OK)
                        return ret;
                }

                result = operation.Run();

                if (result == DWTOError.DWTO_S_OK || result == DWTOError.DWTO_E_CANCELED)
                {
                    break;
                }

                UserIsCredible = false;
                if (!DWTOWebAPIOperation.SavePasswordFlag)
                {
                    DWTOWebAPIOperation.ClearPassword();
                }
                IsHideAuthenticationForm = false;
            }

            // A cancel through the cancel form clears the password only if the user was never
            // confirmed and the password is not being saved.
            if (result == DWTOError.DWTO_E_CANCELED)
            {
                if (!UserIsCredible && !SavePasswordFlag)
                {
                    DWTOWebAPIOperation.ClearPassword();
                }
                return result;
            }

            //正確にログインが完了したと考えられるので信頼できるフラグを立てる。

            UserIsCredible = true;
            // After a confirmed login the dialog stays hidden on later calls only when the
            // password is saved.
            IsHideAuthenticationForm = SavePasswordFlag;

            return result;
        }
        /// <summary>
        /// ユーザーの信頼できる認証を登録する
        /// </summary>
        /// <param name="hwndOwner">オーナーハンドル</param>
        /// <param name="info">Url情報</param>
        /// <returns>処理結果</returns>
        private static int RecordTrueAuthentication(IntPtr hwndOwner, DWTOUrlInfo info)
        {
            // Same retry pattern as GetCabinetListWithAuth, but each pass builds a fresh Login
            // operation for the given URL, so a retry logs in again with the credentials just
            // entered.
            int result;
            while (true)
            {
                if (!UserIsCredible && !IsHideAuthenticationForm)
                {
                    int ret = GetUserInfo(hwndOwner);
                    if (ret != DWTOError.DWTO_S_OK)
                        return ret;
                }
                DWTOWebAPIOperation_Login login = new DWTOWebAPIOperation_Login(info);

                result = login.Run();

                if (result == DWTOError.DWTO_S_OK || result == DWTOError.DWTO_E_CANCELED)
                {
                    break;
                }

                UserIsCredible = false;
                if (!SavePasswordFlag)
                {
                    ClearPassword();
                }
                IsHideAuthenticationForm = false;
            }

            if (result == DWTOError.DWTO_E_CANCELED)
            {
                if (!UserIsCredible && !SavePasswordFlag)
                {
                    ClearPassword();
                }
                return result;
            }

            //正確にログインが完了したと考えられるので信頼できるフラグを立てる。

            UserIsCredible = true;
            IsHideAuthenticationForm = SavePasswordFlag;

            return result;
        }

        /// <summary>
        /// 承認処理を行います。
        /// </summary>
        /// <param name="hwndOwner">オーナーハンドル</param>
        /// <param name="info">Url情報</param>
        /// <param name="pCallback">コールバック</param>
        /// <returns></returns>
        public static int Approve(IntPtr hwndOwner, DWTOUrlInfo info, object pCallback)
        {
            // Makes a single attempt with no retry loop. The keep-login checkbox is shown, and the
            // dialog appears unless the user is credible or the form is hidden. Login runs through
            // RunWithCallback only for cabinets not yet logged in. A failure resets the credential
            // flags, shows the login operation's mapped message, and returns a fixed HRESULT in
            // place of the original code.
            int result;

            if (!UserIsCredible)
            {
                IsHideLoginCb = false;
                if (!IsHideAuthenticationForm)
                {
                    int ret = DWTOWebAPIOperation.GetUserInfo(hwndOwner);
                    if (ret != DWTOError.DWTO_S_OK)
                        return ret;
                }
            }

            result = DWTOError.DWTO_S_OK;

            // A cabinet already in the list skips the login, so the result stays OK and the
            // credentials are written again below.
            if (!LoginedCabinetList.Contains(info.CabinetID))
            {
                DWTOWebAPIOperation_Login login = new DWTOWebAPIOperation_Login(info);
                result = login.RunWithCallback((IDWTOCallback)pCallback);
            }

            if (result != DWTOError.DWTO_S_OK && result != DWTOError.DWTO_E_CANCELED)
            {
                UserIsCredible = false;
                if (!SavePasswordFlag)
                {
                    ClearPassword();
                }
                IsHideAuthenticationForm = false;

                DWTORtlAwareMessageBox.Show(new DWTOWebAPIOperation_Login(info).GetErrorForHResult(result), DWTOWFResource.PluginName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
                return unchecked((int)0x80040204);

            }


            if (result == DWTOError.DWTO_E_CANCELED)
            {
                if (!UserIsCredible && !SavePasswordFlag)
                {
                    ClearPassword();
                }
                return result;
            }

            //正確にログインが完了したと考えられるので信頼できるフラグを立てる。

            UserIsCredible = true;
            IsHideAuthenticationForm = SavePasswordFlag;
            if (result == DWTOError.DWTO_S_OK)
            {
                SetAuthInfoForRegister(AuthInfo);
            }
            return result;
        }

        /// <summary>
        /// ログインユーザー情報取得を行います。
        /// </summary>
        /// <returns>ログインユーザー情報を取得します。</returns>
        private static int GetUserInfo(IntPtr hwndOwner)
        {
            // Fills the dialog from the shared credentials, blanked when IsUserInfoCleared is set,
            // along with both checkbox states. Anything other than OK returns DWTO_E_CANCELED and
            // leaves the shared state unchanged. OK stores the entered values, writes
            // StartLoginFlag to the registry through its setter and resets the cleared flag; any
            // exception gives DWTO_E_UNEXPECTED.
            try
            {
                using (DWTOWFAuthenticationForm authenForm = new DWTOWFAuthenticationForm())
                {
                    CheckInfo dialogAuthInfo = AuthInfo;
                    if (IsUserInfoCleared)
                    {
                        dialogAuthInfo.password = string.Empty;
                        dialogAuthInfo.userName = string.Empty;
                    }
                    authenForm.AuthInfo = dialogAuthInfo;
                    authenForm.IsStartLogin = StartLoginFlag;
                    authenForm.IsSavePassword = SavePasswordFlag;
                    if (IsHideLoginCb)
                        authenForm.HideLoginCheckBox();

                    if (authenForm.ShowDialog(new NativeWindow(hwndOwner)) != DialogResult.OK)
                    {
                        return DWTOError.DWTO_E_CANCELED;
                    }
                    AuthInfo = authenForm.AuthInfo;
                    StartLoginFlag = authenForm.IsStartLogin;
                    SavePasswordFlag = authenForm.IsSavePassword;
                    IsUserInfoCleared = false;
                }
            }
            catch (Exception)
            {
                return DWTOError.DWTO_E_UNEXPECTED;
            }
            return DWTOError.DWTO_S_OK;
        }


        /// <summary>
        /// 清理注册表中的认证信息
        /// </summary>
        public static void ClearAuthInfoForRegister()
        {
            // Deletes the stored user name, password and save flag from the per-user key; errors,
            // including a value that is not there, are swallowed.
            try
            {
                using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\DRAVONOR\DocuWorks\Settings\WFS"))
                {
                    regKey.DeleteValue(UserNameItem);
                    regKey.DeleteValue(PasswordItem);
                    regKey.DeleteValue(SavePasswordFlagItem);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// レジストリに認証情報をセットする
        /// </summary>
        /// <returns></returns>
        private static void SetAuthInfoForRegister(CheckInfo info)
        {
            // Writes nothing while IsUserInfoCleared is set. Each value is stored as the encrypted
            // text E, a dot, and the Base64 MD5 of E's UTF-8 bytes; the 16-byte digest always
            // gives 24 Base64 characters. Without SavePasswordFlag the password and flag values
            // are deleted instead, after the user name has already been written.
            try
            {
                if (!IsUserInfoCleared)
                {
                    using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\DRAVONOR\DocuWorks\Settings\WFS"))
                    {
                        string userName = DWTOWebAPIOperation.Encrypt(info.userName);
                        regKey.SetValue(UserNameItem, string.Join(HashSeparator,
                            new string[] { userName, Convert.ToBase64String(CalcMD5Hash(userName)) }));
                        if (SavePasswordFlag)
                        {
                            string password = DWTOWebAPIOperation.Encrypt(info.password);
                            regKey.SetValue(PasswordItem, string.Join(HashSeparator,
                                new string[] { password, Convert.ToBase64String(CalcMD5Hash(password)) }));
                            regKey.SetValue(SavePasswordFlagItem, 1, RegistryValueKind.DWord);
                        }
                        else
                        {
                            regKey.DeleteValue(PasswordItem);
                            regKey.DeleteValue(SavePasswordFlagItem);
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// ユーザー情報を取得します。
        /// </summary>
        /// <returns></returns>
        private static CheckInfo GetAuthInfoForRegister()
        {
            // Runs when the type is initialised. A missing key (null regKey), a value without the
            // separator, or a check value that does not match all end in the catch, which blanks
            // the credentials and turns both flags off. For example, an absent name value reads as
            // "", which splits into one element, so name[1] throws.
            CheckInfo info = default(CheckInfo);

            try
            {
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\DRAVONOR\DocuWorks\Settings\WFS"))
                {
                    string[] name = ((string)regKey.GetValue(UserNameItem, string.Empty)).Split(HashSeparator.ToCharArray());
                    if (Convert.ToBase64String(CalcMD5Hash(name[0])) != name[1])
                    {
                        throw new Exception();
                    }
                    info.userName = Decrypt(name[0]);

                    // A saved password also hides the credential dialog, so the stored credentials
                    // are used without asking.
                    SavePasswordFlag = ((int)regKey.GetValue(SavePasswordFlagItem, 0) == 1);
                    if (SavePasswordFlag)
                    {
                        string[] pass = ((string)regKey.GetValue(PasswordItem, string.Empty)).Split(HashSeparator.ToCharArray());
                        if (Convert.ToBase64String(CalcMD5Hash(pass[0])) != pass[1])
                        {
                            throw new Exception();
                        }
                        info.password = Decrypt(pass[0]);
                    }
                    else
                    {
                        info.password = string.Empty;
                    }
                    IsHideAuthenticationForm = SavePasswordFlag;

                    info.cabinetId = string.Empty;
                }
            }
            catch
            {
                info.userName = string.Empty;
                info.password = string.Empty;
                info.cabinetId = string.Empty;
                SavePasswordFlag = false;
                IsHideAuthenticationForm = false;
            }

            try
            {
                // Read separately from the machine registry, so a missing server entry blanks only
                // baseUrl and leaves the credentials read above untouched.
                using (RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DRAVONOR\DWTO\ExtTray\{659F9F83-0C2F-4656-B8DA-D383189E74F7}"))
                {
                    info.baseUrl = (string)localKey.GetValue("SERVER", string.Empty);

                    localKey.Close();
                }
            }
            catch
            {
                info.baseUrl = string.Empty;
            }

            return info;

        }
        /// <summary>
        /// 暗号化
        /// </summary>
        /// <param name="decryptString"></param>
        /// <returns></returns>
        public static string Encrypt(string decryptString)
        {
            // Delegates to Encrypter; SetAuthInfoForRegister hashes the returned text for the
            // stored check value.
            return Encrypter.Encrypt(decryptString);
        }

        /// <summary>
        /// 復号化
        /// </summary>
        /// <param name="encryptString"></param>
        /// <returns></returns>
        public static string Decrypt(string encryptString)
        {
            // GetAuthInfoForRegister calls this only after the check value of the stored text has
            // matched.
            return Encrypter.Decrypt(encryptString);
        }

        /// <summary>
        /// DateTime.Parse follows the current thread's culture, which on the worker is the plugin
        /// locale, and throws FormatException on text it cannot read. The int casts split the
        /// 64-bit count into its upper and lower 32 bits; for example 0x01D0000080000000 gives high
        /// 0x01D00000 and low 0x80000000, which reads as -2147483648 in the int field.
        /// </summary>
        protected static FILETIME ConvertStringToFileTime(string time)
        {
            DateTime dateTime = DateTime.Parse(time);
            long fileTime = dateTime.ToFileTime();
            FILETIME ft;
            ft.dwHighDateTime = (int)(fileTime >> 32);
            ft.dwLowDateTime = (int)(fileTime);

            return ft;
        }
        #endregion

        #region 实现接口 IWorkingFolderRegister

        public void SetRegistryRoot(string strkey)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
