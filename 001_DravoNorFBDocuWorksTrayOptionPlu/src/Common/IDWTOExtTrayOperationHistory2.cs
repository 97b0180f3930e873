namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOExtTrayOperationHistory2 インターフェイスの宣言です。
	/// </summary>
	[Guid("DB961BC0-649A-4A93-BF36-1A8DF32915A7")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtTrayOperationHistory2 : IDWTOExtTrayOperationHistory
	{
		/// <summary>
		/// 操作履歴ウィンドウを開きます。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		new void OpenHistoryWindow([In] IntPtr hwndOwner); /* HWND */

		/// <summary>
		/// 条件を指定して操作履歴を取得します。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="pCondition">操作履歴の抽出条件(DWTOEXT_OPERATIONHISTORYINFO)</param>
		/// <param name="pResult">[in/out]操作履歴情報格納領域(DWTOEXT_OPERATIONHISTORYDATA)</param>
		new void GetHistory([In] IntPtr hwndOwner, [In] IntPtr pCondition, [In, Out] IntPtr pResult);

		/// <summary>
		/// NTH番目の操作履歴の保存データを取得する。
		/// </summary>
		/// <param name="nth">1からはじまるインデックス番号</param>
		/// <param name="pData">[in/out]操作履歴保存データ(DWTOEXT_OPERATIONHISTORYDATA)</param>
		new void GetNthHistoryData([In] uint nth, [In, Out] IntPtr pData);

		/// <summary>
		/// 操作履歴ウィンドウを閉じます。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		new void CloseHistoryWindow([In] IntPtr hwndOwner);

		/// <summary>
		/// ヘルプを開きます。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		new void ShowHistoryWindowHelp([In] IntPtr hwndOwner);

		/// <summary>
		/// 呼び出し履歴を取得する ( Data 完全取得 )。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="pCondition">操作履歴の抽出条件(DWTOEXT_OPERATIONHISTORYINFO)</param>
		/// <param name="pData">[in/out]操作履歴情報格納領域(DWTOEXT_OPERATIONHISTORYDATA)</param>
		/// <param name="pResult">[in/out]操作履歴情報格納領域(DWTOEXT_OPERATIONHISTORYDATA)</param>
		void GetHistoryWithData([In] IntPtr hwndOwner, [In] IntPtr pCondition, [In] IntPtr pData, [In, Out] IntPtr pResult);
	}
}
