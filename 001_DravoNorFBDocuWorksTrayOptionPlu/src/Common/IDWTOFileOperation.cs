namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOFileOperation インターフェイスの宣言です。
	/// </summary>
	/// <remarks>DWTO側で実装</remarks>
	[Guid("043B1014-E817-4616-A75C-AFB2B9C2C2B5")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	[ComImport]	/* 外部 COM の使用 */
	public interface IDWTOFileOperation
	{
		/// <summary>
		/// 枝番の桁数と区切り文字を取得する。
		/// </summary>
		/// <param name="pNumber">枝番の桁数</param>
		/// <param name="pSeparator">区切り文字</param>
		void GetBranchNumber(out uint /* DWORD */ pNumber, [MarshalAs(UnmanagedType.BStr)] out string pSeparator);

		/// <summary>
		/// 重複しないファイル名を取得する。
		/// </summary>
		/// <param name="fileName">元のファイル名(フルパス)</param>
		/// <param name="pUniqFileName">重複しないファイル名(フルパス)</param>
		void GetUniqFileName([In, MarshalAs(UnmanagedType.BStr)] string fileName, [MarshalAs(UnmanagedType.BStr)] out string pUniqFileName);
	}
}
