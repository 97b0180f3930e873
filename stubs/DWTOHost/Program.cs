// Stand-in for the tray host program: creates the plug-in (DWTOModule), hands it the host's
// utilities and runs one job per command through the plug-in's COM interfaces, printing what came back.
namespace DWTOHost
{
	using System;
	using System.Globalization;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;

	internal static class Program
	{
		private const string Usage = "usage: DWTOHost setup --server URL --polling URL [--help FILE] | unregister | caps"
			+ " | create TRAYFILE | help | menu | watch TRAYFILE SECONDS"
			+ " | history TRAYFILE [--from DATE] [--to DATE] [--max N]   [--locale ja-JP]";

		/// <summary>
		/// Listener interval the host asks for when the module has none of its own (ms).
		/// </summary>
		private const uint HostInterval = 60000;

		/// <summary>
		/// The installer's settings key of the plug-in.
		/// </summary>
		private static readonly string settingsKey = @"SOFTWARE\DRAVONOR\DWTO\ExtTray\" + typeof(DWTOModule).GUID.ToString("B").ToUpperInvariant();

		/// <summary>
		/// The host's own install key, where it keeps its help file.
		/// </summary>
		private const string HostKey = @"SOFTWARE\DRAVONOR\DWTO";

		private static string[] arguments;

		/// <summary>
		/// The module's capabilities (GetCaps PLUGINCAPS), read when the module is created.
		/// </summary>
		private static uint caps;

		[STAThread]
		private static int Main(string[] args)
		{
			arguments = args;
			try
			{
				switch (args.Length > 0 ? args[0] : string.Empty)
				{
					case "setup":
						return Setup();
					case "unregister":
						return Unregister();
					case "caps":
						return Caps();
					case "create":
						return Create();
					case "help":
						return Help();
					case "menu":
						return Menu();
					case "watch":
						return Watch();
					case "history":
						return History();
					default:
						Console.Error.WriteLine(Usage);
						return 2;
				}
			}
			catch (COMException ex)
			{
				Console.WriteLine("failed: HRESULT 0x{0:X8} {1}", ex.ErrorCode, ex.Message);
				return 1;
			}
			catch (TargetInvocationException ex)
			{
				Console.WriteLine("failed: {0}", ex.InnerException.Message);
				return 1;
			}
		}

		#region commands
		private static int Setup()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(settingsKey))
			{
				key.SetValue("SERVER", Option("--server", null));
				key.SetValue("POLLING_SERVER", Option("--polling", null));
			}
			string help = Option("--help", string.Empty);
			if (help.Length > 0)
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(HostKey))
				{
					key.SetValue("HelpFilePath", System.IO.Path.GetFullPath(help));
				}
			}
			CallRegistration(typeof(ComRegisterFunctionAttribute));
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(settingsKey))
			{
				Console.WriteLine(@"HKLM\{0}", settingsKey);
				foreach (string name in key.GetValueNames())
				{
					Console.WriteLine("  {0} = {1}", name.Length == 0 ? "(default)" : name, key.GetValue(name));
				}
			}
			return 0;
		}

		private static int Unregister()
		{
			CallRegistration(typeof(ComUnregisterFunctionAttribute));
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(settingsKey))
			{
				Console.WriteLine(@"HKLM\{0}: {1}", settingsKey, key == null ? "removed" : "still there");
			}
			return 0;
		}

		private static int Caps()
		{
			DWTOModule module = CreateModule();
			uint interval;
			((IDWTOExtModuleCaps)module).GetCaps((uint)DWTOEXT_CAPSTYPE.DWTOEXT_CAPSTYPE_INTERVALMODULE, out interval);
			Console.WriteLine("caps: 0x{0:X8} ({1})", caps, (DWTOEXT_PLUGIN_CAPS)caps);
			Console.WriteLine("interval: {0} s", interval);
			return 0;
		}

		private static int Create()
		{
			string path = Argument(1);
			DWTOModule module = CreateModule();
			IDWTOExtCreateWizard wizard = module;
			string name, explanation, operationInfo, notes, address;
			wizard.GetPluginName(out name, out explanation);
			Console.WriteLine("name: {0}\nexplanation: {1}", name, explanation);
			wizard.GetPluginPageInfo(out operationInfo, out notes);
			Console.WriteLine("operation: {0}\nnotes: {1}", operationInfo, notes);
			TrayFile data = new TrayFile();
			wizard.SelectTray(IntPtr.Zero, data, out address);
			data.Save(path);
			Console.WriteLine("address: {0}\ntray file: {1}", address, path);
			return 0;
		}

		private static int Help()
		{
			((IDWTOExtCreateWizard)CreateModule()).ShowHelp(IntPtr.Zero);
			Console.WriteLine("ShowHelp: done");
			return 0;
		}

		private static int Menu()
		{
			IDWTOExtPluginMenu menu = CreateModule();
			string name;
			menu.GetName(out name);
			Console.WriteLine("menu: {0}", name);
			menu.DoMenu(IntPtr.Zero);
			// The settings dialog runs on the plug-in's own thread: wait for it to open and close.
			for (int i = 0; i < 300 && Application.OpenForms.Count == 0; i++)
			{
				Thread.Sleep(100);
			}
			while (Application.OpenForms.Count > 0)
			{
				Thread.Sleep(200);
			}
			Console.WriteLine("settings dialog closed");
			return 0;
		}

		private static int Watch()
		{
			TrayFile data = TrayFile.Load(Argument(1));
			int seconds = int.Parse(Argument(2), CultureInfo.InvariantCulture);
			DWTOModule module = CreateModule();
			IntPtr tray;
			((IDWTOExtModule)module).GetTray(data, out tray);
			IDWTOExtTray2 trayObject = (IDWTOExtTray2)Marshal.GetObjectForIUnknown(tray);
			string cabinet, locator;
			trayObject.GetCabinetID(out cabinet);
			trayObject.GetLocator(out locator);
			Console.WriteLine("tray: cabinet {0}, folder {1}", cabinet, locator);

			uint interval = HostInterval;
			if ((caps & (uint)DWTOEXT_PLUGIN_CAPS.DWTOEXT_CAPS_INTERVALMODULE) != 0)
			{
				((IDWTOExtModuleCaps)module).GetCaps((uint)DWTOEXT_CAPSTYPE.DWTOEXT_CAPSTYPE_INTERVALMODULE, out interval);
				interval *= 1000;
			}
			IDWTOExtTrayUpdater updater = module;
			HostTrayListener listener = new HostTrayListener(tray);
			updater.RegisterListener(listener, interval);
			updater.StartUpdate();
			Console.WriteLine("watching for {0} s", seconds);
			Thread.Sleep(seconds * 1000);
			updater.StopUpdate();
			updater.UnregisterListener(listener);
			Marshal.Release(tray);
			Console.WriteLine("updates: {0}", listener.Updates);
			return 0;
		}
		#endregion

		#region history
		/// <summary>
		/// Job 17: the operation history of the tray's folder, as the host's history window reads it.
		/// </summary>
		private static int History()
		{
			TrayFile data = TrayFile.Load(Argument(1));
			IntPtr tray;
			((IDWTOExtModule)CreateModule()).GetTray(data, out tray);
			IDWTOExtTrayOperationHistory2 history = (IDWTOExtTrayOperationHistory2)Marshal.GetObjectForIUnknown(tray);
			DWTOEXT_OPERATION_HISTORY_CONDITION condition = new DWTOEXT_OPERATION_HISTORY_CONDITION();
			condition.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_OPERATION_HISTORY_CONDITION));
			condition.maxCount = uint.Parse(Option("--max", "100"), CultureInfo.InvariantCulture);
			condition.tmFromDate = ToFileTime(DateOption("--from", DateTime.MinValue));
			condition.tmToDate = ToFileTime(DateOption("--to", DateTime.MaxValue));
			IntPtr pCondition = Marshal.AllocHGlobal(Marshal.SizeOf(condition));
			IntPtr pResult = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DWTOEXT_OPERATION_HISTORY_GET_RESULT)));
			IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DWTOEXT_OPERATION_HISTORY_DATA)));
			try
			{
				Marshal.StructureToPtr(condition, pCondition, false);
				history.OpenHistoryWindow(new IntPtr(1));
				history.GetHistory(IntPtr.Zero, pCondition, pResult);
				DWTOEXT_OPERATION_HISTORY_GET_RESULT result = (DWTOEXT_OPERATION_HISTORY_GET_RESULT)Marshal.PtrToStructure(pResult, typeof(DWTOEXT_OPERATION_HISTORY_GET_RESULT));
				for (uint nth = 1; nth <= result.count; nth++)
				{
					history.GetNthHistoryData(nth, pData);
					DWTOEXT_OPERATION_HISTORY_DATA entry = (DWTOEXT_OPERATION_HISTORY_DATA)Marshal.PtrToStructure(pData, typeof(DWTOEXT_OPERATION_HISTORY_DATA));
					Marshal.DestroyStructure(pData, typeof(DWTOEXT_OPERATION_HISTORY_DATA));
					long time = ((long)entry.tmOperate.dwHighDateTime << 32) | (uint)entry.tmOperate.dwLowDateTime;
					Console.WriteLine("{0}\t{1:yyyy-MM-dd HH:mm:ss}\t{2}\t{3}\t{4}", entry.name, DateTime.FromFileTime(time), entry.userName, entry.operation, entry.client);
				}
				Console.WriteLine("entries: {0}{1}", result.count, result.exceeded ? " (more exceeded --max)" : string.Empty);
				history.CloseHistoryWindow(new IntPtr(1));
			}
			finally
			{
				Marshal.FreeHGlobal(pCondition);
				Marshal.FreeHGlobal(pResult);
				Marshal.FreeHGlobal(pData);
				Marshal.Release(tray);
			}
			return 0;
		}

		/// <summary>
		/// The option's date (local time), or the default when it is not given.
		/// </summary>
		private static DateTime DateOption(string name, DateTime defaultValue)
		{
			string text = Option(name, string.Empty);
			return text.Length == 0 ? defaultValue : DateTime.Parse(text, CultureInfo.InvariantCulture);
		}

		private static System.Runtime.InteropServices.FILETIME ToFileTime(DateTime time)
		{
			long value = time == DateTime.MinValue ? 0 : time == DateTime.MaxValue ? DateTime.MaxValue.ToFileTimeUtc() : time.ToFileTime();
			System.Runtime.InteropServices.FILETIME fileTime;
			fileTime.dwHighDateTime = (int)(value >> 32);
			fileTime.dwLowDateTime = (int)value;
			return fileTime;
		}
		#endregion

		#region host
		/// <summary>
		/// Creates the module and hands it what the host hands every module: locale, utilities; reads its caps.
		/// </summary>
		private static DWTOModule CreateModule()
		{
			DWTOModule module = new DWTOModule();
			((IDWTOExtLocale)module).SetLocale(Option("--locale", CultureInfo.CurrentUICulture.Name));
			IDWTOExtModuleCaps moduleCaps = module;
			moduleCaps.SetUtil((uint)DWTO_UTILTYPE.DWTO_UTIL_FILEOPERATION, new HostFileOperation());
			moduleCaps.SetUtil((uint)DWTO_UTILTYPE.DWTO_UTIL_TRAYOPTIONINFO, new HostTrayOptionInfo());
			moduleCaps.GetCaps((uint)DWTOEXT_CAPSTYPE.DWTOEXT_CAPSTYPE_PLUGINCAPS, out caps);
			return module;
		}

		/// <summary>
		/// Calls the module's registration method marked with the attribute, as regasm does.
		/// </summary>
		private static void CallRegistration(Type attribute)
		{
			foreach (MethodInfo method in typeof(DWTOModule).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (method.IsDefined(attribute, false))
				{
					method.Invoke(null, new object[] { typeof(DWTOModule) });
					Console.WriteLine("{0}: done", method.Name);
				}
			}
		}

		private static string Argument(int index)
		{
			if (arguments.Length <= index || arguments[index].StartsWith("--", StringComparison.Ordinal))
			{
				throw new ArgumentException(Usage);
			}
			return arguments[index];
		}

		private static string Option(string name, string defaultValue)
		{
			int index = Array.IndexOf(arguments, name);
			if (index < 0)
			{
				if (defaultValue == null)
				{
					throw new ArgumentException(Usage);
				}
				return defaultValue;
			}
			return Argument(index + 1);
		}
		#endregion
	}
}
