namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOTrayOptionInfo インターフェイスの宣言です。
	/// </summary>
	[Guid("AE1B4639-2790-4041-A9A9-6AD5E741429F")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	[ComImport]	/* 外部 COM の使用 */
	public interface IDWTOTrayOptionInfo
	{
		/// <summary>
		/// 実装している TrayOption の SPIバージョンを取得するメソッドです。
		/// </summary>
		/// <param name="pVersion">実装している TrayOption の SPIバージョン</param>
		void GetSpiVersion(out uint /* DWORD */ pVersion);

		/// <summary>
		/// ログフォルダパスを取得するメソッドです。
		/// </summary>
		/// <param name="pLogFolderPath">ログフォルダパス</param>
		void GetLogFolderPath([MarshalAs(UnmanagedType.BStr)] out string pLogFolderPath);

		/// <summary>
		/// キャッシュフォルダパスを取得するメソッドです。
		/// </summary>
		/// <param name="pCacheFolderPath">キャッシュフォルダパス</param>
		void GetCacheFolderPath([MarshalAs(UnmanagedType.BStr)] out string pCacheFolderPath);
	}
}
