namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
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

		#region ファイル操作
		/// <summary>
		/// トレイのファイルを列挙する。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="ppEnum">ファイルシードの列挙</param>
		/// <param name="pCallback">コールバック</param>
		void EnumSeeds([In] IntPtr hwndOwner, out IDWTOEnumSeed ppEnum, [In, MarshalAs(UnmanagedType.IUnknown)] object pCallback);

		/// <summary>
		/// ローカルファイルをトレイに追加する。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="srcPath">ローカルファイルのパス</param>
		/// <param name="bMove">追加後に元ファイルを削除するかどうか</param>
		/// <param name="ppvObj">追加したファイルのシード(IDWTOSeed)</param>
		/// <param name="pCallback">コールバック</param>
		void AddFile([In] IntPtr hwndOwner, [In, MarshalAs(UnmanagedType.BStr)] string srcPath, [In, MarshalAs(UnmanagedType.Bool)] bool bMove, out IntPtr ppvObj, [In, MarshalAs(UnmanagedType.IUnknown)] object pCallback);

		/// <summary>
		/// 他のトレイのファイルシードをこのトレイへ移動する。
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウハンドル</param>
		/// <param name="pSeed">移動元のファイルシード</param>
		/// <param name="ppvObj">移動後のファイルのシード(IDWTOSeed)</param>
		/// <param name="pCallback">コールバック</param>
		void MoveSeed([In] IntPtr hwndOwner, [In, MarshalAs(UnmanagedType.IUnknown)] object pSeed, out IntPtr ppvObj, [In, MarshalAs(UnmanagedType.IUnknown)] object pCallback);
		#endregion

		#region 変更通知
		/// <summary>
		/// トレイのウィンドウへの変更通知を開始する。
		/// </summary>
		/// <param name="hwndTray">トレイのウィンドウハンドル</param>
		void StartNotify([In] IntPtr hwndTray);

		/// <summary>
		/// 変更通知を停止する。
		/// </summary>
		void StopNotify();

		/// <summary>
		/// 更新が届いたか(読むと戻る)と最後のポーリングエラーコードを取得する。
		/// </summary>
		/// <param name="pUpdated">更新が届いたか</param>
		/// <param name="pErrorCode">最後のポーリングエラーコード</param>
		void GetNotifyStatus([MarshalAs(UnmanagedType.Bool)] out bool pUpdated, out int pErrorCode);
		#endregion
	}
}
