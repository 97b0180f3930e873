/*
 * Asks the server to lock one file, logging in and retrying once when the session has expired.
 * Other COM errors are mapped with the lock table of GetSysErrCode, so the same server code can
 * yield a different HRESULT here than in the common operations, and any other exception becomes
 * its HRESULT.
 */
using System;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    ///     ファイルのロックを行うクラスです。
    /// </summary>
    public class DWTOWebAPIOperation_LockFile : DWTOWebAPIOperation
    {
        #region メンバ変数
		/// <summary>
		///     ファイルのURI
		/// </summary>
		private string fileID;
        #endregion 

        #region 公開メソッド
        /// <summary>
        ///     コンストラクタです。
        /// </summary>
        /// <param name="info">URL情報クラスのインスタンス</param>
        /// <param name="fileID">ファイルのURI</param>
        public DWTOWebAPIOperation_LockFile(DWTOUrlInfo info, string fileID)
            : base(info)
        {
            // Passed unchanged to LockFile on both attempts.
            this.fileID = fileID;
        }

        /// <summary>
        ///     WebAPIの処理を実行します。
        /// </summary>
        protected override void DoWork()
        {
            try
            {
                WebapiServer.LockFile(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions, fileID);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                {
                    // ログイン
                    WebapiServer.Login(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions);
                    // The retry runs inside the handler, so its exceptions skip the catch
                    // (Exception) block and leave unconverted.
                    WebapiServer.LockFile(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions, fileID);
                }
                else
                {
                    DWTOTray.ThrowExceptionForHResult(DWTOTray.GetSysErrCode(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_LOCK, ex.ErrorCode));
                }
            }
            catch (Exception ex)
            {
                DWTOTray.ThrowExceptionForHResult(System.Runtime.InteropServices.Marshal.GetHRForException(ex));
            }
        }
        #endregion
	}
}
