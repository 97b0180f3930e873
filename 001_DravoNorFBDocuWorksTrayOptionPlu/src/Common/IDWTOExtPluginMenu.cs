namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOExtPluginMenu インターフェイスの宣言です。
	/// </summary>
	[Guid("6057E287-C0EC-4cbb-8B46-AE8E68E6EB15")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtPluginMenu
	{
		/// <summary>
		/// プラグインメニューの名前を取得します。
		/// </summary>
		/// <param name="pName">○参照時：NULL固定</param>
		void GetName([MarshalAs(UnmanagedType.BStr)] out string pName); /* BSTR */

		/// <summary>
		/// プラグインメニューの動作です。
		/// </summary>
		/// <param name="hwndOwner">自分のオーナーウィンドウハンドル</param>
		void DoMenu([In] IntPtr hwndOwner); /* HWND */
	}
}
