/*
 * Acts as one tray: it reports the tray seed type and forwards cabinet ID, locator, file listing,
 * add, move, history and change-notification calls to a DWTOTrayCustomWF created in the
 * constructor. Files the custom part returns are wrapped as IDWTOSeed pointers, or gathered into a
 * DWTOEnumSeed. Two static members are shared by every tray in the process: a lazily opened write
 * handle to a file monitor's named pipe, and the list of read-only local copies that
 * ClearLocalTempFiles deletes. GetSysErrCode and ThrowExceptionForHResult turn web API error codes
 * into the HRESULTs raised back across COM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	/// <summary>
	/// トレイ操作に対しての拡張トレイ
	/// </summary>
	[ComVisible(false)]
	[ClassInterface(ClassInterfaceType.None)]
	public class DWTOTray : IDWTOExtTray2, IDWTOSeed, IDWTOExtTrayOperationHistory2
	{
		#region 定義
		/// <summary>
		/// WebAPIのエラーコードを変換する際の処理種別
		/// </summary>
		public enum DWTOEXT_WEBAPITYPE
		{
			/// <summary>共通</summary>
			DWTOEXT_WEBAPITYPE_COMMON = 0,
			/// <summary>移動</summary>
			DWTOEXT_WEBAPITYPE_MOVE,
			/// <summary>アップロード</summary>
			DWTOEXT_WEBAPITYPE_UPLOAD,
			/// <summary>ダウンロード</summary>
			DWTOEXT_WEBAPITYPE_DOWNLOAD,
			/// <summary>ロック</summary>
			DWTOEXT_WEBAPITYPE_LOCK,
			/// <summary>ロック解除</summary>
			DWTOEXT_WEBAPITYPE_UNLOCK,
		}

		/// <summary>
		/// ファイルモニターが作成するパイプの名前
		/// </summary>
		private static readonly string PipeName = @"\\.\pipe\" + Environment.UserName + "-PipeObjtray";
		#endregion

		#region メンバ変数
		/// <summary>
		/// ファイルモニターへのパイプのハンドル
		/// </summary>
		private static IntPtr pipeServer = IntPtr.Zero;

		/// <summary>
		/// 読み取り専用で開いたローカルファイルの一覧
		/// </summary>
		private static readonly List<string> tmpCacheFileList = new List<string>();

		/// <summary>
		/// Filer内コールバック用オブジェクト
		/// </summary>
		private IDWTOFileOperation fileOperation;
		#endregion

		#region DWTOTrayカスタム部
		//実装依存機能の実装部分
		private DWTOTrayCustomWF customTray;
		#endregion

		#region プロパティ
		/// <summary>
		/// ファイル操作用Traysideコールバック交換用インターフェース
		/// </summary>
		public IDWTOFileOperation FileOperation
		{
			get { return this.fileOperation; }
		}

		/// <summary>
		/// 実装依存機能の実装部分
		/// </summary>
		public DWTOTrayCustomWF CustomTray
		{
			get { return this.customTray; }
		}

		/// <summary>
		/// ファイルモニターへのパイプのハンドル。
		/// 未接続の場合はモニターが作成したパイプに接続し、モニターが無ければIntPtr.Zeroを返す。
		/// </summary>
		public static IntPtr PipeServer
		{
			get
			{
				// The handle is opened once and then cached in the static field, so all trays
				// share it. While no monitor is running, the open is retried on every read.
				if (pipeServer == IntPtr.Zero)
				{
					// GENERIC_WRITE with share mode 0 and OPEN_EXISTING only connects to a pipe
					// that already exists and never creates one, so without a monitor CreateFile
					// returns INVALID_HANDLE_VALUE. The pipe name includes the current user name,
					// so each user reaches a separate pipe.
					IntPtr handle = NativeMethods.CreateFile(PipeName, NativeMethods.GENERIC_WRITE, 0, IntPtr.Zero, NativeMethods.OPEN_EXISTING, 0, IntPtr.Zero);
					if (handle != NativeMethods.INVALID_HANDLE_VALUE)
					{
						pipeServer = handle;
					}
				}
				// Callers must treat IntPtr.Zero as no monitor, because the failure value
				// INVALID_HANDLE_VALUE is never stored or returned.
				return pipeServer;
			}
		}
		#endregion

		#region コンストラクタ
		/// <summary>
		/// 新規トレイオブジェクト作成
		/// </summary>
		/// <param name="fileOperation">ファイル操作用Traysideコールバック交換用インターフェース</param>
		public DWTOTray(IDWTOFileOperation fileOperation)
		{
			this.fileOperation = fileOperation;
			// Each tray owns its own custom part, and the tray operations below are delegated to
			// it.
			this.customTray = new DWTOTrayCustomWF();
		}
		#endregion

		#region 永続化データの読込み
		/// <summary>
		/// 永続化データからトレイ情報を読み込む
		/// </summary>
		/// <param name="pData">永続化データ</param>
		public void Load(IDWTOPersistData pData)
		{
			// Persisted tray settings go straight to the custom part; this class keeps none of
			// them itself.
			this.customTray.Load(pData);
		}
		#endregion

		#region IDWTOSeed メソッド
		/// <summary>
		/// シードGUIDを取得する
		/// </summary>
		/// <param name="pType">返されるシードGUIDの格納領域</param>
		public void GetType(out Guid pType)
		{
			// Always reports the tray seed GUID, whatever the tray's state.
			pType = DWTOPLG_SEED_ID.DWTOEXT_SEED_TRAY;
		}
		#endregion

		#region IDWTOExtTray2 メソッド
		/// <summary>
		/// トレイのキャビネットIDを取得する
		/// </summary>
		/// <param name="pCabinetID">キャビネットIDが格納される領域</param>
		public void GetCabinetID(out string pCabinetID)
		{
			// The cabinet ID and the locator are both answered by the custom part; this class
			// stores neither.
			this.customTray.GetCabinetID(out pCabinetID);
		}

		/// <summary>
		/// トレイのフォルダロケータを取得する
		/// </summary>
		/// <param name="pLocator">フォルダロケータが格納される領域</param>
		public void GetLocator(out string pLocator)
		{
			this.customTray.GetLocator(out pLocator);
		}
		#endregion

		#region IDWTOExtTray2 ファイル操作
		/// <summary>
		/// トレイのファイルを列挙する
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウのハンドル</param>
		/// <param name="ppEnum">ファイルシードの列挙が格納される領域</param>
		/// <param name="pCallback">Callback用オブジェクト</param>
		public void EnumSeeds(IntPtr hwndOwner, out IDWTOEnumSeed ppEnum, object pCallback)
		{
			// The custom part fills this list with the tray's current files. The enumerator then
			// holds the same list object, so it yields exactly what GetTrayStatus added.
			List<DWTOFile> seedList = new List<DWTOFile>();
			this.customTray.GetTrayStatus(this, hwndOwner, seedList, pCallback);
			ppEnum = new DWTOEnumSeed(seedList);
		}

		/// <summary>
		/// ローカルファイルをトレイに追加する
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウのハンドル</param>
		/// <param name="srcPath">ローカルファイルのパス</param>
		/// <param name="bMove">追加後に元ファイルを削除するかどうか</param>
		/// <param name="ppvObj">追加したファイルのシードが格納される領域</param>
		/// <param name="pCallback">Callback用オブジェクト</param>
		public void AddFile(IntPtr hwndOwner, string srcPath, bool bMove, out IntPtr ppvObj, object pCallback)
		{
			DWTOFile file = this.customTray.PushFile(this, hwndOwner, srcPath, bMove, pCallback);
			// GetComInterfaceForObject returns an interface pointer that carries its own
			// reference, and that reference passes to the COM caller through ppvObj.
			ppvObj = Marshal.GetComInterfaceForObject(file, typeof(IDWTOSeed));
		}

		/// <summary>
		/// 他のトレイのファイルシードをこのトレイへ移動する
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウのハンドル</param>
		/// <param name="pSeed">移動元のファイルシード</param>
		/// <param name="ppvObj">移動後のファイルのシードが格納される領域</param>
		/// <param name="pCallback">Callback用オブジェクト</param>
		public void MoveSeed(IntPtr hwndOwner, object pSeed, out IntPtr ppvObj, object pCallback)
		{
			// このプラグインのファイルシード以外は移動できない
			IDWTOFileInfo fileInfo = pSeed as IDWTOFileInfo;
			// Only seeds that implement IDWTOFileInfo are accepted. Anything else, including null,
			// is reported as DWTO_E_INVALIDARG through ThrowExceptionForHResult before MoveObject
			// is reached.
			if (fileInfo == null)
			{
				ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
			}
			DWTOFile file = this.customTray.MoveObject(this, hwndOwner, fileInfo, pCallback);
			ppvObj = Marshal.GetComInterfaceForObject(file, typeof(IDWTOSeed));
		}
		#endregion

		#region IDWTOExtTrayOperationHistory2 メソッド
		/// <summary>
		/// 操作履歴ウィンドウを開く
		/// </summary>
		/// <param name="hwndOwner">操作履歴ウィンドウのハンドル</param>
		public void OpenHistoryWindow(IntPtr hwndOwner)
		{
			// The history calls pass their window handle and unmanaged structure pointers through
			// unchanged, leaving all handling to the custom part.
			this.customTray.OpenHistoryWindow(hwndOwner);
		}

		/// <summary>
		/// 条件を指定して操作履歴を取得する
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="pCondition">抽出条件(DWTOEXT_OPERATION_HISTORY_CONDITION)</param>
		/// <param name="pResult">取得結果(DWTOEXT_OPERATION_HISTORY_GET_RESULT)</param>
		public void GetHistory(IntPtr hwndOwner, IntPtr pCondition, IntPtr pResult)
		{
			this.customTray.GetHistory(hwndOwner, pCondition, pResult);
		}

		/// <summary>
		/// NTH番目の操作履歴のデータを取得する
		/// </summary>
		/// <param name="nth">1からはじまるインデックス番号</param>
		/// <param name="pData">操作履歴データ(DWTOEXT_OPERATION_HISTORY_DATA)</param>
		public void GetNthHistoryData(uint nth, IntPtr pData)
		{
			this.customTray.GetNthHistoryData(nth, pData);
		}

		/// <summary>
		/// 操作履歴ウィンドウを閉じる
		/// </summary>
		/// <param name="hwndOwner">操作履歴ウィンドウのハンドル</param>
		public void CloseHistoryWindow(IntPtr hwndOwner)
		{
			this.customTray.CloseHistoryWindow(hwndOwner);
		}

		/// <summary>
		/// 操作履歴のヘルプを開く
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		public void ShowHistoryWindowHelp(IntPtr hwndOwner)
		{
			this.customTray.ShowHistoryWindowHelp();
		}

		/// <summary>
		/// 操作履歴を全件のデータとともに取得する
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="pCondition">抽出条件(DWTOEXT_OPERATION_HISTORY_CONDITION)</param>
		/// <param name="pData">操作履歴データ(DWTOEXT_OPERATION_HISTORY_DATA)の配列の格納領域</param>
		/// <param name="pResult">取得結果(DWTOEXT_OPERATION_HISTORY_GET_RESULT)</param>
		public void GetHistoryWithData(IntPtr hwndOwner, IntPtr pCondition, IntPtr pData, IntPtr pResult)
		{
			this.customTray.GetHistoryWithData(hwndOwner, pCondition, pData, pResult);
		}
		#endregion

		#region IDWTOExtTray2 変更通知
		/// <summary>
		/// トレイのウィンドウへの変更通知を開始する
		/// </summary>
		/// <param name="hwndTray">トレイのウィンドウハンドル</param>
		public void StartNotify(IntPtr hwndTray)
		{
			// Start, stop and status of notifications are forwarded as is. GetNotifyStatus returns
			// whatever updated flag and last polling error the custom part reports.
			this.customTray.StartNotify(hwndTray);
		}

		/// <summary>
		/// 変更通知を停止する
		/// </summary>
		public void StopNotify()
		{
			this.customTray.StopNotify();
		}

		/// <summary>
		/// 更新が届いたか(読むと戻る)と最後のポーリングエラーコードを取得する
		/// </summary>
		/// <param name="pUpdated">更新が届いたか</param>
		/// <param name="pErrorCode">最後のポーリングエラーコード</param>
		public void GetNotifyStatus(out bool pUpdated, out int pErrorCode)
		{
			this.customTray.GetNotifyStatus(out pUpdated, out pErrorCode);
		}
		#endregion

		#region アイコン情報
		/// <summary>
		/// ファイル名からアイコン情報を取得する(種類名はファイル拡張子)
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <returns>アイコン情報</returns>
		public DWTOEXT_FILEICON FindIcon(string fileName)
		{
			// The struct is filled for marshalling: sz records its own unmanaged size, and flags
			// marks the type name as the field in use. Example: "report.pdf" gives typeName
			// ".pdf", while a name without an extension gives an empty string.
			DWTOEXT_FILEICON icon = new DWTOEXT_FILEICON();
			icon.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEICON));
			icon.flags = DWTO_FILEATA_ITEM.DWTO_FILE_TYPENAME;
			icon.typeName = Path.GetExtension(fileName);
			return icon;
		}
		#endregion

		#region 共通処理
		/// <summary>
		/// ファイルモニターへのパイプを閉じる
		/// </summary>
		public static void ClosePipeServer()
		{
			// Closing resets the field to IntPtr.Zero, so the next read of PipeServer tries to
			// connect again. Calling this method twice does nothing the second time.
			if (pipeServer != IntPtr.Zero)
			{
				NativeMethods.CloseHandle(pipeServer);
				pipeServer = IntPtr.Zero;
			}
		}

		/// <summary>
		/// 読み取り専用で開いたローカルファイルの一覧を取得する
		/// </summary>
		/// <returns>ローカルファイルの一覧</returns>
		public static List<string> GetTmpCacheFileList()
		{
			// Returns the live static list, not a copy. Entries added through it are the ones
			// ClearLocalTempFiles later deletes.
			return tmpCacheFileList;
		}

		/// <summary>
		/// 読み取り専用で開いたローカルファイルとその作業フォルダを削除する
		/// </summary>
		public static void ClearLocalTempFiles()
		{
			foreach (string file in tmpCacheFileList)
			{
				// 使用中などで削除できないファイルは残す
				try
				{
					// Setting the attributes first clears the read-only flag, which would
					// otherwise make File.Delete fail. Directory.Delete is not recursive here, so
					// the folder is removed only if it is then empty. A failure at any step skips
					// the remaining steps for that file.
					File.SetAttributes(file, FileAttributes.Normal);
					File.Delete(file);
					Directory.Delete(Path.GetDirectoryName(file));
				}
				catch
				{
				}
			}
			// The list is emptied even of files that could not be deleted, so they are not tried
			// again on a later call.
			tmpCacheFileList.Clear();
		}

		/// <summary>
		/// 失敗を示すHRESULTをCOMExceptionとして通知する(成功コードは何もしない)
		/// </summary>
		/// <param name="hr">HRESULT</param>
		public static void ThrowExceptionForHResult(int hr)
		{
			// A negative value has the HRESULT severity bit set and means failure, while zero and
			// positive success codes return without throwing. The exception carries hr as its
			// error code, which COM interop hands back to the caller as the HRESULT.
			if (hr < 0)
			{
				throw new COMException(null, hr);
			}
		}

		/// <summary>
		/// WebAPIのエラーコードをTraysideが認識できるシステムエラーコードに変換する
		/// </summary>
		/// <param name="type">処理種別</param>
		/// <param name="errorCode">WebAPIのエラーコード</param>
		/// <returns>システムエラーコード(WebAPIのエラーコードでなければそのまま)</returns>
		public static int GetSysErrCode(DWTOEXT_WEBAPITYPE type, int errorCode)
		{
			// Several web API codes can share one system code; for example, both session errors
			// become DWTO_E_NO_SUCH_LOGON_SESSION. The type argument only matters for NO_OBJ.
			switch (errorCode)
			{
				case DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_URL:
				case DWTOError.DWTO_WEBAPI_ERRCOD_NO_PERMISSION:
					return DWTOError.DWTO_E_NETWORK_ACCESS_DENIED;
				case DWTOError.DWTO_WEBAPI_ERRCOD_NO_CABINET:
					return DWTOError.DWTO_E_PATH_NOT_FOUND;
				// Example: with DWTOEXT_WEBAPITYPE_MOVE this returns DWTO_E_INVALIDARG. With
				// COMMON, UPLOAD, DOWNLOAD, LOCK or UNLOCK it returns DWTO_E_FILE_NOT_FOUND.
				case DWTOError.DWTO_WEBAPI_ERRCOD_NO_OBJ:
					// 移動では移動元・移動先の指定誤りとして扱う
					return type == DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_MOVE ?
						DWTOError.DWTO_E_INVALIDARG : DWTOError.DWTO_E_FILE_NOT_FOUND;
				case DWTOError.DWTO_WEBAPI_ERRCOD_UNSUPRT_PARA:
				case DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_PARA:
				case DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_JSON_PARA:
				case DWTOError.DWTO_WEBAPI_ERRCOD_REQ_JSON_PARA:
				case DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_ATTRIBUTE:
					return DWTOError.DWTO_E_INVALIDARG;
				case DWTOError.DWTO_WEBAPI_ERRCOD_NO_SESSION:
				case DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION:
					return DWTOError.DWTO_E_NO_SUCH_LOGON_SESSION;
				case DWTOError.DWTO_WEBAPI_ERRCOD_USER_ATH:
				case DWTOError.DWTO_WEBAPI_ERRCOD_CLIENT_ATH:
					return DWTOError.DWTO_E_LOGON_FAILURE;
				case DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_TARGET:
					return DWTOError.DWTO_E_ACCESSDENIED;
				case DWTOError.DWTO_WEBAPI_ERRCOD_LOCKED:
				case DWTOError.DWTO_WEBAPI_ERRCOD_ALREADY_LOCKED:
					return DWTOError.DWTO_E_SHARING_VIOLATION;
				case DWTOError.DWTO_WEBAPI_ERRCOD_NOT_LOCKED:
					return DWTOError.DWTO_E_INVALID_OPERATION;
				case DWTOError.DWTO_WEBAPI_ERRCOD_SERVER_BUSY:
					return DWTOError.DWTO_E_NOT_READY;
				case DWTOError.DWTO_WEBAPI_ERRCOD_FILESIZE_LIMIT:
					return DWTOError.DWTO_E_FILE_EXCEEDS_MAXSIZE;
				case DWTOError.DWTO_WEBAPI_ERRCOD_MAX_CABINET:
				case DWTOError.DWTO_WEBAPI_ERRCOD_MAX_DRAWER:
				case DWTOError.DWTO_WEBAPI_ERRCOD_MAX_PARENT:
					return DWTOError.DWTO_E_TOO_MANY_STOREDFILES;
				case DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_EXTNAME:
					return DWTOError.DWTO_E_BAD_FORMAT;
				case DWTOError.DWTO_WEBAPI_ERRCOD_EXIST:
					return DWTOError.DWTO_E_FILE_EXISTS;
				case DWTOError.DWTO_WEBAPI_ERRCOD_GUARDED_LIMIT:
					return DWTOError.DWTO_E_GUARDED_LIMIT;
				case DWTOError.DWTO_WEBAPI_ERRCOD_NEED_EFSM_CONTRACT:
					return DWTOError.DWTO_E_NEED_EFSM_CONTRACT;
				case DWTOError.DWTO_WEBAPI_ERRCOD_GUARDED_LIMIT_END_USING:
					return DWTOError.DWTO_E_GUARDED_LIMIT_END_USING;
			}
			// その他のWebAPIのエラーコード(0x800820xx)は予期しないエラーとする
			if ((errorCode & unchecked((int)0xFFFFFF00)) == DWTOError.DWTO_WEBAPI_ERRCOD_UNKNOWN)
			{
				// The mask keeps everything but the lowest byte. Any unlisted code in the same
				// 256-value block as DWTO_WEBAPI_ERRCOD_UNKNOWN, including that code itself,
				// therefore becomes DWTO_E_UNEXPECTED.
				return DWTOError.DWTO_E_UNEXPECTED;
			}
			// Codes outside that block, such as ordinary HRESULTs or success values, pass through
			// unchanged.
			return errorCode;
		}
		#endregion
	}
}
