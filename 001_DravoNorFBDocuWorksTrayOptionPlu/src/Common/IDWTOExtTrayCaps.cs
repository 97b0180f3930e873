namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOExtTrayCaps インターフェイスの宣言です。
	/// </summary>
	[Guid("AC749588-F015-4E50-90C1-FE976E28D278")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtTrayCaps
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
		/// <param name="pInfo">設定するオブジェクト</param>
		void SetInfo([In] uint /* DWORD */ nType, [In, MarshalAs(UnmanagedType.IUnknown)] object pInfo);

		/// <summary>
		/// メタデータの定義名を取得する。
		/// </summary>
		/// <param name="pName">○参照時：NULL固定</param>
		void GetMetaDataName([MarshalAs(UnmanagedType.BStr)] out string pName); /* BSTR */
	}
}
