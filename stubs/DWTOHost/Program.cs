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
		private const string Usage = "usage: DWTOHost setup --server URL --polling URL | unregister | caps"
			+ " | create TRAYFILE | help | menu | watch TRAYFILE SECONDS   [--locale ja-JP]";

		/// <summary>
		/// Listener interval the host asks for when the module has none of its own (ms).
		/// </summary>
		private const uint HostInterval = 60000;

		/// <summary>
		/// The installer's settings key of the plug-in.
		/// </summary>
		private static readonly string settingsKey = @"SOFTWARE\DRAVONOR\DWTO\ExtTray\" + typeof(DWTOModule).GUID.ToString("B").ToUpperInvariant();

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
