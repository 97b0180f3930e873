namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOExtFile2 インターフェイスの宣言です。
	/// </summary>
	[Guid("C643C3FA-9F37-46D5-90D8-8485163D2A14")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtFile2
	{
		/// <summary>
		/// 親ウィンドウを指定してファイルを移動する。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="dstAddress">移動先のアドレス</param>
		/// <param name="resAddress">移動後のアドレス</param>
		/// <param name="pCallback">コールバック</param>
		void Move2([In] IntPtr hwndOwner, [In, MarshalAs(UnmanagedType.BStr)] string dstAddress, [MarshalAs(UnmanagedType.BStr)] out string resAddress, [In, MarshalAs(UnmanagedType.IUnknown)] object pCallback);

		/// <summary>
		/// 親ウィンドウを指定してファイルを複写する。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="dstAddress">複写先のアドレス</param>
		/// <param name="resAddress">複写後のアドレス</param>
		/// <param name="pCallback">コールバック</param>
		void Duplicate2([In] IntPtr hwndOwner, [In, MarshalAs(UnmanagedType.BStr)] string dstAddress, [MarshalAs(UnmanagedType.BStr)] out string resAddress, [In, MarshalAs(UnmanagedType.IUnknown)] object pCallback);
	}
}
