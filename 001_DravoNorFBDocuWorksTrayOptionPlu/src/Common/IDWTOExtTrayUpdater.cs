namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	
	/// <summary>
	/// IDWTOExtTrayUpdater インターフェイスの宣言です。
	/// </summary>
	[Guid("FDF4C351-9A4A-4926-AFEC-7739855A3DF5")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	public interface IDWTOExtTrayUpdater
	{
		/// <summary>
		/// リスナーを登録する。
		/// </summary>
		/// <param name="pListener">更新リスナー</param>
		/// <param name="nInterval">更新イベントを呼び出す間隔(ミリ秒単位)</param>
		[SecurityPermission(SecurityAction.LinkDemand,UnmanagedCode=true)]
		void RegisterListener([In, MarshalAs(UnmanagedType.IUnknown)] object pListener, uint /* DWORD */ nInterval);

		/// <summary>
		/// リスナーの登録を解除する。
		/// </summary>
		/// <param name="pListener">更新リスナー</param>
		[SecurityPermission(SecurityAction.LinkDemand,UnmanagedCode=true)]
		void UnregisterListener([In, MarshalAs(UnmanagedType.IUnknown)] object pListener);

		/// <summary>
		/// 登録したリスナーのメソッドの実行を開始する。
		/// </summary>
		void StartUpdate();

		/// <summary>
		/// 登録したリスナーのメソッドの実行を中止する。
		/// </summary>
		void StopUpdate();
	}
}
