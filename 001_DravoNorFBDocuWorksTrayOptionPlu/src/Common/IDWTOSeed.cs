namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOSeed インターフェイスの宣言です。
	/// </summary>
	[Guid("FEE4A51D-3B67-4cd8-80FB-ED3E131C5314")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOSeed
	{
		/// <summary>
		/// ゲット種別を取得する
		/// </summary>
		/// <param name="pType">種別</param>
		void GetType(out Guid pType);
	}
}
