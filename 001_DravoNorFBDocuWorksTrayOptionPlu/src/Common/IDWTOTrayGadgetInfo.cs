namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// ゲッドプラグインの情報取得インターフェイスの宣言です。
	/// </summary>
	[Guid("8D94D950-07DE-4F5F-B4DA-A980DAFFAEA0")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	[ComImport]	/* 外部 COM の使用 */
	public interface IDWTOTrayGadgetInfo
	{
		/// <summary>
		/// トレイの基本情報を取得するメソッドです。
		/// </summary>
		/// <param name="pData">[IN/OUT] トレイの基本情報</param>
		void GetTrayData([In, Out] ref DWTOEXT_TRAYDATA pData);
	}
}
