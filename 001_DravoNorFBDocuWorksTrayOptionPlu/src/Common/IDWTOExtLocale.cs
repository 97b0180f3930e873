namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOExtLocale インターフェイスの宣言です。
	/// </summary>
	[Guid("D3398720-3048-481C-A897-6224127719AF")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtLocale
	{
		/// <summary>
		/// ロケール情報を設定します。
		/// </summary>
		/// <param name="pLocale">ロケールの内容</param>
		void SetLocale([In, MarshalAs(UnmanagedType.LPWStr)] string pLocale);
	}
}
