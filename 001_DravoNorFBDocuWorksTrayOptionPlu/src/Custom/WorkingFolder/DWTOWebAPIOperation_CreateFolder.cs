/*
 * Creates a folder with the given name under the folder in UrlInfo.FolderID through the web API,
 * and keeps the new folder's ID for callers to read from FolderID after the operation has run.
 * DoWork makes the call with CheckInfo and WebapiOptions. If the server reports an invalid
 * session, it logs in and repeats the same call once. Any other failure is passed to
 * DWTOTray.ThrowExceptionForHResult as an HRESULT. GetErrorForHResult turns such an HRESULT into a
 * user message, asking the base class first.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;

using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOResources;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    /// 操作：WebApi、フォルダーを作れ。
    /// </summary>
    public class DWTOWebAPIOperation_CreateFolder : DWTOWebAPIOperation
    {
        /// <summary>
        /// フォルダ名
        /// </summary>
        private string folderName;

        /// <summary>
        /// フォルダID。
        /// </summary>
        private string folderID;

        /// <summary>
        /// フォルダIDを取得します。
        /// </summary>
        public string FolderID
        {
            // Holds the ID written through the out argument of CreateFolder in DoWork; until
            // DoWork has assigned it, this returns null.
            get { return folderID; }
        }

        /// <summary>
        /// ファイル名の桁セパレータ
        /// </summary>
        string separator;

        /// <summary>
        /// 桁数
        /// </summary>
        uint figure;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="info"></param>
        /// <param name="name">フォルダ名。</param>
        public DWTOWebAPIOperation_CreateFolder(DWTOUrlInfo info, string name, string separator, uint figure)
            : base(info)
        {
            folderName = name;
            this.separator = separator;
            this.figure = figure;
        }

        /// <summary>
        /// 処理内容。
        /// </summary>
        protected override void DoWork()
        {
            // Only one retry is made: if the second Login or CreateFolder throws inside the
            // COMException block, the exception leaves the method, because the later catch
            // (Exception) clause does not cover code inside an earlier catch block.
            try
            {
                // フォルダ作成。
                WebapiServer.CreateFolder(
                    CheckInfo, WebapiOptions, UrlInfo.FolderID, folderName, out this.folderID);
            }
            catch (COMException ex)
            {
                // ログインタイムオーバーの場合
                if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                {
                    // リトール
                    WebapiServer.Login(CheckInfo, WebapiOptions);

                    // フォルダ作成。
                    WebapiServer.CreateFolder(
                        CheckInfo, WebapiOptions, UrlInfo.FolderID, folderName, out this.folderID);
                }
                else
                {
                    DWTOTray.ThrowExceptionForHResult(ex.ErrorCode);
                }
            }
            catch (Exception ex)
            {
                // Non-COM exceptions are turned into an HRESULT with Marshal.GetHRForException and
                // reported the same way as COM error codes.
                DWTOTray.ThrowExceptionForHResult(Marshal.GetHRForException(ex));
            }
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
            // An empty base message means the base class has no text for this code. Only then are
            // the folder-specific codes below checked, so a code the base already maps never
            // reaches them.
            if (message.Length > 0)
            {
                return message;
            }

            // エラー コードの取得
            // 指定されたフォルダが既に存在する場合
            if (hResult == DWTOError.DWTO_E_FILE_EXISTS || hResult == DWTOError.DWTO_WEBAPI_ERRCOD_EXIST)
            {
                return DWTOWFResource.ErrorFolderNameIsDuplicated;
            }
            // フォルダ名が規定に達していない場合
            else if (hResult == DWTOError.DWTO_E_BUFFER_OVERFLOW || hResult == DWTOError.DWTO_E_NAME_FORMAT)
            {
                return DWTOWFResource.ErrorFolderNameCanNotBeUsed;
            }
            // サーバーがビジーの場合
            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_SERVER_BUSY)
            {
                return DWTOWFResource.ErrorServerBusy;
            }
            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_GUARDED_LIMIT)
            {
                return DWTOWFResource.ErrorGuardedLimitEndUsing;
            }
            // ドロワーが不明の場合
            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_URL)
            {
                // Only this case and the final fallback put the numeric code into the message,
                // formatted with the invariant culture so the result does not depend on the user's
                // culture settings.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    DWTOWFResource.ErrorFolderExpandedIsUnexpected, hResult);
            }
            // キャビネット開けない場合
            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_NO_CABINET)
            {
                return DWTOWFResource.ErrorNoUseableCabinet;
            }
            // ドロワーを使用できない場合
            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_NO_PERMISSION)
            {
                return DWTOWFResource.ErrorLoginNotAccess;
            }
            // 保存されたファイルが多すぎる場合
            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_MAX_PARENT)
            {
                return DWTOWFResource.ErrorTooManyStoredFiles;
            }

            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_NEED_EFSM_CONTRACT)
            {
                return DWTOWFResource.ErrorNeedEfsmContract;
            }


            // 以上意外の場合
            else
            {
                // 不明なエラーが発生した場合
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    DWTOWFResource.ErrorFolderNameIsUnexpected, hResult);
            }
        }
    }
}
