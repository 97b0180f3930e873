/*
 * Wraps one tray item as a file object for the extension tray host. GetFileData receives a data
 * type and a pointer to a struct owned by the host. It reads that struct, fills the requested
 * members from the cached item data, icon or user info, or from the custom implementation, and
 * writes the struct back in place. Move, Duplicate and Open are delegated to the DWTOFileCustom
 * instance built from the parent tray. Opening a .xdw, .xbd or .xct file checks it out unless a
 * per-user registry value says READONLY, and a checkout first makes sure a file monitor is running
 * in the current session.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOResources;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	/// <summary>
	/// ファイル操作に対しての拡張トレイ
	/// </summary>
	[ComVisible(false)]
	[ClassInterface(ClassInterfaceType.None)]
	public class DWTOFile : IDWTOExtFile3, IDWTOExtFile2, IDWTOExtFile, IDWTOSeed, IDWTOFileInfo
    {
		#region 下位バージョン引き継ぎ
		/// <summary>
		/// ファイルを開く方法を保持するレジストリの情報
		/// </summary>
		public struct OpenFileRegisterInfo
		{
			/// <summary>
			/// ActiveXCLSID(OpenFIle方法を記録)
			/// </summary>
			public const string ASSIGN_APPKEYROOT = @"Software\DRAVONOR\DWTO\ExtTray\{659f9f83-0c2f-4656-b8da-d383189e74f7}";
			/// <summary>
			/// OpenDocuWorksFileModeキー
			/// </summary>
			public const string OPENFILEMODE_KEY = "OPEN_DOCUWORKSFILE_MODE";
			/// <summary>
			/// OpenDocuWorksFileModeチェックアウト値
			/// </summary>
			public const string CHECKOUT_VALUE = "CHECKOUT";
			/// <summary>
			/// OpenDocuWorksFileMode読み取り専用値
			/// </summary>
			public const string READONLY_VALUE = "READONLY";
			/// <summary>
			/// XDW拡張子
			/// </summary>
			public const string XDW_EXT = ".xdw";
			/// <summary>
			/// XBD拡張子
			/// </summary>
			public const string XBD_EXT = ".xbd";
			/// <summary>
			/// XCT拡張子
			/// </summary>
			public const string XCT_EXT = ".xct";
		}
		/// <summary>
		/// Cached item state. With the two-argument constructor, fileIcon and fileUser stay at
		/// their defaults, although fileIcon is looked up again on every icon request.
		/// </summary>
		DWTOEXT_FILEICON fileIcon;
		DWTOEXT_FILEDATA fileData;
		DWTOEXT_FILEUSERINFO fileUser;
		/// <summary>
		/// DWトレイごとのロックオブジェクト
		/// </summary>
		object fileLock = new object();
		/// <summary>
		/// Parent tray, which supplies the icon lookup, the cabinet ID, the folder locator and the
		/// file-operation object passed on by Move and Duplicate.
		/// </summary>
		DWTOTray tray;

		/// <summary>
		/// The document ID is the id member of the cached item data. GetDocumentID and metadata
		/// requests return it.
		/// </summary>
		private string FileID
		{
			get { return fileData.id; }
		}
		#endregion

		#region DWTOFileカスタム部
		//実装依存機能の実装部分
		DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.DWTOFileCustom customFile;
		#endregion

		#region インターフェイスメソッドの実装部分
		#region IDWTOExtFile メソッド
		/// <summary>
		/// ドキュメントに関する情報を取得する
		/// </summary>
		/// <param name="nType">情報を取得するための情報の種類を指定する</param>
		/// <param name="pData">取得した情報が返される構造体へのポインタ</param>
		/// <param name="pCallback">コールバック関数を持つIDWTOProgressオブジェクトを渡す</param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		unsafe public void GetFileData(DWTOEXT_DATATYPE nType,
			DWTOEXT_BASEDATA* pData, object pCallback)
		{
			// The lock belongs to this instance, so GetFileData, Move and Duplicate on the same
			// file object never run at the same time while the cached structs are read and
			// written.
			lock (fileLock)
			{
				try
				{
					switch (nType)
					{
						case DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_FILEDATA:
							GetFileDataInfo(pData);
							break;
						case DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_ICON:
							// The icon is looked up again by file name, replacing the stored one,
							// before the flagged members are copied.
							fileIcon = tray.FindIcon(fileData.name);
							GetFileIconInfo(pData);
							break;
						case DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_FILEUSERINFO:
							GetFileUserInfo(pData);
							break;
						case DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_THUMBIMAGE:
							GetFileThumbImage(pData, pCallback);
							break;
						case DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_PREVIEWIMAGE:
							GetFilePreviewImage(pData, pCallback);
							break;
						case DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_METADATA:
							GetFileMetaData(pData);
							break;
						default:
							// Any data type not listed here is reported to the host as not
							// implemented.
							DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_NOTIMPL);
							break;
					}
				}
				catch (COMException)
				{
					// A COMException passes through with its HRESULT unchanged, while any other
					// exception becomes DWTO_E_UNEXPECTED.
					throw;
				}
				catch (Exception)
				{
					DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_UNEXPECTED);
				}
			}
		}

		/// <summary>
		/// 作業フォルダへ移動する
		/// </summary>
		/// <param name="dstAddress">移動先のアドレスを入れたDocuWorks利用者ID(将来の機能拡張用)</param>
		/// <param name="resAddress">戻り値　移動先のアドレスを文字列で返される</param>
		/// <param name="pCallback"></param>
		public void Move(string dstAddress, out string resAddress, object pCallback)
		{
			// An empty address is rejected before the lock is taken. The custom implementation
			// receives the document ID and the tray's file-operation object, and it sets
			// resAddress.
			if (0 >= dstAddress.Length)
			{
				DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
			}

			lock (fileLock)
			{
				customFile.Move(dstAddress, this.FileID, tray.FileOperation, out resAddress, pCallback);
			}
		}
		/// <summary>
		/// 作業フォルダへ複写する
		/// </summary>
		/// <param name="dstAddress">複写先のアドレスを入れたDocuWorks利用者ID(将来の機能拡張用)</param>
		/// <param name="resAddress">戻り値　移動先のアドレスを文字列で返される</param>
		/// <param name="pCallback"></param>
		public void Duplicate(string dstAddress, out string resAddress, object pCallback)
		{
			if (0 >= dstAddress.Length)
			{
				DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
			}

			lock (fileLock)
			{
				customFile.Duplicate(dstAddress, this.FileID, tray.FileOperation, out resAddress, pCallback);
			}
		}
		#endregion//IDWTOExtFile メソッド
		#region IDWTOExtFile2 メソッド
		/// <summary>
		/// 作業フォルダへ移動する
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウのハンドル</param>
		/// <param name="dstAddress">移動先のアドレスを入れたDocuWorks利用者ID(将来の機能拡張用)</param>
		/// <param name="resAddress">戻り値　移動先のアドレスを文字列で返される</param>
		/// <param name="pCallback"></param>
		public void Move2(IntPtr hwndOwner, string dstAddress, out string resAddress, object pCallback)
		{
			// Delegates to Move, so the same empty-address check and the same lock apply.
			Move(dstAddress, out resAddress, pCallback);
		}
		/// <summary>
		/// 作業フォルダへコピーする
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウのハンドル</param>
		/// <param name="dstAddress">コピー先のアドレスを入れたDocuWorks利用者ID(将来の機能拡張用)</param>
		/// <param name="resAddress">戻り値　コピー先のアドレスを文字列で返される</param>
		/// <param name="pCallback"></param>
		public void Duplicate2(IntPtr hwndOwner, string dstAddress, out string resAddress, object pCallback)
		{
			Duplicate(dstAddress, out resAddress, pCallback);
		}
		#endregion//IDWTOExtFile2 メソッド
		#region IDWTOExtFile3 メソッド
		/// <summary>
		/// シードGUIDを取得する
		/// </summary>
		/// <param name="pType">返されるシードGUIDの格納領域</param>
		public void GetType(out Guid pType)
		{
			// Identifies this object to the host as a file seed rather than a tray or plugin seed.
			pType = DWTOPLG_SEED_ID.DWTOEXT_SEED_FILE;
		}
		/// <summary>
		/// 文書が格納されているキャビネットIDを取得する
		/// </summary>
		/// <param name="pCabinetID">キャビネットIDが格納される領域</param>
		public void GetCabinetID(out string pCabinetID)
		{
			tray.GetCabinetID(out pCabinetID);
		}
		/// <summary>
		/// 文書IDを取得する
		/// </summary>
		/// <param name="pDocumentID">文書IDが格納される領域</param>
		public void GetDocumentID(out string pDocumentID)
		{
			pDocumentID = FileID;
		}
		/// <summary>
		/// フォルダIDを取得する
		/// </summary>
		/// <param name="pFolderID">フォルダIDが格納される領域</param>
		public void GetFolderID(out string pFolderID)
		{
			string locator;
			// Takes the last '/'-separated segment of the locator and prefixes it with "vk:". For
			// example, a locator ending in "/123" gives "vk:123". If there is no '/', LastIndexOf
			// returns -1, so the whole locator is used.
			tray.GetLocator(out locator);
			//フォルダロケータの末尾の要素を取得し、
			//フォルダIDへ変換
			pFolderID = "vk:" +
				locator.Substring(locator.LastIndexOf('/') + 1);
		}
		#endregion

		/// <summary>
		/// 新規Fileオブジェクト作成
		/// </summary>
		/// <param name="tray">親トレイオブジェクト</param>
		/// <param name="data">アイテムデータ</param>
		/// <param name="icon">アイコン情報</param>
		/// <param name="userInfo">ユーザー情報</param>
		public DWTOFile(DWTOTray tray, DWTOEXT_FILEDATA data,
			DWTOEXT_FILEICON icon, DWTOEXT_FILEUSERINFO userInfo)
		{
			this.tray = tray;
			this.fileData = data;
			this.fileIcon = icon;
			this.fileUser = userInfo;
			// Each file object gets its own custom implementation, bound to the parent tray.
			this.customFile = DWTOFileCustom.Create(tray);
		}

		/// <summary>
		/// 既存ファイルオブジェクト作成
		/// </summary>
		/// <param name="tray">親トレイオブジェクト</param>
		/// <param name="fileData">アイテムデータ</param>
		public DWTOFile(DWTOTray tray, DWTOEXT_FILEDATA fileData)
		{
			this.tray = tray;
			this.fileData = fileData;
			this.customFile = DWTOFileCustom.Create(tray);
		}
		#endregion

		#region 内部処理
		/// <summary>
		/// Marshal.PtrToStructureと同様にホストの構造体を読み込む。
		/// MonoはBSTRメンバを持つ構造体をネイティブメモリから読み込めないため、メンバごとに読み込む。
		/// </summary>
		private static object PtrToHostData(IntPtr ptr, Type structureType)
		{
			// Starts from a default instance, so a string field whose native pointer is null stays
			// null.
			object data = Activator.CreateInstance(structureType);
			foreach (FieldInfo field in structureType.GetFields())
			{
				// Each field is found at its marshaled offset within the native struct, which can
				// differ from the managed layout.
				IntPtr pField = new IntPtr(ptr.ToInt64() + Marshal.OffsetOf(structureType, field.Name).ToInt64());
				if (field.FieldType != typeof(string))
				{
					field.SetValue(data, Marshal.PtrToStructure(pField, field.FieldType));
				}
				else if (Marshal.ReadIntPtr(pField) != IntPtr.Zero)
				{
					// String fields are treated as BSTR pointers and copied into managed strings.
					field.SetValue(data, Marshal.PtrToStringBSTR(Marshal.ReadIntPtr(pField)));
				}
			}
			return data;
		}

		unsafe void GetFileIconInfo(DWTOEXT_BASEDATA* pData)
		{
			//引数をアンマネージ化されたメモリに書き込む
			DWTOEXT_FILEICON data =
				(DWTOEXT_FILEICON)
				PtrToHostData(new IntPtr(pData),
				typeof(DWTOEXT_FILEICON));
			// Only members whose bits the host set in flags are filled, and the others keep the
			// values the host passed in. For example, if only DWTO_FILE_SMALL_ICONINDEX is set,
			// only iSmallIcon is copied.
			if ((data.flags & DWTO_FILEATA_ITEM.DWTO_FILE_TYPENAME) != 0)
			{
				data.typeName = fileIcon.typeName;
			}
			if ((data.flags & DWTO_FILEATA_ITEM.DWTO_FILE_LARGE_ICONINDEX) != 0)
			{
				data.iLargeIcon = fileIcon.iLargeIcon;
			}
			if ((data.flags & DWTO_FILEATA_ITEM.DWTO_FILE_SMALL_ICONINDEX) != 0)
			{
				data.iSmallIcon = fileIcon.iSmallIcon;
			}
			// fDeleteOld is false, so the host's existing string buffers in the struct are not
			// freed before they are overwritten.
			Marshal.StructureToPtr(data, new IntPtr(pData), false);
		}

		unsafe void GetFileDataInfo(DWTOEXT_BASEDATA* pData)
		{
			//引数をアンマネージ化されたメモリに書き込む
			DWTOEXT_FILEDATA data =
				(DWTOEXT_FILEDATA)
				PtrToHostData(new IntPtr(pData),
				typeof(DWTOEXT_FILEDATA));
			// The host's sz is kept and stored into the cache, because the next line replaces
			// every other member with the cached item data.
			fileData.sz = data.sz;
			data = fileData;
			Marshal.StructureToPtr(data, new IntPtr(pData), false);
		}

		unsafe void GetFileUserInfo(DWTOEXT_BASEDATA* pData)
		{
			//引数をアンマネージ化されたメモリに書き込む
			DWTOEXT_FILEUSERINFO data =
				(DWTOEXT_FILEUSERINFO)
				PtrToHostData(new IntPtr(pData),
				typeof(DWTOEXT_FILEUSERINFO));
			// Only the creating user is supplied, and the other members go back as the host sent
			// them.
			data.createUser = fileUser.createUser;
			Marshal.StructureToPtr(data, new IntPtr(pData), false);
		}

		unsafe void GetFileMetaData(DWTOEXT_BASEDATA* pData)
		{
			//引数をアンマネージ化されたメモリに書き込む
			DWTOEXT_METADATA data =
				(DWTOEXT_METADATA)
				PtrToHostData(new IntPtr(pData),
				typeof(DWTOEXT_METADATA));
			data.dataValue = FileID;
			Marshal.StructureToPtr(data, new IntPtr(pData), false);
		}

		unsafe void GetFileThumbImage(DWTOEXT_BASEDATA* pData, object pCallback)
		{
			//引数をアンマネージ化されたメモリから取得
			DWTOEXT_THUMBIMAGE data = (DWTOEXT_THUMBIMAGE)
				Marshal.PtrToStructure(new IntPtr(pData), typeof(DWTOEXT_THUMBIMAGE));
			// The requested width and height go in, and the custom implementation replaces the
			// whole struct, which is then written back.
			customFile.GetFileThumbImage(fileData, data.cx, data.cy, out data, pCallback);

			//取得結果をアンマネージ化されたメモリへ書き戻す
			Marshal.StructureToPtr(data, new IntPtr(pData), false);
		}
		unsafe void GetFilePreviewImage(DWTOEXT_BASEDATA* pData, object pCallback)
		{
			//引数をアンマネージ化されたメモリから取得
			DWTOEXT_PREVIEWIMAGE data = (DWTOEXT_PREVIEWIMAGE)
				Marshal.PtrToStructure(new IntPtr(pData), typeof(DWTOEXT_PREVIEWIMAGE));
			// The requested page number goes in, and the custom implementation fills the struct
			// that is written back.
			customFile.GetFilePreviewImage(fileData, data.nPage, out data, pCallback);

			//取得結果をアンマネージ化されたメモリへ書き戻す
			Marshal.StructureToPtr(data, new IntPtr(pData), false);
		}

		/// <summary>
		/// 編集対象ファイルを開く
		/// </summary>
		/// <param name="hwndOwner">親ウィンドウのハンドル</param>
		/// <param name="pCallback"></param>
		public void Open(IntPtr hwndOwner, object pCallback)
		{
			bool blnIsCheckOut = IsCheckOut();
			if (blnIsCheckOut && !IsFileMonitorStarted()) //チェック・アウトしているその時点でモニター未起動であればモニタープロセス起動
			{
				// The monitor executable is expected in the same folder as this assembly, and any
				// nonzero result counts as a failure to start.
				int startResult = DWTOModule.StartMonitor(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location.ToString()) + @"\dwtofilemonitorwf.exe");
				if (startResult != 0)
				{
					DWTORtlAwareMessageBox.Show(
						DWTOWFResource.ErrorStartMonitor,
						DWTOWFResource.PluginName,
						MessageBoxButtons.OK,
						MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1,
						0);
					// If the monitor cannot be started, the user sees an error and the file is
					// opened without checkout instead.
					this.customFile.OpenFile(false,this.FileID, fileData, pCallback);
				}
				else
				{
					this.customFile.OpenFile(true, FileID, fileData, pCallback);
				}
			}
			else
			{
				// Reached when the file is not a checkout, or when a monitor is already running in
				// this session.
				this.customFile.OpenFile(blnIsCheckOut, FileID, fileData, pCallback);
			}
		}
		/// <summary>
		/// ファイルモニターが起動しているか確認し返却する
		/// </summary>
		/// <returns></returns>
		public Boolean IsFileMonitorStarted()
		{
			// Only monitor processes in the caller's session count, so a monitor running in
			// another session is ignored.
			Process[] ps = Process.GetProcessesByName("dwtofilemonitorwf");
			int currentSessionID = Process.GetCurrentProcess().SessionId; //自プロセスのセッションIDを取得
			foreach (var item in ps)
			{
				if (item.SessionId == currentSessionID)
				{
					return true;
				}
			}
			// As a side effect, when no monitor is found, an open pipe server handle is closed.
			if (DWTOTray.PipeServer != System.IntPtr.Zero)
			{
				DWTOTray.ClosePipeServer(); //タスクトレイ追加の起動確認時にパイプサーバが空でなかった場合クライアントが起動していないことになるのでパイプを閉じる
			}
			return false;
		}
		/// <summary>
		/// チェックアウトかどうかの判定。
		/// </summary>
		/// <returns></returns>
		private bool IsCheckOut()
		{
			// Takes the text after the last '.'. For example, "report.XDW" gives "XDW", then
			// ".XDW", which matches after lowercasing. If there is no '.', LastIndexOf returns -1
			// and the whole name is taken.
			string strExt = fileData.name.Substring(fileData.name.LastIndexOf(".") + 1, fileData.name.Length - fileData.name.LastIndexOf(".") - 1);
			strExt = "." + strExt;

			if (strExt.ToLower() == OpenFileRegisterInfo.XDW_EXT.ToLower() ||
				strExt.ToLower() == OpenFileRegisterInfo.XBD_EXT.ToLower() ||
				strExt.ToLower() == OpenFileRegisterInfo.XCT_EXT.ToLower())
			{
				//レジストリ値が無かったり、READONLYが指定されてるならチェックアウトしない。
				try
				{
					// A missing key, a missing or empty value, or any exception while reading all
					// leave the result as checkout.
					using (RegistryKey key = Registry.CurrentUser.OpenSubKey(OpenFileRegisterInfo.ASSIGN_APPKEYROOT))
					{
						if (key != null)
						{
							string openMode = (string)key.GetValue(OpenFileRegisterInfo.OPENFILEMODE_KEY,
								string.Empty);
							key.Close();
							if (!string.IsNullOrEmpty(openMode))
							{
								// Only the exact, case-sensitive value READONLY turns checkout
								// off.
								if (openMode == OpenFileRegisterInfo.READONLY_VALUE)
								{
									return false;
								}
							}
						}
					}
				}
				catch
				{ }

				return true;
			}
			else
			{
				// Files with any other extension always open without checkout.
				return false;
			}
		}
		#endregion
	}
}
