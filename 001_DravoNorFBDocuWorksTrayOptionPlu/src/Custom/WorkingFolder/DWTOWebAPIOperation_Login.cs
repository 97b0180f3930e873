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
            // An empty string from the base class means it did not recognize the code, so only
            // then do the login-specific mappings below apply.
            if (message.Length > 0)
            {
                return message;
            }

            // エラー コードの取得
            // 認証情報が不正な場合
            if (hResult == -2147023570 || hResult == -2146951145 || hResult == -2146951144)
            {
                // Three different codes all mean rejected credentials here, so they share one
                // message.
                return DWTOWFResource.ErrorLoginUnfairUser;
            }
            // ログインできない場合
            else if (hResult == -2147024831 || hResult == -2146951149)
            {
                return DWTOWFResource.ErrorLoginNotAccess;
            }
            // サーバーがビジーの場合
            else if (hResult == -2146951146)
            {
                return DWTOWFResource.ErrorServerBusy;
            }
            // ライセンス超過
            else if (hResult == -2146951143)
            {
                return DWTOWFResource.ErrorServerNumExceeded;
            }
            // キャビネットが存在しない場合
            else if (hResult == -2147024893 || hResult == -2146951166 || hResult == -2146951136)
            {
                // A missing cabinet and an unopenable cabinet are both reported to the user as no
                // usable cabinet.
                return DWTOWFResource.ErrorNoUseableCabinet;
            }
            // キャビネットが不明なエラー場合
            else if (hResult == -2146951167)
            {
                // The hResult is formatted into the message so the unknown cabinet error can still
                // be traced.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    DWTOWFResource.ErrorFolderExpandedIsUnexpected, hResult);
            }
            // サーバーとの接続に失敗した場合
            else if (hResult == -2147024891)
            {
                return DWTOWFResource.ErrorConnectFail;
            }
            // 以上以外の場合
            else
            {
                // Any code not matched above falls through to a generic login failure that shows
                // the raw hResult.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    DWTOWFResource.ErrorLoginFailed, hResult);
            }
        }
    }
}
