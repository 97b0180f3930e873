/*
 * Moves a file on the server into another folder, then reads the moved file's properties into
 * FileData and UserInfo, which callers read after DoWork. After the move it updates the shared
 * HasMoveFileList for the source and destination folders. An expired session leads to one login
 * and a full repeat of the move and property read. When the server answers with the no-object
 * code, the handler inspects the folders' drawers to choose between the original code and the
 * exist code before mapping with the move table. GetErrorForHResult also replaces the stored
 * HRESULT by reflection whenever a message is found.
 */
using System;
using System.Runtime.InteropServices;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    ///     ファイルを移動するクラスです。
    /// </summary>
    class DWTOWebAPIOperation_MoveObject : DWTOWebAPIOperation
    {
        #region メンバ変数

        /// <summary>
        ///     元ファイルのURI
        /// </summary>
        private string srcFileId;
        /// <summary>
        ///     移動先フォルダのURI
        /// </summary>
        private string dstFolderId;
        /// <summary>
        ///     元フォルダのURI
        /// </summary>
        private string srcFolderId;
        /// <summary>
        ///     仕切り文字列
        /// </summary>
        private string separator;
        /// <summary>
        ///     桁数
        /// </summary>
        private uint figure;
        /// <summary>
        ///     ユーザ設定画面で指定するファイル情報
        /// </summary>
        private DWTOEXT_FILEDATA fileData;
        /// <summary>
        ///     ユーザ設定画面で指定できないファイル情報
        /// </summary>
        private DWTOEXT_FILEUSERINFO userInfo;
        /// <summary>
        ///    ドキュメント形式
        /// </summary>
        private const int DocumentType = 3;
        #endregion

        #region 公開メソッド

        /// <summary>
        ///     コンストラクタです。
        /// </summary>
        /// <param name="info">URL情報クラスのインスタンス</param>
        /// <param name="srcFileId">元ファイルのURI</param>
        /// <param name="srcFolderId">元フォルダのURI</param>
        /// <param name="dstFolderId">移動先フォルダのURI</param>
        /// <param name="separator">仕切り文字列</param>
        /// <param name="figure">桁数</param>
        public DWTOWebAPIOperation_MoveObject(DWTOUrlInfo info,string srcFileId,string srcFolderId,
            string dstFolderId, string separator, uint figure)
            : base(info)
        {
            this.srcFileId = srcFileId;
            this.dstFolderId = dstFolderId;
            this.srcFolderId = srcFolderId;
            this.separator = separator;
            this.figure = figure;
        }
        /// <summary>
        ///     ユーザ設定画面で指定するファイル情報を取得します。
        /// </summary>
        /// <returns>ユーザ設定画面で指定するファイル情報</returns>
		public DWTOEXT_FILEDATA FileData
        {
			get
            {
				// All fields stay at their defaults if MoveObject itself fails, because nothing is
				// written before the move returns.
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

		/// <summary>
		///     WebAPIの処理を実行します。
		/// </summary>
		protected override void DoWork()
        {
			// オブジェクトの移動
            try
            {
				// Moves srcFileId into dstFolderId; the list updates and property read below run
				// only if this call returns.
				DWTOWebAPIOperation.WebapiServer.MoveObject(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions,
                    this.srcFileId, this.dstFolderId);
                //移動先がローカルなら
                string[] tempKey = this.dstFolderId.Split(":".ToCharArray());
                // The last colon-separated segment is used for the membership test, for example
                // "abc:123" gives "123", and an ID without a colon is used whole.
                string localPath = tempKey[tempKey.Length - 1];
                if ( !DWTOWebAPIOperation.HasMoveFileList.Contains(localPath))
                {
                    DWTOWebAPIOperation.HasMoveFileList.Add(this.dstFolderId);
                }
                //移動元がローカルなら
                tempKey = this.srcFolderId.Split(":".ToCharArray());
                localPath = tempKey[tempKey.Length - 1];
                if (!DWTOWebAPIOperation.HasMoveFileList.Contains(localPath))
                {
                    DWTOWebAPIOperation.HasMoveFileList.Add(this.srcFolderId);
                }
				// Properties are read for srcFileId after the move, so the server must still
				// resolve that URI; only element 0 is used, and an empty array throws
				// IndexOutOfRangeException into the general handler.
				wfolderCommunicationModel.FileProperty[] fileProperty;
                // ファイルのプロパティを取得
				DWTOWebAPIOperation.WebapiServer.GetFileProperty(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions,
                    this.srcFileId, out fileProperty);
				// ユーザ設定画面で指定するファイル情報を設定
				this.fileData.name = fileProperty[0].name;
				this.fileData.id = fileProperty[0].uri;
				// Splits the 64-bit size into two 32-bit halves: 5,000,000,000 bytes (0x12A05F200)
				// gives szHigh 1 and szLow 705,032,704.
				this.fileData.szHigh = (uint)((fileProperty[0].fileSize & 0xFFFFFFFF00000000) >> 32);
				this.fileData.szLow = fileProperty[0].fileSize & 0x00000000FFFFFFFF;
				this.fileData.addr = fileProperty[0].webURL;
				// Attributes are reported as zero, and both access and write times come from the
				// server's modified date.
				this.fileData.attr = 0;
				this.fileData.tmLastAccess = ConvertStringToFileTime(fileProperty[0].modifiedDate);
				this.fileData.tmLastWrite = ConvertStringToFileTime(fileProperty[0].modifiedDate);
				// sz carries the marshalled size of the structure itself.
				this.fileData.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEDATA));
				this.fileData.tmCreate = ConvertStringToFileTime(fileProperty[0].createTime);

				// ユーザ設定画面で指定できないファイル情報を設定
				this.userInfo.createUser = fileProperty[0].creator;
				this.userInfo.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEUSERINFO));
			}
			catch (COMException ex)
            {
                // Only the invalid-session code retries; the retry repeats the move, the list
                // updates and the property read as above, and any failure in it escapes this
                // handler without passing through the catch (Exception) block.
                if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                {
                    // ログイン
                    DWTOWebAPIOperation.WebapiServer.Login(this.CheckInfo, DWTOWebAPIOperation.WebapiOptions);
					// オブジェクトの移動
					DWTOWebAPIOperation.WebapiServer.MoveObject(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions,
                        this.srcFileId, this.dstFolderId);
                    string[] tempKey = this.dstFolderId.Split(":".ToCharArray());
                    string localPath = tempKey[tempKey.Length - 1];
                    if (!DWTOWebAPIOperation.HasMoveFileList.Contains(localPath))
                    {
                        DWTOWebAPIOperation.HasMoveFileList.Add(this.dstFolderId);
                    }
                    //移動元がローカルなら
                    tempKey = this.srcFolderId.Split(":".ToCharArray());
                    localPath = tempKey[tempKey.Length - 1];
                    if (!DWTOWebAPIOperation.HasMoveFileList.Contains(localPath))
                    {
                        DWTOWebAPIOperation.HasMoveFileList.Add(this.srcFolderId);
                    }
					wfolderCommunicationModel.FileProperty[] fileProperty;
                    // ファイルのプロパティを取得
					DWTOWebAPIOperation.WebapiServer.GetFileProperty(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions,
                        this.srcFileId, out fileProperty);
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
				}
                else
                {
                    //変換したエラーコードがERROR_INVALID_PARAMETERの場合は、
                    //移動もとまたは移動先のファイルボックスが eFmpPublicDrawer かどうかを判定して、変換したエラーコードを設定する。
                    if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_NO_OBJ)
                    {
                        // Only the last colon-separated segment of the destination ID is sent to
                        // GetFolderProperty.
                        string[] key = this.dstFolderId.Split(":".ToCharArray());

                        wfolderCommunicationModel.FolderProperty[] keyProperties;
                        string folderID = key[key.Length - 1];
                        DWTOWebAPIOperation.WebapiServer.GetFolderProperty(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions,
                            folderID, out keyProperties);
                        // The first entry's drawer ID decides the case; if it does not contain
                        // EFSMPUBLICDRAWER, control falls through to the mapping of the original
                        // code below.
                        string dstDrawerID = keyProperties[0].drawerID;
                        if(dstDrawerID.Contains(EFSMPUBLICDRAWER))
                        {
                            key = this.srcFolderId.Split(":".ToCharArray());
                            folderID = key[key.Length - 1];
                            DWTOWebAPIOperation.WebapiServer.GetFolderProperty(this.CheckInfo,DWTOWebAPIOperation.WebapiOptions,
                                folderID, out keyProperties);
                            string srcDrawerID = keyProperties[0].drawerID;
                            // When both drawer IDs contain EFSMPUBLICDRAWER and differ, the
                            // original code is mapped; otherwise the exist code is mapped on the
                            // next step.
                            if (srcDrawerID.Contains(EFSMPUBLICDRAWER) && srcDrawerID != dstDrawerID)
                            {
                                DWTOTray.ThrowExceptionForHResult(DWTOTray.GetSysErrCode(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_MOVE, ex.ErrorCode));

                            }
                            DWTOTray.ThrowExceptionForHResult(DWTOTray.GetSysErrCode(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_MOVE, DWTOError.DWTO_WEBAPI_ERRCOD_EXIST));
                        }
                    }
                    // Covers every other non-session COM code, and the no-object case when the
                    // destination drawer is not a public drawer.
                    DWTOTray.ThrowExceptionForHResult(DWTOTray.GetSysErrCode(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_MOVE, ex.ErrorCode));
				}
            }
            catch (Exception ex)
            {
                // Only exceptions from the try reach here; errors thrown by the folder lookups in
                // the handler above are not converted.
                DWTOTray.ThrowExceptionForHResult(Marshal.GetHRForException(ex));
            } 
        }

        /// <summary>
        ///     HRESULT が示すエラーメッセージを取得します。
        /// </summary>
        /// <param name="hResult">HRESULT</param>
        /// <returns>エラーメッセージ</returns>
		protected override string GetErrorForHResult(int hResult)
        {
            // Builds on the base message; the HRESULT is changed only when that message is
            // non-empty.
            string errorMessage = base.GetErrorForHResult(hResult);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                // Writes a fixed HRESULT into the base class's private instance field named
                // "result" by reflection; if that field is renamed or made static, GetField
                // returns null and this line throws NullReferenceException.
                typeof(DWTOWebAPIOperation).GetField("result", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(this, unchecked((int)0x80040204));
                return errorMessage;
            }
            // A null message from the base is returned as an empty string, and the stored HRESULT
            // is left as it was.
            return string.Empty;
        }
        #endregion
    }
}
