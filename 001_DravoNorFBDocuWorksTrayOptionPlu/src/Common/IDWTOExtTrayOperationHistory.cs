namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOExtTrayOperationHistory インターフェイスの宣言です。
	/// </summary>
	[Guid("51FFD3AB-9CAF-41be-AD7F-B05CAD244BF7")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtTrayOperationHistory
	{
		/// <summary>
		/// 操作履歴ウィンドウを開きます。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		void OpenHistoryWindow([In] IntPtr hwndOwner); /* HWND */

		/// <summary>
		/// 条件を指定して操作履歴を取得します。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="pCondition">操作履歴の抽出条件(DWTOEXT_OPERATIONHISTORYINFO)</param>
		/// <param name="pResult">[in/out]操作履歴情報格納領域(DWTOEXT_OPERATIONHISTORYDATA)</param>
		void GetHistory([In] IntPtr hwndOwner, [In] IntPtr pCondition, [In, Out] IntPtr pResult);

		/// <summary>
		/// NTH番目の操作履歴の保存データを取得する。
		/// </summary>
		/// <param name="nth">1からはじまるインデックス番号</param>
		/// <param name="pData">[in/out]操作履歴保存データ(DWTOEXT_OPERATIONHISTORYDATA)</param>
		void GetNthHistoryData([In] uint nth, [In, Out] IntPtr pData);

		/// <summary>
		/// 操作履歴ウィンドウを閉じます。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		void CloseHistoryWindow([In] IntPtr hwndOwner);

		/// <summary>
		/// ヘルプを開きます。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		void ShowHistoryWindowHelp([In] IntPtr hwndOwner);
	}
}
