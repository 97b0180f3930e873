namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
	#region using
	using System;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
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
			pLocator = this.urlInfo.Server + "/" + this.urlInfo.CabinetID + "/" +
				folderID.Substring(folderID.LastIndexOf(':') + 1);
		}
		#endregion
	}
}
