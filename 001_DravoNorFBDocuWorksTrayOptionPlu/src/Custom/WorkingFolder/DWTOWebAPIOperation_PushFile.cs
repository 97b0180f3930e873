/*
 * Uploads a local file into the folder named by UrlInfo.FolderID, then reads the uploaded file's
 * server properties back into FileData and UserInfo. First the local file size is compared with a
 * limit read once per instance from the registry value MaxSizeOfFileUpload, given in megabytes,
 * with a 2 GiB default. The upload carries a property record built from the local file, and after
 * success the last colon-separated segment of the folder ID is added to the shared
 * HasMoveFileList. An expired session gives one login and a full repeat; a server size-limit error
 * becomes the disk-full HRESULT.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    ///     ローカルファイルをアップロードするクラスです。
    /// </summary>
    public class DWTOWebAPIOperation_PushFile : DWTOWebAPIOperation
    {
        #region メンバ変数

        /// <summary>
        ///    ローカルファイル名
        /// </summary>
        private string file;
        /// <summary>
        ///    仕切り文字列
        /// </summary>
        private string separator;
        /// <summary>
        ///    桁数
        /// </summary>
        private uint figure;
        /// <summary>
        ///    1KBのバイト数
        /// </summary>
        private const int BytesPerKB = 1024;
        /// <summary>
        ///    アップロード可能ファイルサイズのデフォルト値
        /// </summary>
        private const long DefaultMaxSizeOfFile = 2147483648;
        /// <summary>
        ///    アップロード可能ファイルサイズキャッシュ
        /// </summary>
        private static Hashtable hashtableMaxSize = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
        /// <summary>
        ///     アップロード可能ファイルサイズのビット数 
        /// </summary>
        private long maxSizeOfFile;
        /// <summary>
        ///     アップロード後送信元ファイルの削除
        /// </summary>
        private bool isDeleteFlg;
        /// <summary>
        ///     ユーザ設定画面で指定するファイル情報
        /// </summary>
        private DWTOEXT_FILEDATA fileData;
        /// <summary>
        ///     ユーザ設定画面で指定できないファイル情報
        /// </summary>
        private DWTOEXT_FILEUSERINFO userInfo;
        #endregion

        #region プロパティ

        /// <summary>
        ///    アップロード可能ファイルサイズ
        /// </summary>
		private long MaxSizeOfFile
        {
            get
            {
                // Once set, the cached value is returned without reading the registry again; a
                // registry value of 0 is replaced by the default, so it is never cached as 0.
                if(this.maxSizeOfFile!=0)
                {
                    return this.maxSizeOfFile;
                }
                try
                {
                    // OpenSubKey returns null when the key is missing; the GetValue call then
                    // throws and the catch below applies the default.
                    using ( RegistryKey key = Registry.LocalMachine.OpenSubKey(DWTORegisterInfo.subKey) )
                    {
                        // The cast needs an int value: a missing value (null) or one of another
                        // type throws, which also ends in the default.
                        int maxSizeMB = (int)key.GetValue("MaxSizeOfFileUpload");
                        if (maxSizeMB != 0)
                        {
                            // The cast to long happens first, so the product is computed in long
                            // and cannot overflow int; for example 100 gives 100 × 1024 × 1024 =
                            // 104,857,600 bytes.
                            maxSizeOfFile = (long)maxSizeMB * BytesPerKB * BytesPerKB;
                        }
                        else
                        {
                            maxSizeOfFile = DefaultMaxSizeOfFile;
                        }

                        key.Close();
                    }
                }
                catch
                {
                    // Any failure while reading, not only a missing key, falls back to 2 GiB.
                    maxSizeOfFile = DefaultMaxSizeOfFile;
                }

                return this.maxSizeOfFile;
            }
        }
        /// <summary>
        ///     ユーザ設定画面で指定するファイル情報を取得します。
        /// </summary>
        /// <returns>ユーザ設定画面で指定するファイル情報</returns>
		public DWTOEXT_FILEDATA FileData
        {
			get
            {
				return this.fileData;
			}
		}
        /// <summary>
        ///     ユーザ設定画面で指定できないファイル情報を取得します。
        /// </summary>
        /// <returns>ユーザ設定画面で指定できないファイル情報</returns>
		public DWTOEXT_FILEUSERINFO UserInfo
        {
			get
            {
				return this.userInfo;
			}
		}
        #endregion

        #region 公開メソッド

        /// <summary>
        ///     コンストラクタです。
        /// </summary>
        /// <param name="info">URL情報クラスのインスタンス</param>
        /// <param name="file">ローカルファイル名</param>
        /// <param name="separator">仕切り文字列</param>
        /// <param name="figure">桁数</param>
        /// <param name="isDeleteFlg">アップロード後送信元ファイルの削除</param>
        public DWTOWebAPIOperation_PushFile(DWTOUrlInfo info, string file, string separator, uint figure, bool isDeleteFlg)
            : base(info)
        {
            this.file = file;
            this.separator = separator;
            this.figure = figure;
            this.isDeleteFlg = isDeleteFlg;
        }

        /// <summary>
        ///     WebAPIの処理を実行します。
        /// </summary>
        protected override void DoWork()
        {
            // FileInfo.Length is read outside the try, so a missing file throws
            // FileNotFoundException straight to the caller without HRESULT conversion.
            FileInfo fileInfo = new FileInfo(this.file);
            // The comparison is strict: a file exactly at the limit is allowed.
            if ( fileInfo.Length > this.MaxSizeOfFile )
            {
                // The local check reports the Web API size-limit code itself, whereas the same
                // code from the server becomes disk-full below; thrown outside the try, it is not
                // remapped.
                DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_WEBAPI_ERRCOD_FILESIZE_LIMIT);
            }
            try
            {
                // 進捗通知登録
                DWTOWebAPIOperation.WebapiServer.AddProgressEvent( this );
                string uploadedFileURI;
                // アップロード
                DWTOWebAPIOperation.WebapiServer.UploadFile(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions, this.UrlInfo.FolderID,
                    this.GetLocalFileProperty(this.file), this.file, this.isDeleteFlg, out uploadedFileURI);
                wfolderCommunicationModel.FileProperty[] fileProperty;
                // ファイルのプロパティを取得
                DWTOWebAPIOperation.WebapiServer.GetFileProperty(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions, uploadedFileURI, out fileProperty);
                // ユーザ設定画面で指定するファイル情報を設定
                this.fileData.name = fileProperty[0].name;
                this.fileData.id = fileProperty[0].uri;
                // For a 5,000,000,000-byte file (0x12A05F200) this gives szHigh 1 and szLow
                // 705,032,704.
                this.fileData.szHigh = (uint)( ( fileProperty[0].fileSize & 0xFFFFFFFF00000000) >> 32);
                this.fileData.szLow = fileProperty[0].fileSize & 0x00000000FFFFFFFF;
                this.fileData.addr = fileProperty[0].webURL;
                this.fileData.attr = 0;
                this.fileData.tmLastAccess = ConvertStringToFileTime(fileProperty[0].modifiedDate);
                this.fileData.tmLastWrite = ConvertStringToFileTime(fileProperty[0].modifiedDate);
                this.fileData.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEDATA));
                this.fileData.tmCreate = ConvertStringToFileTime(fileProperty[0].createTime);
                // ユーザ設定画面で指定できないファイル情報を設定
                this.userInfo.createUser = fileProperty[0].creator;
                this.userInfo.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEUSERINFO));
                // Only the part after the last colon of the folder ID is recorded.
                string[] tempKey = this.UrlInfo.FolderID.Split(":".ToCharArray());
                string remotePath = tempKey[tempKey.Length - 1];
                // ファイルリストに含まれていなければ追加
                if( ! DWTOWebAPIOperation.HasMoveFileList.Contains( remotePath ) )
                {
                    DWTOWebAPIOperation.HasMoveFileList.Add( remotePath );
                }
            }
            catch(COMException ex)
            {
                // Only the session code triggers a retry; the retry calls GetLocalFileProperty
                // again, so the local times are re-read, and its failures escape this handler
                // without conversion.
                if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                {
                    // ログイン
                    DWTOWebAPIOperation.WebapiServer.Login(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions);
                    string uploadedFileURI;
                    // アップロード
                    DWTOWebAPIOperation.WebapiServer.UploadFile(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions, this.UrlInfo.FolderID,
                        this.GetLocalFileProperty(this.file), this.file, this.isDeleteFlg, out uploadedFileURI);
                    wfolderCommunicationModel.FileProperty[] fileProperty;
                    // ファイルのプロパティを取得
                    DWTOWebAPIOperation.WebapiServer.GetFileProperty(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions, uploadedFileURI, out fileProperty);
                    // ユーザ設定画面で指定するファイル情報を設定
                    this.fileData.name = fileProperty[0].name;
                    this.fileData.id = fileProperty[0].uri;
                    this.fileData.szHigh = (uint)((fileProperty[0].fileSize & 0xFFFFFFFF00000000) >> 32);
                    this.fileData.szLow = fileProperty[0].fileSize & 0x00000000FFFFFFFF;
                    this.fileData.addr = fileProperty[0].webURL;
                    this.fileData.attr = 0;
                    this.fileData.tmLastAccess = ConvertStringToFileTime(fileProperty[0].modifiedDate);
                    this.fileData.tmLastWrite = ConvertStringToFileTime(fileProperty[0].modifiedDate);
                    this.fileData.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEDATA));
                    this.fileData.tmCreate = ConvertStringToFileTime(fileProperty[0].createTime);
                    // ユーザ設定画面で指定できないファイル情報を設定
                    this.userInfo.createUser = fileProperty[0].creator;
                    this.userInfo.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEUSERINFO));
                    // As in the first attempt, only the part after the last colon is recorded.
                    string[] tempKey = this.UrlInfo.FolderID.Split(":".ToCharArray());
                    string remotePath = tempKey[tempKey.Length - 1];
                    // ファイルリストに含まれていなければ追加
                    if (!DWTOWebAPIOperation.HasMoveFileList.Contains(remotePath))
                    {
                        DWTOWebAPIOperation.HasMoveFileList.Add(remotePath);
                    }
                }
                else if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_FILESIZE_LIMIT)
                {
                    // A server-side size rejection is reported as disk full rather than through
                    // the upload table.
                    DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_DISK_FULL);
                }
                else
                {
                    // Remaining COM codes go through the upload table of GetSysErrCode.
                    DWTOTray.ThrowExceptionForHResult(DWTOTray.GetSysErrCode(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_UPLOAD, ex.ErrorCode));
                }
            }
            catch (Exception ex)
            {
                DWTOTray.ThrowExceptionForHResult(Marshal.GetHRForException(ex));
            } 
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        ///     ローカルファイルのプロパティの取得
        /// </summary>
        /// <param name="path">ローカルファイル名</param>
        /// <returns>ローカルファイルのプロパティ</returns>
        private wfolderCommunicationModel.FileProperty GetLocalFileProperty(string path)
        {
            // Only the name and the two times come from the file itself; mark and place carry this
            // operation's separator and figure, and the size is sent as 0 whatever the file's real
            // length.
            return new wfolderCommunicationModel.FileProperty()
            {
                createTime = File.GetCreationTime(path).ToString(),
                creator = string.Empty,
                creatorID = string.Empty,
                fileSize = 0,
                fileType = string.Empty,
                mark = this.separator,
                modifiedDate = File.GetLastWriteTime(path).ToString(),
                modifiedUser = string.Empty,
                modifiedUserID = string.Empty,
                name = path.Substring(path.LastIndexOf('\\') + 1),
                pageCount = 1,
                place = this.figure.ToString(),
                readable = true,
                writable = true,
                saveBehavior = "save",
                uri = string.Empty,
                webURL = string.Empty
            };
        }
        #endregion
    }
}
