/*
 * Holds proxy settings: an on/off flag, a server name, a port and login credentials. With no
 * CharSet given, each string buffer marshals as 260 ANSI characters, unlike the Auto-charset
 * buffers of the pipe record.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    public struct PROXYINFOMANAGER
    {
        public bool bflag;      // Proxy情報の有効/無効(true=有効、false=無効)
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string strAddress;       // 接続するサーバ名
        public int nPortNumber;       // ポート番号
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string strUserName;      // 認証ユーザ名
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string strPassword;      // 認証パスワード
    };
}
