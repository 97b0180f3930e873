namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// IDWTOPersistData インターフェイスの宣言です。
	/// </summary>
	[Guid("BB25FB1D-9E8F-43fe-A51A-92FCD134ACA3")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]	/* COM オブジェクト属性 */
	[ComImport]	/* 外部 COM の使用 */
	public interface IDWTOPersistData
	{
		/// <summary>
		/// プラグイン固有データを追加する
		/// </summary>
		/// <param name="name">プラグイン固有データの名前</param>
		/// <param name="data">追加するデータ</param>
		void AddData([In, MarshalAs(UnmanagedType.LPWStr)] string name, [In] object /* VARIANT */ data);

		/// <summary>
		/// プラグイン固有データの件数を取得する
		/// </summary>
		/// <param name="pCount">○返却データ：プラグイン固有データの件数</param>
		void GetDataCount(out uint /* DWORD */ pCount);

		/// <summary>
		/// n 番目のプラグイン固有データを取得する
		/// </summary>
		/// <param name="index">データの位置 [ index = 0 ～ GetDataCount の返却値まで ]</param>
		/// <param name="pName">○参照時：NULL固定</param>
		/// <param name="pData">○参照時：NULL固定</param>
		void GetData([In] uint /* DWORD */ index, [MarshalAs(UnmanagedType.BStr)] out string pName, out object /* VARIANT */ pData);

		/// <summary>
		/// n 番目のプラグイン固有データを削除する
		/// </summary>
		/// <param name="index">データの位置 [ index = 0 ～ GetDataCount の返却値まで ]</param>
		void DeleteData([In] uint /* DWORD */ index);

		/// <summary>
		/// n 番目のプラグイン固有データを上書きする
		/// </summary>
		/// <param name="index">データの位置 [ index = 0 ～ GetDataCount の返却値まで ]</param>
		/// <param name="data">設定するデータ</param>
		void SetData([In] uint /* DWORD */ index, [In] object /* VARIANT */ data);
	}
}
