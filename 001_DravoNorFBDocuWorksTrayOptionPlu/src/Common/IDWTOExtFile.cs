namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	
	/// <summary>
	/// IDWTOExtFile インターフェイスの宣言です。
	/// </summary>
	[Guid("710505D8-9038-4434-A36D-9F74E57D49D9")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtFile
	{
		/// <summary>
		/// ドキュメントに関する情報を取得する。
		/// </summary>
		/// <param name="nType">情報の種類</param>
		/// <param name="pData">取得した情報が返される構造体へのポインタ</param>
		/// <param name="pCallback">コールバック</param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		unsafe void GetFileData([In] DWTOEXT_DATATYPE nType, [In] DWTOEXT_BASEDATA* pData, [In, MarshalAs(UnmanagedType.IUnknown)] object pCallback);

		/// <summary>
		/// ファイルを移動する。
		/// </summary>
		/// <param name="dstAddress">移動先のアドレス</param>
		/// <param name="resAddress">移動後のアドレス</param>
		/// <param name="pCallback">コールバック</param>
		void Move([In, MarshalAs(UnmanagedType.BStr)] string dstAddress, [MarshalAs(UnmanagedType.BStr)] out string resAddress, [In, MarshalAs(UnmanagedType.IUnknown)] object pCallback);

		/// <summary>
		/// ファイルを複写する。
		/// </summary>
		/// <param name="dstAddress">複写先のアドレス</param>
		/// <param name="resAddress">複写後のアドレス</param>
		/// <param name="pCallback">コールバック</param>
		void Duplicate([In, MarshalAs(UnmanagedType.BStr)] string dstAddress, [MarshalAs(UnmanagedType.BStr)] out string resAddress, [In, MarshalAs(UnmanagedType.IUnknown)] object pCallback);
	}
}
