namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	/// <summary>
	/// IDWTOFileInfo インターフェイスの宣言です。
	/// </summary>
	internal interface IDWTOFileInfo
	{
		/// <summary>
		/// キャビネットのオブジェクトIDを取得する。
		/// </summary>
		/// <param name="pCabinetID">キャビネットのオブジェクトID</param>
		void GetCabinetID(out string pCabinetID);

		/// <summary>
		/// 文書のオブジェクトIDを取得する。
		/// </summary>
		/// <param name="pDocumentID">文書のオブジェクトID</param>
		void GetDocumentID(out string pDocumentID);

		/// <summary>
		/// ファイル格納フォルダのオブジェクトIDを取得する。
		/// </summary>
		/// <param name="pFolderID">ファイル格納フォルダのオブジェクトID</param>
		void GetFolderID(out string pFolderID);
	}
}
