/*
 * Base for the server-specific half of file handling. Subclasses implement moving, duplicating,
 * opening, and thumbnail or preview rendering for one file, identified by its file ID and file
 * data. Create is the only factory and returns a DWTOFileCustomWF bound to the given tray.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom
{
	#region using
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;
	#endregion

	/// <summary>
	/// ファイル処理の実装依存部分の基底クラス
	/// </summary>
	public abstract class DWTOFileCustom
	{
		/// <summary>
		/// トレイに対応するファイル処理の実装依存部分を作成する
		/// </summary>
		/// <param name="tray">親トレイオブジェクト</param>
		/// <returns>ファイル処理の実装依存部分</returns>
		public static DWTOFileCustom Create(DWTOTray tray)
		{
			// No other implementation can be chosen here, so adding one means changing this
			// method.
			return new DWTOFileCustomWF(tray);
		}

		/// <summary>
		/// 指定のファイルを指定のアドレスへ移動する
		/// </summary>
		public abstract void Move(string dstAddress, string fileID, IDWTOFileOperation fileOperation, out string resAddress, object pCallback);

		/// <summary>
		/// 指定のファイルを指定のアドレスへ複製する
		/// </summary>
		public abstract void Duplicate(string dstAddress, string fileID, IDWTOFileOperation fileOperation, out string resAddress, object pCallback);

		/// <summary>
		/// ファイルを開く
		/// </summary>
		public abstract void OpenFile(bool checkout, string fileID, DWTOEXT_FILEDATA fileData, object pCallback);

		/// <summary>
		/// サムネイル画像を取得する
		/// </summary>
		public abstract void GetFileThumbImage(DWTOEXT_FILEDATA fileData, int cx, int cy, out DWTOEXT_THUMBIMAGE thumb, object pCallback);

		/// <summary>
		/// プレビュー画像を取得する
		/// </summary>
		public abstract void GetFilePreviewImage(DWTOEXT_FILEDATA fileData, uint nPage, out DWTOEXT_PREVIEWIMAGE preview, object pCallback);
	}
}
