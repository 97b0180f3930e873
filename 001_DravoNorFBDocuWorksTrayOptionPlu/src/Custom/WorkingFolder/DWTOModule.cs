/*
 * Exposes the working-folder plugin to the host as a COM object and forwards most hooks to a
 * DWTOModuleCustom created in the constructor. The stored fileOperation is null until SetUtil
 * supplies it, and GetTray and SelectTray pass it on as it stands. GetTray returns a tray that is
 * either newly built, unwrapped from a seed object, or loaded from persisted data. SetLocale sets
 * the thread culture and LocaleLanguage from a short list of languages. The static StartMonitor
 * starts the monitor process and waits on a named event; CloseMonitor tells it to stop through the
 * pipe DWTOTray holds. The registration functions write and remove the plugin's registry entry.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
	#region using
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Threading;
	using Microsoft.Win32;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
	#endregion

	/// <summary>
	/// ワーキングフォルダトレイ処理（パブリック非同期）専用プラグインモジュール
	/// </summary>
	[Guid("659F9F83-0C2F-4656-B8DA-D383189E74F7"), ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class DWTOModule : IDWTOExtModule
							, IDWTOExtLocale
							, IDWTOExtModuleCaps
							, IDWTOExtCreateWizard
							, IDWTOExtPluginMenu
							, IDWTOExtTrayUpdater
	{
		/// <summary>
		/// 既定の言語
		/// </summary>
		private const string DWTOPLGWF_DEFAULT_LANG = "en-US";

		#region アセンブリ情報取得プロパティ
		/// <summary>
		/// アセンブリ情報取得プロパティ
		/// </summary>
		private static string AssemblyDescription
		{
			get
			{
				// Reads this assembly's description attribute; an assembly without one yields an
				// empty string, and that is what gets registered as ModuleName.
				object[] objAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

				if (objAttributes.Length == 0)
				{
					return string.Empty;
				}
				else
				{
					return ((AssemblyDescriptionAttribute)objAttributes[0]).Description;
				}
			}
		}
		#endregion

		#region メンバ変数
		/// <summary>
		/// Filer内コールバック用オブジェクト
		/// </summary>
		private IDWTOFileOperation fileOperation;

		/// <summary>
		/// プラグイン固有の処理を担当するオブジェクト
		/// </summary>
		private DWTOModuleCustom customModule;
		#endregion

		#region トレイオブジェクト情報交換
		/// <summary>
		/// トレイオブジェクト情報交換
		/// </summary>
		/// <param name="pvObj">トレイオブジェクト</param>
		/// <param name="ppvObj">IDWTOCreate、IDWTOAccess、IDWTOFileトレイオブジェクト</param>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
		public void GetTray(object pvObj, out IntPtr ppvObj)
		{
			// ppvObj stays IntPtr.Zero unless a tray is built.
			ppvObj = IntPtr.Zero;

			if (pvObj == null)
			{
				// A null object asks for a fresh tray that uses the current fileOperation.
				var tray = new DWTOTray(this.fileOperation);
				ppvObj = Marshal.GetComInterfaceForObject(tray, typeof(IDWTOExtTray2));
			}
			else
			{
				try
				{
					DWTOTray tray = null;
					try
					{
						// An object that is already one of this plugin's seeds is cast back to
						// DWTOTray; otherwise the cast throws and the object is tried as persisted
						// data instead.
						tray = (DWTOTray)(IDWTOSeed)pvObj;
					}
					catch (InvalidCastException)
					{
						try
						{
							tray = new DWTOTray(this.fileOperation);
							var ds = (IDWTOPersistData)pvObj;
							// Load restores the tray's saved settings; an object that implements
							// neither interface ends in an invalid-argument error.
							tray.Load(ds);
						}
						catch (InvalidCastException)
						{
							DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
						}
					}

					if (tray != null)
					{
						ppvObj = Marshal.GetComInterfaceForObject(tray, typeof(IDWTOExtTray2));
					}
				}
				catch (COMException)
				{
					// COM errors, including those raised above, pass out unchanged; any other
					// failure, such as one inside Load, becomes an unexpected-error code.
					throw;
				}
				catch
				{
					DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_UNEXPECTED);
				}
			}
		}
		#endregion

		#region プロパティ

		/// <summary>
		/// 宣言したTrayLanguageのプロパティ
		/// </summary>
		public static string TrayLanguage { get; private set; }

		#endregion

		#region IDWTOExtLocale メソッド

		/// <summary>
		/// 使用言語設定のフック
		/// </summary>
		/// <param name="pLocale">ISO 639-1 Language Codeで示される言語設定</param>
		public void SetLocale(string pLocale)
		{
			// TraysideEXELanguageを指定
			TrayLanguage = pLocale;

			// Matching ignores case, but the culture is built from the list entry, so ja-jp
			// selects ja-JP; TrayLanguage keeps the string exactly as passed.
			foreach (string language in permittedLanguages)
			{
				if (string.Compare(language, pLocale, true, CultureInfo.InvariantCulture) == 0)
				{
					if (language == "zh-CHT")
					{
						// zh-CHT is mapped to the zh-HK culture, and LocaleLanguage gets zh-HK as
						// well.
						Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-HK");
						Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-HK");
					}
					else
					{
						Thread.CurrentThread.CurrentCulture = new CultureInfo(language);
						Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
					}

					if (language == "zh-CHT")
					{
						localeLanguage = "zh-HK";
					}
					else
					{
						localeLanguage = language;
					}
					return;
				}
			}
			
			// 対応外の言語の場合は既定の言語とする
			Thread.CurrentThread.CurrentCulture = new CultureInfo(DWTOPLGWF_DEFAULT_LANG);
			// Any other locale, such as fr-FR, falls back to en-US.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(DWTOPLGWF_DEFAULT_LANG);
			localeLanguage = DWTOPLGWF_DEFAULT_LANG;
		}
		#endregion

		#region IDWTOExtModuleCaps メソッド

		/// <summary>
		/// プラグイン機能取得のフック
		/// </summary>
		/// <param name="nType">機能タイプ</param>
		/// <param name="pnCaps">プラグインの機能フラグ</param>
		public void GetCaps(uint nType, out uint pnCaps)
		{
			// Capabilities are decided entirely by DWTOModuleCustom.
			this.customModule.GetCaps(nType, out pnCaps);
		}

		#endregion

		#region IDWTOExtModule メソッド

		/// <summary>
		/// ユーティリティ情報交換のフック
		/// </summary>
		/// <param name="nType">ユーティリティタイプ</param>
		/// <param name="pUtil">ユーティリティオブジェクトへの参照</param>
		public void SetUtil(uint nType, object pUtil)
		{
			// A null utility is rejected before the type switch.
			if (pUtil == null)
			{
				DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
			}

			try
			{
				switch (nType)
				{
					case (uint)DWTO_UTILTYPE.DWTO_UTIL_FILEOPERATION:			// ファイルオペレーションユーティリティセット
						// Kept for GetTray and SelectTray, which pass it into new trays and into
						// the creation dialog.
						this.fileOperation = (IDWTOFileOperation)pUtil;
						break;

					case (uint)DWTO_UTILTYPE.DWTO_UTIL_TRAYOPTIONINFO:			// トレイオプション情報ユーティリティセット
						// Tray option info is stored statically on DWTOModuleCustom, not on this
						// instance.
						DWTOModuleCustom.SetTrayOptionInfo((IDWTOTrayOptionInfo)pUtil);
						break;

					default:
						// Unknown utility types are rejected as not implemented, and the
						// COMException catch below lets that code through; a pUtil of the wrong
						// interface becomes invalid-argument instead.
						DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_NOTIMPL);
						break;
				}
			}
			catch (InvalidCastException)
			{
				DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
			}
			catch (COMException)
			{
				throw;
			}
		}
		#endregion

		#region プラグイン名と概要説明取得フック
		/// <summary>
		/// プラグイン名と概要説明取得のフック
		/// </summary>
		/// <param name="pName">プラグイン名</param>
		/// <param name="pExplanation">概要説明</param>
		public void GetPluginName(out string pName, out string pExplanation)
		{
			DWTOModuleCustom.GetPluginName(out pName, out pExplanation);
		}
		#endregion

		#region トレイ設定ページ情報取得フック
		/// <summary>
		/// トレイ設定ページ情報取得のフック
		/// </summary>
		/// <param name="pOperationInfo">トレイ設定ページに表示する、操作説明</param>
		/// <param name="pNotes">トレイ設定ページに表示する、注釈</param>
		public void GetPluginPageInfo(out string pOperationInfo, out string pNotes)
		{
			DWTOModuleCustom.GetPluginPageInfo(out pOperationInfo, out pNotes);
		}
		#endregion

		#region トレイ設定画面表示フック
		/// <summary>
		/// 「作成」ダイアログ起動のフック
		/// トレイの「新規作成」メニュー後に動作する
		/// </summary>
		/// <param name="hwndOwner">オーナーウィンドウのハンドル</param>
		/// <param name="pData">バインド構造体へのポインタ等が渡される</param>
		/// <param name="pAddress">アドレス文字列</param>
		public void SelectTray(IntPtr hwndOwner, object pData, out string pAddress)
		{
			if (pData == null)
			{
				DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
			}

			// The current fileOperation is handed to the creation dialog along with the owner
			// window.
			DWTOModuleCustom.SelectTray(hwndOwner, pData, out pAddress,this.fileOperation);
		}
		#endregion

		#region ヘルプ表示フック
		/// <summary>
		/// ヘルプ表示のフック
		/// </summary>
		/// <param name="hwndOwner">オーナーウィンドウのハンドル</param>
		public void ShowHelp(IntPtr hwndOwner)
		{
			// hwndOwner is not passed on.
			this.customModule.ShowHelp();
		}
		#endregion

		#region 表示名取得フック
		/// <summary>
		/// 表示名取得のフック
		/// </summary>
		/// <param name="pName">メニューやDialogで表示する名称</param>
		public void GetName(out string pName)
		{
			DWTOModuleCustom.GetName(out pName);
		}
		#endregion

		#region Menuの実行フック
		/// <summary>
		/// Menuの実行のフック
		/// </summary>
		/// <param name="hwndOwner">オーナーウィンドウのハンドル</param>
		public void DoMenu(IntPtr hwndOwner)
		{
			this.customModule.DoMenu(hwndOwner);
		}
		#endregion

		#region IDWTOExtTrayUpdater メソッド
		/// <summary>
		/// トレイ情報更新通知を受ける為の情報登録フック
		/// </summary>
		/// <param name="pListener">Traysideへのトレイ情報更新通知インターフェース</param>
		/// <param name="nInterval">更新間隔（ミリ秒）</param>
		public void RegisterListener(object pListener, uint nInterval)
		{
			// nInterval is unsigned, so this rejects only 0.
			if (pListener == null || nInterval <= 0)
			{
				DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
			}
			this.customModule.RegisterListener(pListener, nInterval);
		}

		/// <summary>
		/// トレイ情報更新通知を受ける為の情報登録解除フック
		/// </summary>
		/// <param name="pListener">Traysideへのトレイ情報更新通知インターフェース</param>
		public void UnregisterListener(object pListener)
		{
			if (pListener == null)
			{
				DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_INVALIDARG);
			}
			this.customModule.UnregisterListener(pListener);
		}
		#endregion

		#region 指定した方法でトレイ情報更新を開始/終了するフック
		/// <summary>
		/// 指定した方法でトレイ情報更新を開始/終了するフック
		/// </summary>
		public void StartUpdate()
		{
			this.customModule.StartUpdate();
		}

		/// <summary>
		/// 指定した方法でトレイ情報更新を開始/終了するフック
		/// </summary>
		public void StopUpdate()
		{
			this.customModule.StopUpdate();
		}
		#endregion
	
		#region DWTOModuleコンストラクタ
		/// <summary>
		/// DWTOModuleコンストラクタ
		/// </summary>
		public DWTOModule()
		{
			// Each module instance owns its own custom module, and the capability, help, menu and
			// update hooks go to it.
			this.customModule = new DWTOModuleCustom();
		}
		#endregion

		#region Monitorの起動
		/// <summary>
		/// Monitorの起動
		/// </summary>
		/// <param name="path">Monitorのパス</param>
		/// <returns>戻り値</returns>
		public static int StartMonitor(string path)
		{
			// Every failure, including a failed launch, is returned as an HRESULT rather than
			// thrown.
			try
			{
				//Monitorのイベント名を作成する。（モニター側と同じであれば良い）
				string strName = System.Environment.UserName + "-ReadyEventObjtray";

				//セキュリティ属性(SECURITY_ATTRIBUTES)の初期化
				NativeMethods.SECURITY_ATTRIBUTES lpEventAttributes = new NativeMethods.SECURITY_ATTRIBUTES();
				// The event name is built from the user name and passed to the monitor as a quoted
				// argument; the event is created manual-reset and unsignalled.
				lpEventAttributes.nLength = Marshal.SizeOf(lpEventAttributes);
				lpEventAttributes.lpSecurityDescriptor = IntPtr.Zero;
				lpEventAttributes.bInheritHandle = true;

				//Monitorの起動用イベントを先に作る
				IntPtr readyHandle = NativeMethods.CreateEvent(lpEventAttributes, true, false, strName);

				//Monitorの起動
				ProcessStartInfo ps = new ProcessStartInfo() { WindowStyle = ProcessWindowStyle.Normal, FileName = path, Arguments = string.Format("\"{0}\"", strName) };
				// The event exists before the monitor starts, so a signal sent right at startup is
				// not lost; the process handle is released at once while the monitor keeps
				// running.
				using (Process.Start(ps))
				{
				}

				// Monitor起動待ち（最大5秒）
				uint waitResult = NativeMethods.WaitForSingleObject(readyHandle, 5000);
				// The handle is closed whatever the wait returned.
				NativeMethods.CloseHandle(readyHandle);
				// Zero means the event was signalled within 5000 ms; a timeout or a failed wait
				// both return the timeout code.
				if (waitResult != 0)
				{
					return DWTOError.DWTO_E_TIMEOUT; // タイムアウト
				}
			}
			catch (Exception ex)
			{
				return Marshal.GetHRForException(ex);
			}
			return 0;
		}
		#endregion

		#region Monitorの終了
		/// <summary>
		/// Monitorの終了
		/// </summary>
		/// <returns>戻り値</returns>
		public static int CloseMonitor()
		{
			// With no pipe open there is nothing to tell the monitor, and the call succeeds.
			if (DWTOTray.PipeServer != System.IntPtr.Zero)
			{
				PIPEDATA pd = new PIPEDATA();
				pd.uSize = (uint)Marshal.SizeOf(typeof(PIPEDATA));

				// ファイルオプションの設定・プロセスを閉じる
				pd.fMask = 0x20;
				pd.uStatus = 0;

				int nBytesWritten = 0;

				//構造体のサイズを計算する
				int sizeData = Marshal.SizeOf(pd);

				//アンマネージド領域によるメモリを確保する
				IntPtr ptr = Marshal.AllocHGlobal(sizeData);

				//構造体の初期化を行う領域を作る
				Marshal.StructureToPtr(pd, ptr, false);

				//送信するデータ領域を作る
				byte[] data = new byte[sizeData];

				//アンマネージド領域の構造体を領域に書き込む
				Marshal.Copy(ptr, data, 0, data.Length);
				Marshal.FreeHGlobal(ptr);

				if (NativeMethods.WriteFile(DWTOTray.PipeServer, data, (uint)Marshal.SizeOf(pd), out nBytesWritten, System.IntPtr.Zero) == false)
				{
					// ClosePipeServer is called on both the failure path and the success path
					// below.
					DWTOTray.ClosePipeServer();
					return DWTOError.DWTO_E_WRITE_FAULT;
				}
				DWTOTray.ClosePipeServer();
			}
			return 0;
		}
		#endregion

		/// <summary>
		/// プラグインのトレイ起動言語の定数
		/// </summary>
		private static readonly string[] permittedLanguages = new string[]{   "ja-JP",        //日本語
																			 "en-US",        //英語
																			 "ko-KR",        //韓国語
																			 "zh-CHT" };     //繁体字(中国)

		/// <summary>
		/// Set by SetLocale and also writable through LocaleLanguage; empty until one of them runs.
		/// </summary>
		private static string localeLanguage = string.Empty;

		/// <summary>
		/// ロケールの言語を管理する
		/// </summary>
		public static string LocaleLanguage
		{
			get
			{
				return localeLanguage;
			}
			set
			{
				localeLanguage = value;
			}
		}

		#region regster
		/// <summary>
		/// ComRegisterFunction
		/// </summary>
		/// <param name="t">タイプ</param>
		[ComRegisterFunction]
		private static void ComRegisterServer(Type t)
		{
			// Registration runs for every registered type in the assembly, so only this class
			// writes the key.
			if (t != typeof(DWTOModule))
			{
				return;
			}

			// レジストリキーの作成
			using( var key = Registry.LocalMachine.CreateSubKey(DWTORegisterInfo.subKey) )
			{
				// DLLパス
				key.SetValue(null, Assembly.GetExecutingAssembly().Location);

				// アセンブリの説明文を登録
				key.SetValue("ModuleName", AssemblyDescription);

				// バージョン
				var verInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
				// Uses the DLL's file version resource.
				key.SetValue("Version", verInfo.FileVersion);

				// プラグイン読み込み可否フラグ
				key.SetValue("Disable", 0);		// 1にすると「無し」として読まれるので0

				key.Close();
			}
		}
		#endregion

		#region unregister
		/// <summary>
		/// ComUnregisterFunction
		/// </summary>
		/// <param name="t">タイプ</param>
		[ComUnregisterFunction]
		private static void ComUnregisterServer(Type t)
		{
			if (t != typeof(DWTOModule))
			{
				return;
			}
			// レジストリキーの削除
			using( var key = Registry.LocalMachine.CreateSubKey(DWTORegisterInfo.subKey) )
			{
				// The values are removed one by one before the subkey itself is deleted.
				key.DeleteValue("ModuleName");
				key.DeleteValue("Version");
				key.DeleteValue("Disable");
				key.Close();
				// キーの消去
				Registry.LocalMachine.DeleteSubKey( DWTORegisterInfo.subKey );
			}
		}
		#endregion
		
		#region デストラクタ
		/// <summary>
		/// デストラクタ
		/// </summary>
		~DWTOModule()
		{
			try
			{
				// Ends every push subscription through the shared DWTOPushOperation instance when
				// this module is collected; any other exception is ignored as well.
				DWTOPushOperation.GetInstance().PushAllUnsubscribeClose();
			}
			catch (COMException)
			{
				// Not raised: an exception on the finalizer thread would end the host process.
			}
			catch
			{
			}
		}
		#endregion
	}
}
