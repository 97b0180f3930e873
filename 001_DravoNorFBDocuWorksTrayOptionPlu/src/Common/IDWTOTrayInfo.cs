namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOTrayInfo インターフェイスの宣言です。
	/// </summary>
	[Guid("1AFCBBD9-12CC-4414-A7EF-9C4CDC0F1336")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(false)]	/* COM オブジェクト属性 */
	internal interface IDWTOTrayInfo
	{
		/// <summary>
		/// キャビネットのオブジェクトIDを取得する。
		/// </summary>
		/// <param name="pCabinetID">キャビネットのオブジェクトID</param>
		void GetCabinetID(out string pCabinetID);
	}
}
