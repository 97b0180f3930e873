/*
 * Fetches documents for a working-folder tray from a WebAPI server into local paths. Move and
 * Duplicate pull a file into a tray address that the host's file-operation callback has made
 * unique. OpenFile pulls into a time-named local folder, optionally locking the server copy first,
 * and launches the file with its associated program. For checkouts it also sends a PIPEDATA record
 * describing the file to a monitor process over DWTOTray.PipeServer. Thumbnails go through a
 * shared PNG cache keyed by cabinet ID, object ID and last-write time, while previews are fetched
 * on each call. Move, Duplicate and OpenFile raise DWTOModuleCustom.CountUploadOrDownload while
 * they run and lower it in a finally block.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
	#region using
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.IO;
	using System.Diagnostics;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
	#endregion
	#region DWTOFileCustomWF
	/// <summary>
	/// ワーキングフォルダ専用ファイル処理クラス（パブリック非同期）
	/// </summary>
	public class DWTOFileCustomWF : DWTOFileCustom
	{
		#region メンバ変数
		/// <summary>
		/// フォルダ情報が格納されるオブジェクト
		/// </summary>
		private DWTOTray tray;
		#endregion

		#region プロパティ
		/// <summary>
		/// WebAPIの設定情報プロパティ
		/// </summary>
		private DWTOUrlInfo UrlInfo
		{
			get
			{
				// Read on every access, so each operation uses whatever server settings CustomTray
				// holds when it starts; tray itself is set once, in the constructor.
				return this.tray.CustomTray.UrlInfo;
			}
		}
		#endregion

		#region IDWTOFile
		/// <summary>
		/// 指定のファイル（フォルダ）を指定のトレイへ移動する
		/// </summary>
		/// <param name="dstAddress">移動先のアドレス</param>
		/// <param name="fileID">オブジェクトID</param>
		/// <param name="fileOperation">ファイル操作用Traysideコールパック交換用インタフェースオブジェクト</param>
		/// <param name="resAddress">移動したオブジェクトの新しいアドレスを格納する文字列</param>
		/// <param name="pCallback">Callback用オブジェクト</param>
		public override void Move(string dstAddress, string fileID, IDWTOFileOperation fileOperation, out string resAddress, object pCallback)
		{
			// The counter is raised before any work and lowered in finally, so it stays balanced
			// even when the pull throws.
			++DWTOModuleCustom.CountUploadOrDownload;
			try
			{
				GC.Collect();
				// The host turns dstAddress into a name not yet used at the destination, and the
				// branch-number digits and separator it reports are passed to the pull operation
				// with that name.
				string strNewPath = GetUniqName(dstAddress, fileOperation);
				uint branchDigits = 0;
				string branchSeparator = string.Empty;
				fileOperation.GetBranchNumber(out branchDigits, out branchSeparator);
				// Move and Duplicate differ only in this last argument, true here and false in
				// Duplicate.
				var pullFile = new DWTOWebAPIOperation_PullFile(UrlInfo, strNewPath, fileID, branchSeparator, branchDigits, true);
				DWTOTray.ThrowExceptionForHResult(pullFile.RunWithCallback((IDWTOCallback)pCallback));
				// The returned address keeps the folder of the unique path but takes the file name
				// the pull operation reports, so it can differ from strNewPath: strNewPath
				// C:\t\a.xdw with NewFileName a-1.xdw gives C:\t\a-1.xdw.
				resAddress = GetFolderPath(strNewPath) + pullFile.NewFileName;
			}
			finally
			{
				--DWTOModuleCustom.CountUploadOrDownload;
			}
		}

		/// <summary>
		/// 指定のファイル（フォルダ）を指定のトレイへ複製する
		/// </summary>
		/// <param name="dstAddress">複製先のアドレス</param>
		/// <param name="fileID">オブジェクトID</param>
		/// <param name="fileOperation">ファイル操作用Traysideコールパック交換用インタフェースオブジェクト</param>
		/// <param name="resAddress">複製したオブジェクトの新しいアドレスを格納する文字列</param>
		/// <param name="pCallback">Callback用オブジェクト</param>
		public override void Duplicate(string dstAddress, string fileID, IDWTOFileOperation fileOperation, out string resAddress, object pCallback)
		{
			++DWTOModuleCustom.CountUploadOrDownload;
			try
			{
				GC.Collect();
				string strNewPath = GetUniqName(dstAddress, fileOperation);
				uint branchDigits = 0;
				string branchSeparator = string.Empty;
				fileOperation.GetBranchNumber(out branchDigits, out branchSeparator);
				// Same flow as Move; only the final argument is false.
				var pullFile = new DWTOWebAPIOperation_PullFile(UrlInfo, strNewPath, fileID, branchSeparator, branchDigits, false);
				DWTOTray.ThrowExceptionForHResult(pullFile.RunWithCallback((IDWTOCallback)pCallback));
				resAddress = GetFolderPath(strNewPath) + pullFile.NewFileName;
			}
			finally
			{
				--DWTOModuleCustom.CountUploadOrDownload;
			}
		}
		#endregion // IDWTOFile

		#region DWTOFileCustom異型関数
		/// <summary>
		/// ファイル機能の実行
		/// 実際にはローカルファイルを置く処理を試みる
		/// </summary>
		/// <param name="checkout">チェックアウトフラグ</param>
		/// <param name="fileID">オブジェクトID</param>
		/// <param name="fileData">対象のFILEDATA構造体情報</param>
		/// <param name="pCallback">コールバックオブジェクト</param>
		public override void OpenFile(bool checkout, string fileID, DWTOEXT_FILEDATA fileData, object pCallback)
		{
			// nResult carries the outcome of every step, and the finally block hands it to
			// DWTOTray.ThrowExceptionForHResult, so each early return reports its code to the
			// caller even though the method returns void.
			int nResult = 0;
			// Set only after this call has locked the server file, so the cleanup paths release
			// only a lock this call took.
			bool bLockState = false;

			++DWTOModuleCustom.CountUploadOrDownload;
			try
			{
				//コレクション実行
				GC.Collect();

				//チェックアウト処理
				if (checkout)
				{
					// ファイル取得前にロックされているかどうかを判定してロックされていれば何もしない
					if (this.IsLocked(fileID, (IDWTOCallback)pCallback))
					{
						// A file already locked on the server is neither locked again nor
						// downloaded; the user is told and the call ends with a sharing-violation
						// code.
						DWTORtlAwareMessageBox.Show(DWTOResources.DWTOWFResource.ErrorCheckOutFileLocked,
											 DWTOResources.DWTOWFResource.PluginName,
											 MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
											 MessageBoxDefaultButton.Button1, 0);
						nResult = DWTOError.DWTO_E_SHARING_VIOLATION; //Traysideにキャンセルと認識させる
						return;
					}
					// ビューワ側からのパイプサーバーが生成されていない場合はチェックアウトしない
					if (DWTOTray.PipeServer == System.IntPtr.Zero)
					{
						// Without the monitor's pipe the opened file could not be reported, so the
						// checkout is refused before any server lock is taken.
						nResult = DWTOError.DWTO_E_UNEXPECTED;
						return;
					}
					//サーバ上のファイルをチェックアウトする
					var lockOperation = new DWTOWebAPIOperation_LockFile(UrlInfo, fileID);
					// A nonzero lock result skips all the work below through the check that
					// follows.
					nResult = lockOperation.RunWithCallback((IDWTOCallback)pCallback);
					if (nResult == 0)
					{
						bLockState = true;
					}
				}

				// 成功時に残りの処理を行う
				if (nResult != 0)
				{
					return;
				}

				// ローカルファイル名の決定
				string strLocalFolderPath = GetLocalTempFolder();
				// Each open gets its own subfolder under the local cache folder; CreateDirectory
				// does nothing if the folder already exists.
				Directory.CreateDirectory(strLocalFolderPath);
				// Throws ArgumentException when fileData.name would resolve outside that folder,
				// and the catch below turns it into an HRESULT.
				string strLocalPath = GetLocalFilePath(strLocalFolderPath, fileData.name);
				uint branchDigits = 0;
				string branchSeparator = string.Empty;
				// Branch settings come from the tray's own file-operation object here, not from a
				// parameter as in Move and Duplicate.
				tray.FileOperation.GetBranchNumber(out branchDigits, out branchSeparator);

				//ダウンロード
				var pull = new DWTOWebAPIOperation_PullFile(UrlInfo, strLocalPath, fileID, branchSeparator, branchDigits, false);
				// On a failed download a lock taken by this call is released, and the result of
				// that unlock request is not checked.
				nResult = pull.RunWithCallback((IDWTOCallback)pCallback);
				if (nResult != 0)
				{
					if (checkout)
					{//ロック解除
						var unlock = new DWTOWebAPIOperation_UnlockFile(UrlInfo, fileID);
						unlock.Run();
					}
					return;
				}

				// Attributes are set before the file is launched, so the opening program already
				// sees them.
				if (checkout)
				{
					//書き込み可能設定
					File.SetAttributes(strLocalPath, FileAttributes.Normal);
				}
				else
				{
					//読み取り専用で開く
					File.SetAttributes(strLocalPath, FileAttributes.ReadOnly);
					//Monitorに消去依頼するTemporaryファイル
					DWTOTray.GetTmpCacheFileList().Add(strLocalPath);
				}

				//ローカルにコピーしたファイルを開く
				int pid = 0;
				// Launches the file with the program associated with its type; pid stays 0 if no
				// new process is returned.
				nResult = this.OpenLocalFile(strLocalPath, out pid);
				if (nResult != 0)
				{
					// Only a lock that this call took is released.
					if (bLockState)
					{
						this.UnLockFile(fileID);
					}
					return;
				}
				// Only checkouts are reported to the monitor, together with the launched process
				// ID.
				if (checkout)
				{
					//pipeに開いたファイルの情報を渡す
					nResult = this.SendPipeDataToMonitor(fileData, strLocalPath, pid);
				}
				// On the read-only path nResult is still 0 from OpenLocalFile, so this unlock runs
				// only when the pipe write failed.
				if (nResult != 0)
				{
					this.UnLockFile(fileID);
				}
				return;
			}
			catch (Exception ex)
			{
				// Any exception, including the ArgumentException from GetLocalFilePath, releases a
				// lock taken here and becomes the HRESULT raised in finally.
				if (bLockState)
				{
					this.UnLockFile(fileID);
				}
				nResult = Marshal.GetHRForException(ex);
				return;
			}
			finally
			{
				--DWTOModuleCustom.CountUploadOrDownload;
				DWTOTray.ThrowExceptionForHResult(nResult);
			}
		}
		#endregion

		#region プロセス起動後のUnlock処理
		/// <summary>
		/// プロセス起動後のUnlock処理
		/// </summary>
		/// <param name="fileid">製品側ファイルID</param>
		private void UnLockFile(string fileid)
		{
			// Errors from the unlock request are swallowed, so cleanup never replaces the result
			// that is being reported.
			try
			{
				var unlock = new DWTOWebAPIOperation_UnlockFile(UrlInfo, fileid);
				unlock.Run();
			}
			catch
			{
			}
			return;
		}
		#endregion

		#region SendPipeDataToMonitor
		/// <summary>
		/// SendPipeDataToMonitor
		/// </summary>
		/// <param name="fileData">FILEDATA構造体の参照</param>
		/// <param name="localFilePath">ローカルファイルのパス</param>
		/// <param name="nPid">プロセスＩＤ</param>
		/// <returns>戻り値</returns>
		private int SendPipeDataToMonitor(DWTOEXT_FILEDATA fileData, string localFilePath, int nPid)
		{
			// Builds one fixed-size PIPEDATA record; uSize holds the marshaled size of the
			// structure.
			PIPEDATA pd = new PIPEDATA();
			pd.uSize = (uint)Marshal.SizeOf(typeof(PIPEDATA));

			// ファイルオプションの設定
			pd.fMask = 0x10;

			// The process ID from OpenLocalFile, which is 0 if Process.Start returned no process.
			pd.uProcessId = (uint)nPid;

			// ユーザー情報の設定

			// ユーザー名
			pd.userName = DWTOWebAPIOperation.AuthInfo.userName;

			// ユーザーパスワード
			pd.password = DWTOWebAPIOperation.AuthInfo.password;

			// キャビネットID
			string strCabinetId = "";
			// Cabinet ID and locator both come from the tray this object was built with.
			tray.GetCabinetID(out strCabinetId);
			pd.cabinetId = strCabinetId;

			// キャビネット名
			// The cabinet name is always sent as an empty string.
			pd.cabinetName = string.Empty;

			// ローカルファイル名（フルパス）
			pd.localFile = localFilePath;

			// 編集するファイルのオブジェクトID
			pd.objectId = fileData.id;

			// ファイルのURL
			pd.fileWebUrl = fileData.addr;

			// フォルダID
			string strLocator = string.Empty;
			tray.GetLocator(out strLocator);
			// The folder ID is the text after the last '/' in the locator: x/y/123 gives 123, and
			// a locator with no '/' is used whole.
			string strFolderId = strLocator.Substring(strLocator.LastIndexOf('/') + 1);
			pd.folderId = strFolderId;

			// サーバのURL
			pd.baseUrl = this.UrlInfo.Server;

			pd.nUploadTask = 0;		// 終了後、Upload処理を実施するかどうか(1の時は、'送信(&S)'欄非表示)
			pd.nDeleteSrc = 0;		// 終了後、元ファイルを削除するかどうか(1の時は、'送信後は削除(&Z)'欄非表示)

			//最後のファイルを制御する
			pd.nLastFile = 0;

			//IRM保護するかどうかの情報
			pd.nIrmUpload = 0;

			pd.tempDocId = "";
			pd.reservedDocId = "";

			// セキュリティ情報
			pd.secuInfos = "";

			int nBytesWritten = 0;

			//構造体のサイズを計算する
			int sizeData = Marshal.SizeOf(pd);

			//アンマネージド領域によるメモリを確保する
			IntPtr unmanagedBuffer = Marshal.AllocHGlobal(sizeData);

			//構造体の初期化を行う領域を作る
			Marshal.StructureToPtr(pd, unmanagedBuffer, false);

			//送信するデータ領域を作る
			byte[] pipeBytes = new byte[sizeData];

			//アンマネージド領域の構造体を領域に書き込む
			Marshal.Copy(unmanagedBuffer, pipeBytes, 0, pipeBytes.Length);
			// The HGlobal buffer only stages the struct's unmanaged layout; once that layout is
			// copied into the byte array sent through the pipe, the buffer is freed.
			Marshal.FreeHGlobal(unmanagedBuffer);

			//Monitorへpipeを経由して情報を書きこむ
			if (NativeMethods.WriteFile(DWTOTray.PipeServer, pipeBytes, (uint)Marshal.SizeOf(pd), out nBytesWritten, System.IntPtr.Zero) == false)
			{
				// Returned rather than thrown; OpenFile then releases the lock and raises the
				// code.
				return DWTOError.DWTO_E_WRITE_FAULT;
			}

			return 0;
		}
		#endregion

		#region 処理ディレクトリのパスを作成する
		/// <summary>
		/// 処理ディレクトリのパスを作成する
		/// </summary>
		/// <returns>ローカルの処理用パス</returns>
		private string GetLocalTempFolder()
		{
			// CacheFolderPath already ends with a separator, and the subfolder name is the local
			// time to the second, so two opens within the same second share one folder.
			return Path.Combine(DWTOLocalFilePathCache.CacheFolderPath, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
		}

		/// <summary>
		/// 処理ディレクトリ内のローカルファイルパスを作成する
		/// </summary>
		/// <param name="folderPath">処理ディレクトリのパス</param>
		/// <param name="fileName">ファイル名</param>
		/// <returns>ローカルファイルのパス</returns>
		private static string GetLocalFilePath(string folderPath, string fileName)
		{
			// Path.Combine returns fileName alone when it is rooted, and GetFullPath resolves ..
			// segments, so the prefix check below catches both cases: folder C:\w\f with name
			// ..\x.xdw resolves to C:\w\x.xdw and is rejected.
			string localPath = Path.Combine(folderPath, fileName);
			string fullFolderPath = Path.GetFullPath(folderPath);
			// The trailing separator keeps a sibling such as C:\w\f2 from passing the prefix test
			// for C:\w\f.
			if (!fullFolderPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				fullFolderPath += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(localPath);
			// Compared without regard to case, as Windows paths are.
			if (!fullPath.StartsWith(fullFolderPath, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("Invalid file name.", "fileName");
			}
			return localPath;
		}
		#endregion

		#region ローカルファイルを開く
		/// <summary>
		/// ローカルファイルを開く
		/// </summary>
		/// <param name="localfilename">ローカルパス</param>
		/// <param name="pid">ProcessId</param>
		/// <returns>成否結果</returns>
		private int OpenLocalFile(string localfilename, out int pid)
		{
			// FileName is a document path, so Process.Start picks the program through the file's
			// shell association.
			var info = new ProcessStartInfo
			{
				WindowStyle = ProcessWindowStyle.Normal,
				FileName = localfilename
			};

			pid = 0;
			try
			{
				using (Process p = Process.Start(info))
				{
					// Process.Start can return null when no new process is started, for example
					// when an already running program takes the file; pid then stays 0.
					if (p != null)
					{
						pid = p.Id;
					}
				}
			}
			catch (Exception ex)
			{
				// Launch failures come back as an HRESULT instead of being thrown.
				return Marshal.GetHRForException(ex);
			}
			return 0;
		}
		#endregion

		#region サーバ上の対象ファイルがロックされているかどうか
		/// <summary>
		/// サーバ上の対象ファイルがロックされているかどうか
		/// </summary>
		/// <param name="strObjId">対象のＩＤ</param>
		/// <param name="pCallback">コールバックオブジェクト</param>
		/// <returns>trueはチェックアウト中</returns>
		private bool IsLocked(string strObjId, IDWTOCallback pCallback)
		{
			int hr = 0;

			var op = new DWTOWebAPIOperation_FileIsLocked(UrlInfo, strObjId);

			// Any nonzero result counts as locked, so a failed query also stops the checkout; only
			// a network-access-denied result is raised instead.
			hr = op.RunWithCallback(pCallback);
			// 特定のエラーはTraysideに知らせる
			if (hr == DWTOError.DWTO_E_NETWORK_ACCESS_DENIED)
			{
				DWTOTray.ThrowExceptionForHResult(hr);
			}
			return hr != 0;
		}
		#endregion

		#region GetFileThumbImage
		/// <summary>
		/// サムネイル画像の取得
		/// </summary>
		/// <param name="fileData">FILEDATA構造体情報</param>
		/// <param name="cx">幅</param>
		/// <param name="cy">高さ</param>
		/// <param name="thumb">サムネイル画像情報</param>
		/// <param name="pCallback">コールバックオブジェクト</param>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
		public override void GetFileThumbImage(DWTOEXT_FILEDATA fileData, int cx, int cy, out DWTOEXT_THUMBIMAGE thumb, object pCallback)
		{
			// thumb is filled in before any server call, so hDib stays IntPtr.Zero until the final
			// conversion.
			thumb = new DWTOEXT_THUMBIMAGE();
			thumb.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_THUMBIMAGE));
			thumb.cx = cx;
			thumb.cy = cy;
			thumb.hDib = IntPtr.Zero;

			// キャッシュをチェックしてWebAPIの処理を実行するか判定
			if (thumbCache.NeedSoapConnection(UrlInfo.CabinetID, fileData))
			{
				// WebAPIを使用してサムネイル画像を取得
				var thumbnail = new DWTOWebAPIOperation_GetFileThumbImage(UrlInfo, fileData.id);
				// A failed fetch is raised here after NeedSoapConnection has already listed the
				// name; because the cache file is still missing, the next call fetches again.
				DWTOTray.ThrowExceptionForHResult(thumbnail.RunWithCallback((IDWTOCallback)pCallback));

				// キャッシュに画像を保存
				DWTOThumbCache.SaveThumbImageFromHandle(thumbnail.DDBHandle, cx, cy, UrlInfo.CabinetID, fileData);
			}

			// キャッシュからサムネイル画像を取得し、DIBハンドルに変換
			thumb.hDib = NativeMethods.ConvertDDBToDIB(DWTOThumbCache.GetThumbImageHandle(UrlInfo.CabinetID, fileData));
		}
		#endregion

		#region GetFilePreviewImage
		/// <summary>
		/// プレビュー画像の取得
		/// </summary>
		/// <param name="fileData">FILEDATA構造体情報</param>
		/// <param name="nPage">ページ番号</param>
		/// <param name="preview">プレビュー画像情報</param>
		/// <param name="pCallback">コールバックオブジェクト</param>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
		public override void GetFilePreviewImage(DWTOEXT_FILEDATA fileData, uint nPage, out DWTOEXT_PREVIEWIMAGE preview, object pCallback)
		{
			// Previews bypass the cache and are fetched from the server on every call for the
			// requested page.
			preview = new DWTOEXT_PREVIEWIMAGE();
			preview.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_PREVIEWIMAGE));
			preview.nPage = nPage;
			preview.hDib = IntPtr.Zero;
			var op = new DWTOWebAPIOperation_GetFilePreviewImage(UrlInfo, fileData.id, nPage);
			DWTOTray.ThrowExceptionForHResult(op.RunWithCallback((IDWTOCallback)pCallback));
			// The DDB handle from the operation is converted into the DIB handle the host
			// receives.
			preview.hDib = NativeMethods.ConvertDDBToDIB(op.DDBHandle);
			return;
		}
		#endregion	
		
		#region DWTOFileCustomWFコンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="tray">ストレージIFのDWTOTrayを渡す</param>
		public DWTOFileCustomWF(DWTOTray tray)
		{
			// The tray supplies the server settings, cabinet ID, locator and branch-number
			// callback used throughout this class.
			this.tray = tray;
		}
		#endregion

		// サムネイル画像キャッシュの情報
		private static DWTOThumbCache thumbCache = new DWTOThumbCache();

		#region fileIDから重複しない名前を取得
		/// <summary>
		/// fileIDから重複しない名前を取得
		/// </summary>
		/// <param name="dstAddress">アドレス</param>
		/// <param name="fileOperation">ファイル操作用Traysideコールバック交換用インターフェース</param>
		/// <returns>重複しないアドレス</returns>
		private static string GetUniqName(string dstAddress, IDWTOFileOperation fileOperation)
		{
			// The host callback writes the unique name back into dstAddress, which is then
			// returned.
			fileOperation.GetUniqFileName(dstAddress, out dstAddress);
			return dstAddress;
		}
		/// <summary>
		/// パスからフォルダを取得する
		/// </summary>
		/// <param name="file">ファイル名</param>
		/// <returns>フォルダのパス</returns>
		private static string GetFolderPath(string file)
		{
			// Keeps everything up to and including the last separator: C:\t\a.xdw gives C:\t\, and
			// a path with no separator gives an empty string.
			return file.Substring(0, file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
		}
		#endregion
	}
	#endregion

	#region DWTOLocalFilePathCache
	/// <summary>
	/// ローカルファイルキャッシュ管理クラス
	/// </summary>
	internal class DWTOLocalFilePathCache
	{
		/// <summary>
		/// ローカルキャッシュフォルダのパスを管理します
		/// サーバのフォルダを開いたときに利用できるローカル側のフォルダです
		/// </summary>
		private static string cacheFolderPath;

		/// <summary>
		/// ローカルフォルダのパスを操作するプロパティ
		///
		/// パスの後ろには必ず'\'を付加します
		/// </summary>
		public static string CacheFolderPath
		{
			get
			{
				return cacheFolderPath;
			}
			set
			{
				// A value such as C:\work becomes C:\work\, so callers can append names directly.
				if (!value.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					value += Path.DirectorySeparatorChar;
				}
				cacheFolderPath = value;
			}
		}
	}
	#endregion

	#region DWTOThumbCache
	/// <summary>
	/// サムネイル画像キャッシュ管理クラス
	/// </summary>
	internal class DWTOThumbCache
	{
		#region サムネイル画像キャッシュ変数定義
		/// <summary>
		/// サムネイルイメージを管理するディレクトリのパスを格納する変数
		/// </summary>
		private static string cacheFolderPath = @"C:\cache\";

		/// <summary>
		/// Names handed out by NeedSoapConnection in their raw form, with ':' kept; the finalizer
		/// deletes the matching files.
		/// </summary>
		private IList<string> filesCache = new List<string>();

		/// <summary>
		/// サムネイル画像ファイルの名前の書式
		/// </summary>
		private const string ThumbImageFileNameTemplate = "{0}_{1}_{2}.png";

		/// <summary>
		/// ファイル名に使用できないため置き換えられる文字
		/// </summary>
		private const char OldChar = ':';

		/// <summary>
		/// 置き換え後の文字
		/// </summary>
		private const char NewChar = '-';
		#endregion

		#region プロパティ
		/// <summary>
		/// キャッシュサムネイル画像用フォルダのパスを操作するプロパティ
		///
		/// パスの後ろには必ず'\'を付加する
		/// </summary>
		public static string CacheFolderPath
		{
			// Only a setter exists; the class reads cacheFolderPath directly, starting from the
			// default above.
			set
			{
				if (!value.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					value += Path.DirectorySeparatorChar;
				}
				DWTOThumbCache.cacheFolderPath = value;
			}
		}
		#endregion

		#region デストラクタ
		/// <summary>
		/// デストラクタ
		/// </summary>
		~DWTOThumbCache()
		{
			// Runs on the finalizer thread; each name gets the same ':' to '-' replacement
			// GetFilePath uses, and delete errors are ignored so one failure does not stop the
			// rest.
			foreach (string file in this.filesCache)
			{
				try
				{
					System.IO.File.Delete(DWTOThumbCache.cacheFolderPath + file.Replace(OldChar, NewChar));
				}
				catch
				{
				}
			}
		}
		#endregion

		#region 依存関係にあるサーバ上のサムネイル画像を取得する処理の実行判断
		/// <summary>
		/// 依存関係にあるサーバ上のサムネイル画像を取得する処理の実行判断
		///
		/// キャッシュファイル名の取得には、cabinetID, fileData, ThumbImageFileNameTemplateが使用される
		/// </summary>
		/// <param name="cabinetID">キャビネットID</param>
		/// <param name="fileData">FILEDATA構造体情報</param>
		/// <returns>キャッシュ存在確認の結果</returns>
		public bool NeedSoapConnection(string cabinetID, DWTOEXT_FILEDATA fileData)
		{
			// キャッシュファイル名を取得
			string fileName = string.Format(
										ThumbImageFileNameTemplate,
										cabinetID,
										fileData.id,
										ConvertFileTimeToString(fileData.tmLastWrite));
			// The key includes the last-write time, so a changed file gets a new name and is
			// fetched again. The old entry stays in the list. A name without its cache file (the
			// last fetch failed) is fetched again.
			if (!this.filesCache.Contains(fileName) || !File.Exists(GetFilePath(cabinetID, fileData)))
			{
				// キャッシュが存在しない時は、WebAPIを使用してサーバ上のサムネイル画像を取得
				this.filesCache.Add(fileName);
				return true;
			}

			// A cache hit needs both the listed name and an existing PNG file.
			return false;
		}

		/// <summary>
		/// サムネイル画像のハンドルを取得
		///
		/// キャッシュファイル名の取得には、cabinetID, fileData, ThumbImageFileNameTemplateが使われる
		/// </summary>
		/// <param name="cabinetID">キャビネットID</param>
		/// <param name="fileData">FILEDATA構造体情報</param>
		/// <returns>キャッシュ画像のハンドル</returns>
		public static IntPtr GetThumbImageHandle(string cabinetID, DWTOEXT_FILEDATA fileData)
		{
			// キャッシュフォルダが存在しない場合、IntPtr.Zeroを返す
			if (!System.IO.Directory.Exists(DWTOThumbCache.cacheFolderPath))
			{
				// A missing folder means nothing has been cached yet, so the caller gets
				// IntPtr.Zero.
				return IntPtr.Zero;
			}

			try
			{
				// The file is read into memory first, so the bitmap does not keep the cache file
				// open.
				using (Bitmap cacheImage = (Bitmap)Image.FromStream(new MemoryStream(File.ReadAllBytes(GetFilePath(cabinetID, fileData)))))
				{
					// GetHbitmap creates a new GDI bitmap that outlives this block, while the
					// Bitmap object itself is disposed.
					return cacheImage.GetHbitmap();
				}
			}
			catch (OutOfMemoryException)
			{
				// ファイルが不正の時
				return IntPtr.Zero;
			}
			catch (System.IO.FileNotFoundException)
			{
				// 開く前にキャッシュファイルが消された場合
				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// サムネイル画像を保存
		///
		/// ファイルの取得には、cabinetID, fileData, ThumbImageFileNameTemplateが使用される
		/// </summary>
		/// <param name="handle">サムネイル画像のハンドル</param>
		/// <param name="cx">サムネイル画像の横幅</param>
		/// <param name="cy">サムネイル画像の縦幅</param>
		/// <param name="cabinetID">キャビネットID</param>
		/// <param name="fileData">FILEDATA構造体情報</param>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
		public static void SaveThumbImageFromHandle(IntPtr handle, int cx, int cy, string cabinetID, DWTOEXT_FILEDATA fileData)
		{
			// This check runs before the try, so a zero handle is raised and nothing is deleted.
			if (handle == System.IntPtr.Zero)
			{
				DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
			}

			// Any save failure is swallowed and leaves no file, so the next NeedSoapConnection
			// call fetches again; past the zero check the handle is deleted in finally either way
			// and must not be used after this call.
			try
			{
				if (!System.IO.Directory.Exists(DWTOThumbCache.cacheFolderPath))
				{
					System.IO.Directory.CreateDirectory(DWTOThumbCache.cacheFolderPath);
				}

				using (Image thumbImage = DrawThumbImage(handle, cx, cy))
				{
					thumbImage.Save(GetFilePath(cabinetID, fileData));
				}
			}
			catch
			{
				// キャッシュに保存出来ないケースのため、キャッシュを使用しない
				return;
			}
			finally
			{
				// ハンドルの開放
				NativeMethods.DeleteObject(handle);
			}
		}

		/// <summary>
		/// サムネイル画像を描画
		/// </summary>
		/// <param name="handle">サムネイル画像のハンドル</param>
		/// <param name="cx">サムネイル画像の横幅</param>
		/// <param name="cy">サムネイル画像の縦幅</param>
		/// <returns>サムネイル画像</returns>
		private static Image DrawThumbImage(IntPtr handle, int cx, int cy)
		{
			// The output always has the requested cx by cy size, with the source drawn centred and
			// scaled over a white background.
			var cacheImage = new Bitmap(cx, cy);
			using (var originImage = Image.FromHbitmap(handle))
			using (var graphics = Graphics.FromImage(cacheImage))
			{
				// 描画エリアを白で埋める
				graphics.Clear(Color.White);

				// 補間方法を高品質で補完するように設定
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

				// 描画
				graphics.DrawImage(originImage, GetDrawingRect(originImage, cx, cy), new Rectangle(0, 0, originImage.Width, originImage.Height), GraphicsUnit.Pixel);
			}

			return cacheImage;
		}
		/// <summary>
		/// 表示する最大限のRectangle構造体のインスタンスを取得
		/// </summary>
		/// <param name="originImage">元の画像</param>
		/// <param name="cx">描画領域の横幅</param>
		/// <param name="cy">描画領域の縦幅</param>
		/// <returns>描画する位置と大きさ</returns>
		private static Rectangle GetDrawingRect(Image originImage, int cx, int cy)
		{
			// Example: a 400x200 source in a 100x100 area has ratio 2.0 against 1.0, so width is
			// 100, height 50, drawn at (0, 25); a 200x400 source gets height 100, width 50 at (25,
			// 0).
			double originAspectRatio = (double)originImage.Width / (double)originImage.Height;
			double aspectRatio = (double)cx / (double)cy;

			int width = 0;
			int height = 0;

			// 横幅が最大か高さが最大か判定し、最大になる辺を元に割合を維持した辺を計算する
			if (originAspectRatio > aspectRatio)
			{
				width = cx;
				height = (int)(width / originAspectRatio);
			}
			else
			{
				height = cy;
				width = (int)(height * originAspectRatio);
			}

			// 左上位置を決定して返す
			return new Rectangle((cx - width) / 2, (cy - height) / 2, width, height);
		}

		/// <summary>
		/// サムネイル画像のファイルパスを取得
		///
		/// ThumbImageFileNameTemplateで定義されているフォーマットと、OldChar、NewCharの置き換えで作成する。
		/// サムネイル画像は、cacheFolderPath以下に存在する。
		/// </summary>
		/// <param name="cabinetID">キャビネットID</param>
		/// <param name="fileData">FILEDATA構造体の参照</param>
		/// <returns>キャッシュのファイルパス</returns>
		private static string GetFilePath(string cabinetID, DWTOEXT_FILEDATA fileData)
		{
			// Builds the same name as NeedSoapConnection, then replaces every ':' with '-' before
			// joining it to the folder.
			string filePath = string.Format(ThumbImageFileNameTemplate, cabinetID, fileData.id, ConvertFileTimeToString(fileData.tmLastWrite));
			return cacheFolderPath + filePath.Replace(OldChar, NewChar);
		}

		/// <summary>
		/// FILETIME構造体を数字文字列に変換
		/// </summary>
		/// <param name="fileTime">FILETIME構造体の参照</param>
		/// <returns>数字文字列</returns>
		private static string ConvertFileTimeToString(System.Runtime.InteropServices.FILETIME fileTime)
		{
			// Writes the high part, then the low part, in decimal with no padding: 30000000 and
			// 123 give 30000000123.
			return fileTime.dwHighDateTime.ToString() + fileTime.dwLowDateTime.ToString();
		}
		#endregion 
	}
	#endregion
}
