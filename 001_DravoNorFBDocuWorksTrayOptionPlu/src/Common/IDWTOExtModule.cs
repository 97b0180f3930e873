namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	
	/// <summary>
	/// IDWTOExtModule インターフェイスの宣言です。
	/// </summary>
	[Guid("CD874DAF-9150-4f9b-A5E3-D527956E7290")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtModule
	{
		/// <summary>
		/// ユーティリティクラスのインスタンスを取り出します。
		/// </summary>
		/// <param name="pvObj">取り出したいユーティリティクラスの種類に応じた型のオブジェクト</param>
		/// <param name="ppvObj">○参照時：NULL固定</param>
		[SecurityPermission(SecurityAction.LinkDemand,UnmanagedCode=true)]
		void GetTray([In, MarshalAs(UnmanagedType.IUnknown)] object pvObj, out IntPtr ppvObj);
	}
}
