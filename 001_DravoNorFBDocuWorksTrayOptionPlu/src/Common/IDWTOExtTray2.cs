namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOExtTray2 インターフェイスの宣言です。
	/// </summary>
	[Guid("86A17422-EFBD-4AF4-8D56-A61B730E6B76")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtTray2
	{
		/// <summary>
		/// トレイのキャビネットIDを取得する。
		/// </summary>
		/// <param name="pCabinetID">キャビネットID</param>
		void GetCabinetID([MarshalAs(UnmanagedType.BStr)] out string pCabinetID);

		/// <summary>
		/// トレイのフォルダロケータを取得する。
		/// </summary>
		/// <param name="pLocator">フォルダロケータ</param>
		void GetLocator([MarshalAs(UnmanagedType.BStr)] out string pLocator);
	}
}
