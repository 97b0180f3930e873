/*
 * Fetches the preview image of one page of a server file and keeps the resulting handle, which the
 * caller reads through DDBHandle after DoWork. The request always asks for the "@fixed" image
 * type. On an invalid-session COM error it logs in and repeats the request once; other COM errors
 * go through the common Web API mapping, and other exceptions become their HRESULT.
 */
using System;
using System.Runtime.InteropServices;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    ///     プレビュー画像を取得するクラスです。
    /// </summary>
    public class DWTOWebAPIOperation_GetFilePreviewImage : DWTOWebAPIOperation
    {
        #region メンバ変数

        /// <summary>
        ///     プレビュー画像を取得するファイルのURI
        /// </summary>
        private string fileID;
        /// <summary>
        ///     取得したプレビュー画像
        /// </summary>
        private IntPtr ddbHandle;

        /// <summary>
        ///     プレビュー画像を取得するページ番号
        /// </summary>
        private uint pageNumber;
        #endregion

        #region プロパティ
        /// <summary>
        ///     取得したプレビュー画像を取得します。
        /// </summary>
        /// <returns>取得したプレビュー画像</returns>
        public IntPtr DDBHandle
        {
            get
            {
                // Stays IntPtr.Zero until GetPreviewImage fills it through its out argument, so
                // reading it before DoWork gives no image.
                return this.ddbHandle;
            }
        }
        #endregion

        #region 公開メソッド

        /// <summary>
        ///     コンストラクタです。
        /// </summary>
        /// <param name="info">URL情報クラスのインスタンス</param>
        /// <param name="fileID">プレビュー画像を取得するファイルのURI</param>
        /// <param name="nPage">プレビュー画像を取得するページ番号</param>
        public DWTOWebAPIOperation_GetFilePreviewImage(DWTOUrlInfo info, string fileID, uint nPage)
            : base(info)
        {
            this.fileID = fileID;
            // Stored as given; it is cast to int only when the request is sent.
            this.pageNumber = nPage;
        }
        /// <summary>
        ///     DWTOWebAPIOperation_GetFilePreviewImageクラスで使用する定数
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
                // プレビュー画像取得 
                DWTOWebAPIOperation.WebapiServer.GetPreviewImage(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions,
                    this.fileID, DWTOWebAPIOperation_GetFilePreviewImage.ImageType.Fixed, (int)this.pageNumber, out this.ddbHandle);
            }
            catch (COMException ex)
            {
                // A failed login or retry here is thrown from inside the handler, so it bypasses
                // the catch (Exception) block below and is not converted.
                if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                {
                    // ログイン
                    DWTOWebAPIOperation.WebapiServer.Login(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions);
                    // プレビュー画像取得 
                    DWTOWebAPIOperation.WebapiServer.GetPreviewImage(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions,
                        this.fileID, DWTOWebAPIOperation_GetFilePreviewImage.ImageType.Fixed, (int)this.pageNumber, out this.ddbHandle);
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
