namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOExtTrayGadgetMenu インターフェイスの宣言です。
	/// </summary>
	[Guid("240AEA40-872B-49BA-B9E5-CBC0540EBB8F")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtTrayGadgetMenu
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
