namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// ゲッド情報監視プラグインのリスナインターフェイスの宣言です。
	/// </summary>
	[Guid("330699DB-4E6C-4b15-BCC7-CB2914D2D4E7")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	[ComImport]	/* 外部 COM の使用 */
	public interface IDWTOTrayListener
	{
		/// <summary>
		/// 定期的に呼出されます。
		/// </summary>
		void NotifyUpdate();

		/// <summary>
		/// Trayを取得するメソッドです。
		/// </summary>
		/// <param name="ppTray">トレイ</param>
		void GetTray(out IntPtr ppTray);
	}
}
