/*
 * Asks the server for a file's properties and treats the file as unlocked only when both lock
 * owner fields are null, returning normally in that case and raising the sharing-violation HRESULT
 * otherwise. DoWork tries once, and if the server reports an invalid session it logs in and
 * repeats the same query a single time. Other COM errors are mapped through the common Web API
 * table, and any other exception is turned into its HRESULT.
 */
using System;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    ///     ファイルがロックされているかどうか判定するクラスです。
    /// </summary>
    public class DWTOWebAPIOperation_FileIsLocked : DWTOWebAPIOperation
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
        public DWTOWebAPIOperation_FileIsLocked(DWTOUrlInfo info, string fileID)
            : base(info)
        {
            // Kept for DoWork; the constructor does no checking, so a null or wrong URI only fails
            // when the server is queried.
            this.fileID = fileID;
        }

        /// <summary>
        ///     WebAPIの処理を実行します。
        /// </summary>
        protected override void DoWork()
        {
            try
            {
                wfolderCommunicationModel.FileProperty[] fileProperty;
                // Only the first entry of the returned array is read; an empty array throws
                // IndexOutOfRangeException, which the general handler below turns into an HRESULT.
                DWTOWebAPIOperation.WebapiServer.GetFileProperty(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions, fileID, out fileProperty);
                //ロックの状態をチェック
                if ( (fileProperty[0].lockedById == null) && ( fileProperty[0].lockedByName == null) )
                {
                    return;
                }
                else
                {
                    //他人にロックされている場合は戻り地-2147024864
                    DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_SHARING_VIOLATION);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Exceptions thrown in this handler, including those from the login and the second
                // query, do not reach the catch (Exception) block below, so they leave this method
                // without conversion.
                if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                {
                    // ログイン
                    WebapiServer.Login(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions);
                    wfolderCommunicationModel.FileProperty[] fileProperty;
                    DWTOWebAPIOperation.WebapiServer.GetFileProperty(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions, fileID, out fileProperty);
                    //ロックの状態をチェック
                    if ((fileProperty[0].lockedById == null) && (fileProperty[0].lockedByName == null))
                    {
                        return;
                    }
                    else
                    {
                        //他人にロックされている場合は戻り地-2147024864
                        DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_SHARING_VIOLATION);
                    }
                }
                else
                {
                    DWTOTray.ThrowExceptionForHResult(DWTOTray.GetSysErrCode(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_COMMON, ex.ErrorCode));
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
