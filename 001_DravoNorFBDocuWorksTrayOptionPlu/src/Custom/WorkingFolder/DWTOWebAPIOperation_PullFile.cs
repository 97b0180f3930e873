/*
 * Downloads one server file, optionally deleting the server copy afterwards, and reports progress
 * by registering itself with the Web API server before the transfer. The name returned by
 * DownloadFile replaces the name passed in and is readable through NewFileName after DoWork. After
 * a successful download, the last colon-separated segment of the current folder ID is added to the
 * shared HasMoveFileList once. An expired session leads to one login and one repeat; other COM
 * errors are mapped with the download table, and other exceptions become their HRESULT.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    ///     ファイルをダウンロードするクラスです。
    /// </summary>
    public class DWTOWebAPIOperation_PullFile : DWTOWebAPIOperation
    {
        #region メンバ変数

		/// <summary>
		///     ダウンロードするファイルのファイル名
		/// </summary>
		private string fileName;

		/// <summary>
		///     ダウンロードするファイルのURI
		/// </summary>
		private string fileID;

		/// <summary>
		///    ダウンロード後送信元ファイルの削除
		/// </summary>
		private bool isDeleteFlag;

		/// <summary>
		///     仕切り文字列
		/// </summary>
		private string separator;

		/// <summary>
		///     桁数
		/// </summary>
		private string figure;
        /// <summary>
        ///     ダウンロードしたファイル名
        /// </summary>
        private string newFileName;
        #endregion

        #region プロパティ
        /// <summary>
        ///     ダウンロードするファイルのファイル名
        /// </summary>
		public string FileName
        {
			get
            {
				return fileName;
			}
		}
        /// <summary>
        ///     新しいファイル名
        /// </summary>
        public string NewFileName
        {
            get
            {
                return newFileName;
            }
        }
        #endregion
        #region 公開メソッド

        /// <summary>
        ///     コンストラクタです。
        /// </summary>
        /// <param name="info">URL情報クラスのインスタンス</param>
        /// <param name="fileName">ファイル名</param>
        /// <param name="fileID">ファイルのURI</param>
		/// <param name="separator">仕切り文字列</param>
		/// <param name="figure">桁数</param>
		/// <param name="isDeleteFlag">ダウンロード後送信元ファイルの削除</param>
        public DWTOWebAPIOperation_PullFile(DWTOUrlInfo info, string fileName, string fileID,string separator, uint figure, bool isDeleteFlag)
			: base(info)
        {
            this.fileName = fileName;
            this.fileID = fileID;
			this.separator = separator;
            this.isDeleteFlag = isDeleteFlag;
			this.figure = figure.ToString();
            // Starts equal to fileName so NewFileName has a value before DoWork runs.
            this.newFileName = fileName;
        }


        /// <summary>
        ///     WebAPIの処理を実行します。
        /// </summary>
        protected override void DoWork()
        {
            try
            {
                // 進捗通知登録
                DWTOWebAPIOperation.WebapiServer.AddProgressEvent(this);
				// ファイルのダウンロード
                DWTOWebAPIOperation.WebapiServer.DownloadFile(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions, 
                    this.fileID, this.fileName, this.isDeleteFlag, out this.newFileName);
                // For example a folder ID "abc:123" records "123"; an ID without a colon is
                // recorded whole, and the Contains check keeps duplicates out.
                string[] tempKey = this.UrlInfo.FolderID.Split(":".ToCharArray());
                string localPath = tempKey[tempKey.Length - 1];
                // ファイルリストに含まれていなければ追加
				if (!DWTOWebAPIOperation.HasMoveFileList.Contains(localPath))
                {
                    DWTOWebAPIOperation.HasMoveFileList.Add(localPath);
                }

            }
            catch (COMException ex)
            {
                // Retry failures, including a failed login, are thrown from inside this handler
                // and so skip the catch (Exception) block below.
                if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                {
                    // ログイン
                    DWTOWebAPIOperation.WebapiServer.Login(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions);
                    // ファイルのダウンロード
                    DWTOWebAPIOperation.WebapiServer.DownloadFile(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions,
                        this.fileID, this.fileName, this.isDeleteFlag, out this.newFileName);
                    string[] tempKey = this.UrlInfo.FolderID.Split(":".ToCharArray());
                    string localPath = tempKey[tempKey.Length - 1];
                    // ファイルリストに含まれていなければ追加
					if (!DWTOWebAPIOperation.HasMoveFileList.Contains(localPath))
                    {
                        DWTOWebAPIOperation.HasMoveFileList.Add(localPath);
                    }
                }
                else
                {
                    // Uses the download table of GetSysErrCode, so the same server code may map to
                    // a different HRESULT than in other operations.
                    DWTOTray.ThrowExceptionForHResult(DWTOTray.GetSysErrCode(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_DOWNLOAD, ex.ErrorCode));
                }
            }
            catch ( Exception ex)
            {
                // Non-COM exceptions raised in the try are turned into their HRESULT here.
                DWTOTray.ThrowExceptionForHResult(Marshal.GetHRForException(ex));
            } 
        }
        #endregion
    }
}
