/*
 * Serves a tray bound to one folder in a web cabinet. Load must run first: it builds the
 * DWTOUrlInfo (server, cabinet ID, folder ID, web address) that every other method reads. File
 * operations and history queries each call DWTOWebAPIOperation.Approve with the owner window, then
 * run a web API operation, passing every HRESULT to DWTOTray.ThrowExceptionForHResult. Change
 * notification goes through the object from DWTOPushOperation.GetInstance and is keyed by the
 * per-tray channel kept in pushChannel across StartNotify, GetNotifyStatus and StopNotify.
 * GetHistory stores the fetched rows in historyTable, which GetHistoryWithData and
 * GetNthHistoryData then copy into caller memory.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
	#region using
	using System;
	using System.Data;
	using System.Globalization;
	using System.Runtime.InteropServices;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.CommonResources;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
	#endregion

	/// <summary>
	/// ワーキングフォルダ専用トレイ処理クラス（パブリック非同期）
	/// </summary>
	public class DWTOTrayCustomWF
	{
		#region メンバ変数
		/// <summary>
		/// WebAPIの設定情報
		/// </summary>
		private DWTOUrlInfo urlInfo;
		#endregion

		#region プロパティ
		/// <summary>
		/// WebAPIの設定情報プロパティ
		/// </summary>
		public DWTOUrlInfo UrlInfo
		{
			// This stays null until Load has run.
			get { return this.urlInfo; }
		}

		/// <summary>
		/// 開いている操作履歴ウィンドウのハンドル(開いていなければIntPtr.Zero)
		/// </summary>
		public static IntPtr OperationHistoryHandle { get; private set; }
		#endregion

		#region 永続化データの読込み
		/// <summary>
		/// トレイ作成時に保存したサーバURL、キャビネットID、フォルダID、アドレスを読み込む
		/// </summary>
		/// <param name="pData">永続化データ</param>
		public void Load(IDWTOPersistData pData)
		{
			string server = null;
			string cabinetID = null;
			string folderID = null;
			string webAddress = null;
			uint count;
			pData.GetDataCount(out count);
			for (uint i = 0; i < count; i++)
			{
				string name;
				object data;
				pData.GetData(i, out name, out data);
				// Names outside the four cases are ignored, and a repeated name keeps the last
				// value read. A missing item, or data that is not a string (through the as cast),
				// leaves its value null.
				switch (name)
				{
					case DWTOPersistDataItem.ServerURL:
						server = data as string;
						break;
					case DWTOPersistDataItem.CabinetID:
						cabinetID = data as string;
						break;
					case DWTOPersistDataItem.FolderID:
						folderID = data as string;
						break;
					case DWTO_PLG_CONSTANTS.DWTOPLG_COMMONDATA_URL:
						webAddress = data as string;
						break;
				}
			}
			this.urlInfo = new DWTOUrlInfo(server, cabinetID, folderID, webAddress);
			// トレイファイルから開いたキャビネットとして記録する
			DWTOWebAPIOperation.AddCabinetFromTrayFile(cabinetID);
		}
		#endregion

		#region IDWTOExtTray2
		/// <summary>
		/// トレイのキャビネットIDを取得する
		/// </summary>
		/// <param name="pCabinetID">キャビネットID</param>
		public void GetCabinetID(out string pCabinetID)
		{
			// This needs Load to have run, because urlInfo is null before that.
			pCabinetID = this.urlInfo.CabinetID;
		}

		/// <summary>
		/// フォルダロケータ(サーバURL/キャビネットID/フォルダIDの末尾要素)を取得する
		/// </summary>
		/// <param name="pLocator">フォルダロケータ</param>
		public void GetLocator(out string pLocator)
		{
			// "vk:123" のフォルダIDは末尾要素 "123" として格納する
			string folderID = this.urlInfo.FolderID;
			// Only the text after the last ':' is kept. A folder ID without a colon gives
			// LastIndexOf -1 and is used whole, so server "srv", cabinet "c1" and folder "abc"
			// give "srv/c1/abc".
			pLocator = this.urlInfo.Server + "/" + this.urlInfo.CabinetID + "/" +
				folderID.Substring(folderID.LastIndexOf(':') + 1);
		}
		#endregion

		#region IDWTOExtTray2 変更通知
		/// <summary>
		/// このトレイの通知チャネル(通知していなければnull)
		/// </summary>
		private string pushChannel;

		/// <summary>
		/// サインインしたユーザーでトレイのフォルダの変更通知を購読し、通知先にトレイのウィンドウを登録する
		/// </summary>
		/// <param name="hwndTray">トレイのウィンドウハンドル</param>
		public void StartNotify(IntPtr hwndTray)
		{
			// Approve runs before DWTOWebAPIOperation.AuthInfo is read, and that AuthInfo supplies
			// the push credentials below. No callback object is passed here.
			DWTOTray.ThrowExceptionForHResult(DWTOWebAPIOperation.Approve(hwndTray, this.urlInfo, null));
			DWTOPushOperation push = DWTOPushOperation.GetInstance();
			// An already connected session is reused as it is, keeping the credentials and cabinet
			// it was opened with. Only a disconnected session gets this tray's cabinet ID.
			if (!push.IsConnected)
			{
				AuthInfo authInfo = new AuthInfo();
				authInfo.userId = DWTOWebAPIOperation.AuthInfo.userName;
				authInfo.password = DWTOWebAPIOperation.AuthInfo.password;
				authInfo.cabinetId = this.urlInfo.CabinetID;
				push.AuthInfo = authInfo;
				push.PushOpen();
			}
			// チャネル: クライアント部(ウィンドウハンドル)@/tray@キャビネットID@フォルダID
			string channel = hwndTray.ToString() + DWTOPushOperation.AT + DWTOPushOperation.TRAY + DWTOPushOperation.AT + this.urlInfo.CabinetID + DWTOPushOperation.AT + this.urlInfo.FolderID;
			// The channel begins with the window handle, so two trays on the same folder get
			// distinct channels. Unlike GetLocator, the folder ID is kept whole here.
			push.PushSubscribe(channel, new PushNotifyCallBack());
			push.TrayHwndDic[channel] = hwndTray;
			// The channel is stored only after subscribing succeeds. StopNotify and
			// GetNotifyStatus do nothing for this tray until it is set.
			this.pushChannel = channel;
		}

		/// <summary>
		/// 変更通知の購読を解除する(最後のチャネルならPushのセッションを閉じる)
		/// </summary>
		public void StopNotify()
		{
			// When notification was never started or was already stopped, the method does nothing,
			// so repeated calls are harmless.
			if (this.pushChannel != null)
			{
				DWTOPushOperation push = DWTOPushOperation.GetInstance();
				push.TrayHwndDic.Remove(this.pushChannel);
				push.PushUnsubscribeClose(this.pushChannel);
				// After the channel is cleared, GetNotifyStatus reports no update and error 0 for
				// this tray.
				this.pushChannel = null;
			}
		}

		/// <summary>
		/// 前回から更新が届いたか(読むと戻す)と最後のポーリングエラーコードを取得する
		/// </summary>
		/// <param name="pUpdated">更新が届いたか</param>
		/// <param name="pErrorCode">最後のポーリングエラーコード(正常なら0)</param>
		public void GetNotifyStatus(out bool pUpdated, out int pErrorCode)
		{
			DWTOPushOperation push = DWTOPushOperation.GetInstance();
			pUpdated = false;
			pErrorCode = 0;
			// Both outputs stay false and 0 until a status exists for this channel. The flag is
			// reset after it is read, so each update is reported once: true, then false on later
			// calls until another one arrives.
			if (this.pushChannel != null && push.HasUpdateDic.ContainsKey(this.pushChannel))
			{
				pUpdated = push.HasUpdateDic[this.pushChannel];
				pErrorCode = push.PollingErrorCodeDic[this.pushChannel];
				push.HasUpdateDic[this.pushChannel] = false;
			}
		}
		#endregion

		#region IDWTOExtTray2 ファイル操作
		/// <summary>
		/// トレイのフォルダのファイル一覧を取得する
		/// </summary>
		/// <param name="tray">トレイオブジェクト</param>
		/// <param name="hwndOwner">親ウィンドウのハンドル</param>
		/// <param name="seedList">ファイルの格納先</param>
		/// <param name="pCallback">Callback用オブジェクト</param>
		public void GetTrayStatus(DWTOTray tray, IntPtr hwndOwner, System.Collections.Generic.IList<DWTOFile> seedList, object pCallback)
		{
			// Approve gets the caller's callback here. The status operation then fills seedList
			// through the same callback.
			DWTOTray.ThrowExceptionForHResult(DWTOWebAPIOperation.Approve(hwndOwner, this.urlInfo, pCallback));
			var status = new DWTOWebAPIOperation_GetTrayStatus(this.urlInfo, tray, seedList);
			DWTOTray.ThrowExceptionForHResult(status.RunWithCallback((IDWTOCallback)pCallback));
		}

		/// <summary>
		/// ローカルファイルをトレイのフォルダへアップロードする
		/// </summary>
		/// <param name="tray">トレイオブジェクト</param>
		/// <param name="hwndOwner">親ウィンドウのハンドル</param>
		/// <param name="srcPath">ローカルファイルのパス</param>
		/// <param name="bMove">アップロード後に元ファイルを削除するかどうか</param>
		/// <param name="pCallback">Callback用オブジェクト</param>
		/// <returns>アップロードしたファイル</returns>
		public DWTOFile PushFile(DWTOTray tray, IntPtr hwndOwner, string srcPath, bool bMove, object pCallback)
		{
			DWTOTray.ThrowExceptionForHResult(DWTOWebAPIOperation.Approve(hwndOwner, this.urlInfo, pCallback));
			// CountUploadOrDownload counts transfers in progress. The finally block decrements it
			// even when Approve has passed but the upload throws, so the count returns to its
			// earlier value.
			++DWTOModuleCustom.CountUploadOrDownload;
			try
			{
				uint branchDigits = 0;
				string branchSeparator = string.Empty;
				// The tray's branch digit count and separator are passed unchanged to the upload
				// operation.
				tray.FileOperation.GetBranchNumber(out branchDigits, out branchSeparator);
				var push = new DWTOWebAPIOperation_PushFile(this.urlInfo, srcPath, branchSeparator, branchDigits, bMove);
				DWTOTray.ThrowExceptionForHResult(push.RunWithCallback((IDWTOCallback)pCallback));
				// FileData and UserInfo are read only after RunWithCallback has returned without
				// throwing. The icon is looked up by the uploaded file's name.
				return new DWTOFile(tray, push.FileData, tray.FindIcon(push.FileData.name), push.UserInfo);
			}
			finally
			{
				--DWTOModuleCustom.CountUploadOrDownload;
			}
		}

		/// <summary>
		/// 他のトレイのファイルをトレイのフォルダへ移動する
		/// </summary>
		/// <param name="tray">トレイオブジェクト</param>
		/// <param name="hwndOwner">親ウィンドウのハンドル</param>
		/// <param name="fileInfo">移動元のファイル</param>
		/// <param name="pCallback">Callback用オブジェクト</param>
		/// <returns>移動したファイル</returns>
		internal DWTOFile MoveObject(DWTOTray tray, IntPtr hwndOwner, IDWTOFileInfo fileInfo, object pCallback)
		{
			string documentID;
			string folderID;
			// The document ID and source folder ID are read before Approve. The move then takes
			// the file from that folder to this tray's folder ID, using the tray's branch settings
			// as in PushFile.
			fileInfo.GetDocumentID(out documentID);
			fileInfo.GetFolderID(out folderID);
			DWTOTray.ThrowExceptionForHResult(DWTOWebAPIOperation.Approve(hwndOwner, this.urlInfo, pCallback));
			uint branchDigits = 0;
			string branchSeparator = string.Empty;
			tray.FileOperation.GetBranchNumber(out branchDigits, out branchSeparator);
			var move = new DWTOWebAPIOperation_MoveObject(this.urlInfo, documentID, folderID, this.urlInfo.FolderID, branchSeparator, branchDigits);
			DWTOTray.ThrowExceptionForHResult(move.RunWithCallback((IDWTOCallback)pCallback));
			return new DWTOFile(tray, move.FileData, tray.FindIcon(move.FileData.name), move.UserInfo);
		}
		#endregion

		#region IDWTOExtTrayOperationHistory2
		/// <summary>
		/// 操作履歴ヘルプのコンテキストID
		/// </summary>
		private const int OperationHistoryHelpID = 512;

		/// <summary>
		/// 最後に取得した操作履歴(GetNthHistoryDataで参照する)
		/// </summary>
		private DataTable historyTable;

		/// <summary>
		/// 操作履歴ウィンドウのハンドルを記録する
		/// </summary>
		/// <param name="hwndOwner">操作履歴ウィンドウのハンドル</param>
		public void OpenHistoryWindow(IntPtr hwndOwner)
		{
			// OperationHistoryHandle is static, so all instances share one value, and the most
			// recent open wins.
			OperationHistoryHandle = hwndOwner;
		}

		/// <summary>
		/// 操作履歴ウィンドウのハンドルをクリアする
		/// </summary>
		/// <param name="hwndOwner">操作履歴ウィンドウのハンドル</param>
		public void CloseHistoryWindow(IntPtr hwndOwner)
		{
			// hwndOwner is not compared, so closing the history window of any tray clears the
			// shared handle.
			OperationHistoryHandle = IntPtr.Zero;
		}

		/// <summary>
		/// 操作履歴のヘルプを開く
		/// </summary>
		public void ShowHistoryWindowHelp()
		{
			new ExcuteDWTOWinHelp().ExCuteDLL(OperationHistoryHelpID);
		}

		/// <summary>
		/// 条件(最大件数、期間)に合うトレイのフォルダの操作履歴をサーバーから取得し、件数と超過を返す
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="pCondition">抽出条件(DWTOEXT_OPERATION_HISTORY_CONDITION)</param>
		/// <param name="pResult">取得結果(DWTOEXT_OPERATION_HISTORY_GET_RESULT)</param>
		public void GetHistory(IntPtr hwndOwner, IntPtr pCondition, IntPtr pResult)
		{
			// This copies the caller's condition into a managed struct. pCondition must point to a
			// valid DWTOEXT_OPERATION_HISTORY_CONDITION.
			DWTOEXT_OPERATION_HISTORY_CONDITION condition = (DWTOEXT_OPERATION_HISTORY_CONDITION)Marshal.PtrToStructure(pCondition, typeof(DWTOEXT_OPERATION_HISTORY_CONDITION));
			// 未サインインならサインインし、その認証情報で履歴を取得する
			DWTOTray.ThrowExceptionForHResult(DWTOWebAPIOperation.Approve(hwndOwner, this.urlInfo, null));
			PushCheckInfo checkInfo = new PushCheckInfo();
			checkInfo.cabinetId = this.urlInfo.CabinetID;
			checkInfo.userName = DWTOWebAPIOperation.AuthInfo.userName;
			checkInfo.password = DWTOWebAPIOperation.AuthInfo.password;
			wfolderCommunicationModel.CommunicationOptions webapiOptions = DWTOWebAPIOperation.WebapiOptions;
			// The web API options are copied field by field into the push options type. The copy
			// is used both to initialize logData and for the query.
			PushCommunicationOptions options = new PushCommunicationOptions();
			options.logFlag = webapiOptions.logFlag;
			options.logPath = webapiOptions.logPath;
			options.loginTimeOut = webapiOptions.loginTimeOut;
			options.operationTimeOut = webapiOptions.operationTimeOut;
			options.userAgent = webapiOptions.userAgent;

			IWorkingFolderLogData logData = new WorkingFolderLogData();
			// The history query goes to the push polling address, with the push proxy settings,
			// not to the web API server URL.
			logData.Initialize(DWTOPushOperation.GetInstance().PollingAddress, options, DWTOPushOperation.CreateProxyInfo());
			string folderID = this.urlInfo.FolderID;
			bool exceeded;
			// The folder ID is reduced to its tail as in GetLocator. Both dates are sent as UTC
			// text, and maxCount is formatted with the invariant culture, so 100 becomes "100".
			// The returned table replaces any earlier one.
			this.historyTable = logData.GetLogDataFromWFS(checkInfo, options, folderID.Substring(folderID.LastIndexOf(':') + 1), Constant.CHILDDOCUMENT,
				ToUtcText(condition.tmFromDate), ToUtcText(condition.tmToDate), condition.maxCount.ToString(CultureInfo.InvariantCulture), out exceeded);

			DWTOEXT_OPERATION_HISTORY_GET_RESULT result = new DWTOEXT_OPERATION_HISTORY_GET_RESULT();
			// sz is set to the marshaled size of the result structure.
			result.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_OPERATION_HISTORY_GET_RESULT));
			// 履歴が無ければnullが返る
			result.count = this.historyTable == null ? 0 : (uint)this.historyTable.Rows.Count;
			result.exceeded = exceeded;
			// With fDeleteOld false, memory at pResult is overwritten without first freeing a
			// structure thought to be there.
			Marshal.StructureToPtr(result, pResult, false);
		}

		/// <summary>
		/// 操作履歴を取得し、全件のデータを配列(DWTOEXT_OPERATION_HISTORY_DATA)に格納する
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="pCondition">抽出条件(DWTOEXT_OPERATION_HISTORY_CONDITION)</param>
		/// <param name="pData">最大件数分の操作履歴データの格納領域</param>
		/// <param name="pResult">取得結果(DWTOEXT_OPERATION_HISTORY_GET_RESULT)</param>
		public void GetHistoryWithData(IntPtr hwndOwner, IntPtr pCondition, IntPtr pData, IntPtr pResult)
		{
			// GetHistory both writes the count to pResult and refreshes historyTable, so the rows
			// copied below are exactly the ones just counted.
			GetHistory(hwndOwner, pCondition, pResult);
			int size = Marshal.SizeOf(typeof(DWTOEXT_OPERATION_HISTORY_DATA));
			// The null check sits in the loop condition, so nothing is written when there is no
			// history. pData must have room for every row: row i goes to pData + i * size, so if
			// size were 64, row 2 would land at byte offset 128.
			for (int i = 0; this.historyTable != null && i < this.historyTable.Rows.Count; i++)
			{
				Marshal.StructureToPtr(ToHistoryData(this.historyTable.Rows[i]), new IntPtr(pData.ToInt64() + (long)i * size), false);
			}
		}

		/// <summary>
		/// 最後に取得した操作履歴のnth番目(1から)のデータを格納する
		/// </summary>
		/// <param name="nth">1からはじまるインデックス番号</param>
		/// <param name="pData">操作履歴データ(DWTOEXT_OPERATION_HISTORY_DATA)の格納領域</param>
		public void GetNthHistoryData(uint nth, IntPtr pData)
		{
			// nth is 1-based. With 3 rows, 1 to 3 are valid, while 0 or 4 give DWTO_E_INVALIDARG.
			// Any call made before a GetHistory that returned rows is also rejected.
			if (this.historyTable == null || nth < 1 || nth > this.historyTable.Rows.Count)
			{
				DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
			}
			Marshal.StructureToPtr(ToHistoryData(this.historyTable.Rows[(int)nth - 1]), pData, false);
		}

		/// <summary>
		/// FILETIMEをサーバーが受け付けるUTC形式の日時文字列にする
		/// </summary>
		private static string ToUtcText(FILETIME time)
		{
			// FILETIME splits a 64-bit count of 100 ns ticks into two 32-bit halves. The low half
			// is cast to uint so a negative int is not sign-extended over the high bits: high 1
			// with low -1 gives 0x1FFFFFFFF, not -1.
			long fileTime = ((long)time.dwHighDateTime << 32) | (uint)time.dwLowDateTime;
			// The ticks are read as UTC with no local conversion, and fractional seconds are
			// dropped by the format.
			return DateTime.FromFileTimeUtc(fileTime).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 操作履歴の1行をDWTOEXT_OPERATION_HISTORY_DATAにする
		/// </summary>
		private static DWTOEXT_OPERATION_HISTORY_DATA ToHistoryData(DataRow row)
		{
			DWTOEXT_OPERATION_HISTORY_DATA data = new DWTOEXT_OPERATION_HISTORY_DATA();
			data.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_OPERATION_HISTORY_DATA));
			// The as casts turn DBNull values into null strings.
			data.name = row["childObjectName"] as string;
			// ToFileTime treats a local or unspecified DateTime as local time and converts it to
			// UTC ticks. The shift takes the high 32 bits, and the int cast below keeps the low 32
			// bits.
			long fileTime = ((DateTime)row["operatedDate"]).ToFileTime();
			data.tmOperate.dwHighDateTime = (int)(fileTime >> 32);
			data.tmOperate.dwLowDateTime = (int)fileTime;
			data.userName = row["operatorName"] as string;
			data.operation = row["eventType"] as string;
			data.client = row["clientType"] as string;
			data.id = row["childObjectId"] as string;
			data.userId = row["operatorEmailAddress"] as string;
			return data;
		}
		#endregion
	}
}
