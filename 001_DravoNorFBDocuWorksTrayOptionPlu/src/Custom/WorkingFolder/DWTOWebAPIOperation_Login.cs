/*
 * Opens a web API session for the cabinet in UrlInfo and, only after Login returns, records that
 * cabinet through AddLoginedCabinet, the same shared record other operations update after a
 * re-login. GetErrorForHResult asks the base class first. It then groups specific codes into user,
 * access, busy, license, cabinet and connection messages, and any other code yields
 * ErrorLoginFailed with the code formatted in.
 */
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOResources;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    /// 操作：WebApi、ログイン。
    /// </summary>
    public class DWTOWebAPIOperation_Login : DWTOWebAPIOperation
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="info"></param>
        public DWTOWebAPIOperation_Login(DWTOUrlInfo info)
            : base(info)
        {
        }

        /// <summary>
        /// 処理内容。
        /// </summary>
        protected override void DoWork()
        {
            // ログイン。
            WebapiServer.Login(CheckInfo, WebapiOptions);

            // ログインされたキャビネットを加えます。
            AddLoginedCabinet(UrlInfo.CabinetID);
        }

        /// <summary>
        /// HRESULT に対応するエラー メッセージを取得します。
        /// </summary>
        /// <param name="hResult">エラーHRESULT。</param>
        /// <returns>エラー メッセージ。</returns>
        protected override string GetErrorForHResult(int hResult)
        {
            // 基底クラスの参照
            string message = base.GetErrorForHResult(hResult);
            // A non-empty base message takes precedence over every mapping below.
            if (message.Length > 0)
            {
                return message;
            }

            // エラー コードの取得
            // 認証情報が不正な場合
            if (hResult == DWTOError.DWTO_E_LOGON_FAILURE || hResult == DWTOError.DWTO_WEBAPI_ERRCOD_USER_ATH || hResult == DWTOError.DWTO_WEBAPI_ERRCOD_CLIENT_ATH)
            {
                // Three different codes all lead to ErrorLoginUnfairUser.
                return DWTOWFResource.ErrorLoginUnfairUser;
            }
            // ログインできない場合
            else if (hResult == DWTOError.DWTO_E_NETWORK_ACCESS_DENIED || hResult == DWTOError.DWTO_WEBAPI_ERRCOD_NO_PERMISSION)
            {
                return DWTOWFResource.ErrorLoginNotAccess;
            }
            // サーバーがビジーの場合
            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_SERVER_BUSY)
            {
                return DWTOWFResource.ErrorServerBusy;
            }
            // ライセンス超過
            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_MAX_SESSION)
            {
                return DWTOWFResource.ErrorServerNumExceeded;
            }
            // キャビネットが存在しない場合
            else if (hResult == DWTOError.DWTO_E_PATH_NOT_FOUND || hResult == DWTOError.DWTO_WEBAPI_ERRCOD_NO_CABINET || hResult == DWTOError.DWTO_WEBAPI_ERRCOD_UNREG_USER)
            {
                return DWTOWFResource.ErrorNoUseableCabinet;
            }
            // キャビネットが不明なエラー場合
            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_URL)
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    DWTOWFResource.ErrorFolderExpandedIsUnexpected, hResult);
            }
            // サーバーとの接続に失敗した場合
            else if (hResult == DWTOError.DWTO_E_ACCESSDENIED)
            {
                // DWTO_E_ACCESSDENIED gives the connection-failure message, while
                // DWTO_E_NETWORK_ACCESS_DENIED above gives ErrorLoginNotAccess, so the two codes
                // show different texts.
                return DWTOWFResource.ErrorConnectFail;
            }
            // 以上以外の場合
            else
            {
                // The code is formatted into ErrorLoginFailed with the invariant culture, so any
                // unmapped code still yields a message.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    DWTOWFResource.ErrorLoginFailed, hResult);
            }
        }
    }
}
