namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOExtModuleCaps インターフェイスの宣言です。
	/// </summary>
	[Guid("22700587-154E-4788-9A05-B48747CA5459")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtModuleCaps
	{
		/// <summary>
		/// サポートしている機能を取得する。
		/// </summary>
		/// <param name="nType">DWTO_PLUGIN_GETCAPS_xxx ・・・</param>
		/// <param name="pnCaps">○参照時：NULL固定</param>
		void GetCaps([In] uint /* DWORD */ nType, out uint /* DWORD */ pnCaps);

		/// <summary>
		/// ユーティリティクラスのオブジェクトを設定する。
		/// </summary>
		/// <param name="nType">DWTO_PLUGIN_GETCAPS_xxx ・・・</param>
		/// <param name="pUtil">設定するオブジェクト</param>
		void SetUtil([In] uint /* DWORD */ nType, [In, MarshalAs(UnmanagedType.IUnknown)] object pUtil);
	}
}
