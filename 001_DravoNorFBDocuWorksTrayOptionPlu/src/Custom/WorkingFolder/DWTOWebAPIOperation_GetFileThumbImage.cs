/*
 * Fetches a server file's thumbnail with the "@fixed" image type and exposes the handle through
 * DDBHandle. Before asking the server, DoWork consults the shared NoPageFileList: a listed file is
 * removed from it and answered with the no-data HRESULT instead, so the skip applies to one
 * request only. Session expiry triggers one login and one retry; other COM errors use the common
 * mapping, and other exceptions become their HRESULT.
 */
using System;
using System.Runtime.InteropServices;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    ///     サムネイル画像を取得するクラスです。
    /// </summary>
    public class DWTOWebAPIOperation_GetFileThumbImage : DWTOWebAPIOperation
    {
        #region メンバ変数

        /// <summary>
        ///     サムネイル画像を取得するファイルのURI
        /// </summary>
        private string fileID;
        /// <summary>
        ///     取得したサムネイル画像
        /// </summary>
        private IntPtr ddbHandle;
        #endregion

        #region プロパティ
        /// <summary>
        ///     取得したサムネイル画像を取得します。
        /// </summary>
        /// <returns>取得したサムネイル画像</returns>
        public IntPtr DDBHandle
        {
            get
            {
                // IntPtr.Zero until GetThumbnail writes it through its out argument.
                return this.ddbHandle;
            }
        }
        #endregion

        #region 公開メソッド

        /// <summary>
        ///     コンストラクタです。
        /// </summary>
        /// <param name="info">URL情報クラスのインスタンス</param>
        /// <param name="fileID">サムネイル画像を取得するファイルのURI</param>
        public DWTOWebAPIOperation_GetFileThumbImage(DWTOUrlInfo info, string fileID)
            : base(info)
        {
            this.fileID = fileID;
        }
        /// <summary>
        ///     DWTOWebAPIOperation_GetFileThumbImageクラスで使用する定数
        /// </summary>
        private struct ImageType
        {
            public const string Fixed = "@fixed";
            public const string Variable = "variable";
        }
        /// <summary>
        ///     WebAPIの処理を実行します。
        /// </summary>
        protected override void DoWork()
        {
             try
             {
                 //ページが取得できないファイルはページ取得のリクエストをskip
                 if (DWTOWebAPIOperation.NoPageFileList.Contains(this.fileID) )
                 {
                     // Removing the entry before throwing means a later request for the same file
                     // goes to the server again.
                     NoPageFileList.Remove(this.fileID);
                     // The exception raised here is thrown inside the try, so it is handled by the
                     // catch blocks below rather than leaving the method directly.
                     DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_NO_DATA);
                 }
                // サムネイル取得
                DWTOWebAPIOperation.WebapiServer.GetThumbnail(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions, this.fileID, DWTOWebAPIOperation_GetFileThumbImage.ImageType.Fixed, out this.ddbHandle);
            }
            catch (COMException ex)
            {
                // Only this one error code leads to a retry; a failure in the login or the second
                // GetThumbnail is thrown from inside the handler and skips the catch (Exception)
                // block.
                if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                {
                    // ログイン
                    DWTOWebAPIOperation.WebapiServer.Login(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions);
                    // サムネイル取得
                    DWTOWebAPIOperation.WebapiServer.GetThumbnail(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions, this.fileID, DWTOWebAPIOperation_GetFileThumbImage.ImageType.Fixed, out this.ddbHandle);
                    
                }
                else
                {
                    DWTOTray.ThrowExceptionForHResult(DWTOTray.GetSysErrCode(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_COMMON, ex.ErrorCode));
                }
            }
            catch (Exception ex)
            {
                DWTOTray.ThrowExceptionForHResult(Marshal.GetHRForException(ex));
            }
        }
        #endregion
    }
}
