namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOExtFile3 インターフェイスの宣言です。
	/// </summary>
	[Guid("3B1C8554-B2D7-4CCD-8FC7-A5534026B77C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtFile3
	{
		/// <summary>
		/// シード種別を取得する。
		/// </summary>
		/// <param name="pType">種別</param>
		void GetType(out Guid pType);

		/// <summary>
		/// 文書が格納されているキャビネットIDを取得する。
		/// </summary>
		/// <param name="pCabinetID">キャビネットID</param>
		void GetCabinetID([MarshalAs(UnmanagedType.BStr)] out string pCabinetID);

		/// <summary>
		/// 文書IDを取得する。
		/// </summary>
		/// <param name="pDocumentID">文書ID</param>
		void GetDocumentID([MarshalAs(UnmanagedType.BStr)] out string pDocumentID);

		/// <summary>
		/// フォルダIDを取得する。
		/// </summary>
		/// <param name="pFolderID">フォルダID</param>
		void GetFolderID([MarshalAs(UnmanagedType.BStr)] out string pFolderID);

		/// <summary>
		/// 文書を開く。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="pCallback">コールバック</param>
		void Open([In] IntPtr hwndOwner, [In, MarshalAs(UnmanagedType.IUnknown)] object pCallback);
	}
}
