// Stand-in for the tray host program: creates the plug-in (DWTOModule), hands it the host's
// utilities and runs one job per command through the plug-in's COM interfaces, printing what came back.
namespace DWTOHost
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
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
			+ " | history TRAYFILE [--from DATE] [--to DATE] [--max N]"
			+ " | list TRAYFILE | add TRAYFILE LOCALFILE [--move] | copy TRAYFILE NAME DIR | move TRAYFILE NAME DIR"
			+ " | transfer SRCTRAYFILE NAME DSTTRAYFILE | thumb TRAYFILE NAME OUT.bmp [CX CY] | preview TRAYFILE NAME PAGE OUT.bmp"
			+ " | open TRAYFILE NAME"
			+ " | notify TRAYFILE SECONDS   [--locale ja-JP]";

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
					case "list":
						return List();
					case "add":
						return Add();
					case "copy":
					case "move":
						return CopyOut(args[0] == "move");
					case "transfer":
						return Transfer();
					case "thumb":
					case "preview":
						return ImageOut(args[0] == "preview");
					case "open":
						return Open();
					case "notify":
						return Notify();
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
			catch (ArgumentException ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 2;
			}
			finally
			{
				// The host releases the plug-in before it exits: its finalizers sign out while the process still runs.
				trayModule = null;
				GC.Collect();
				GC.WaitForPendingFinalizers();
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
					Console.WriteLine(@"HKLM\{0}", HostKey);
					Console.WriteLine("  HelpFilePath = {0}", key.GetValue("HelpFilePath"));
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
			// The host shows the tray's files first, which signs in to its cabinet.
			Console.WriteLine("files: {0}", EnumFiles(trayObject).Count);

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
					long time = Marshal.ReadInt64(pData, Marshal.OffsetOf(typeof(DWTOEXT_OPERATION_HISTORY_DATA), "tmOperate").ToInt32());
					Console.WriteLine("{0}\t{1:yyyy-MM-dd HH:mm:ss}\t{2}\t{3}\t{4}", HistoryField(pData, "name"), DateTime.FromFileTime(time),
						HistoryField(pData, "userName"), HistoryField(pData, "operation"), HistoryField(pData, "client"));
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
		/// A BSTR field of a DWTOEXT_OPERATION_HISTORY_DATA, read by offset (Mono's PtrToStructure cannot read BSTR fields).
		/// </summary>
		private static string HistoryField(IntPtr pData, string name)
		{
			return Marshal.PtrToStringBSTR(Marshal.ReadIntPtr(pData, Marshal.OffsetOf(typeof(DWTOEXT_OPERATION_HISTORY_DATA), name).ToInt32()));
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

		#region tray and file jobs
		/// <summary>
		/// Job 9: the tray's files, each with its file data, creator and icon type name.
		/// </summary>
		private static int List()
		{
			int count = 0;
			foreach (IDWTOExtFile file in EnumFiles(OpenTray(Argument(1))))
			{
				PrintFile(file);
				count++;
			}
			Console.WriteLine("files: {0}", count);
			return 0;
		}

		/// <summary>
		/// Job 13: uploads a local file into the tray (--move deletes the local file afterwards).
		/// </summary>
		private static int Add()
		{
			IntPtr seed;
			OpenTray(Argument(1)).AddFile(IntPtr.Zero, Path.GetFullPath(Argument(2)), Array.IndexOf(arguments, "--move") > 0, out seed, new HostCallback());
			PrintFile((IDWTOExtFile)SeedObject(seed));
			Console.WriteLine("local file {0}", File.Exists(Argument(2)) ? "kept" : "deleted");
			return 0;
		}

		/// <summary>
		/// Job 12: drags a file out of the tray into a folder, as a copy (Duplicate) or moved (Move).
		/// </summary>
		private static int CopyOut(bool move)
		{
			IDWTOExtFile file = FindFile(OpenTray(Argument(1)), Argument(2));
			string destination = Path.Combine(Path.GetFullPath(Argument(3)), Argument(2));
			string result;
			if (move)
			{
				file.Move(destination, out result, new HostCallback());
			}
			else
			{
				file.Duplicate(destination, out result, new HostCallback());
			}
			Console.WriteLine("{0}: {1}", move ? "moved to" : "copied to", result);
			return 0;
		}

		/// <summary>
		/// Job 14: moves a file of one tray into another tray on the server.
		/// </summary>
		private static int Transfer()
		{
			DWTOModule module = trayModule = CreateModule();
			IDWTOExtFile file = FindFile(OpenTray(module, Argument(1)), Argument(2));
			IntPtr seed;
			OpenTray(module, Argument(3)).MoveSeed(IntPtr.Zero, file, out seed, new HostCallback());
			PrintFile((IDWTOExtFile)SeedObject(seed));
			return 0;
		}

		/// <summary>
		/// Job 11: a file's thumbnail (cached by the plug-in) or one page's preview, written as a .bmp file.
		/// </summary>
		private static int ImageOut(bool preview)
		{
			IDWTOExtFile file = FindFile(OpenTray(Argument(1)), Argument(2));
			string output;
			IntPtr dib;
			if (preview)
			{
				DWTOEXT_PREVIEWIMAGE data = new DWTOEXT_PREVIEWIMAGE();
				data.nPage = uint.Parse(Argument(3), CultureInfo.InvariantCulture);
				data = GetData(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_PREVIEWIMAGE, data);
				output = Argument(4);
				dib = data.hDib;
			}
			else
			{
				DWTOEXT_THUMBIMAGE data = new DWTOEXT_THUMBIMAGE();
				bool size = arguments.Length > 5 && !arguments[4].StartsWith("--", StringComparison.Ordinal);
				data.cx = size ? int.Parse(Argument(4), CultureInfo.InvariantCulture) : 96;
				data.cy = size ? int.Parse(Argument(5), CultureInfo.InvariantCulture) : 96;
				data = GetData(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_THUMBIMAGE, data);
				output = Argument(3);
				dib = data.hDib;
			}
			if (dib == IntPtr.Zero)
			{
				Console.WriteLine("no image");
				return 1;
			}
			// A packed DIB: BITMAPINFOHEADER (biSize, biWidth, biHeight, ..., biSizeImage at 20) and the pixels.
			int headerSize = Marshal.ReadInt32(dib);
			byte[] bits = new byte[headerSize + Marshal.ReadInt32(dib, 20)];
			Marshal.Copy(dib, bits, 0, bits.Length);
			Marshal.FreeHGlobal(dib);
			using (BinaryWriter writer = new BinaryWriter(File.Create(output)))
			{
				writer.Write((byte)'B');
				writer.Write((byte)'M');
				writer.Write(14 + bits.Length);
				writer.Write(0);
				writer.Write(14 + headerSize);
				writer.Write(bits);
			}
			Console.WriteLine("{0}: {1} x {2} DIB written to {3}", preview ? "preview" : "thumbnail", BitConverter.ToInt32(bits, 4), BitConverter.ToInt32(bits, 8), output);
			return 0;
		}

		/// <summary>
		/// Job 15: opens a file read-only or checked out, as the settings' open mode says.
		/// </summary>
		private static int Open()
		{
			IDWTOExtFile file = FindFile(OpenTray(Argument(1)), Argument(2));
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DWTOFile.OpenFileRegisterInfo.ASSIGN_APPKEYROOT))
			{
				Console.WriteLine("open mode: {0}", key == null ? "(not set)" : key.GetValue(DWTOFile.OpenFileRegisterInfo.OPENFILEMODE_KEY, "(not set)"));
			}
			((IDWTOExtFile3)file).Open(IntPtr.Zero, new HostCallback());
			Console.WriteLine("opened");
			return 0;
		}

		/// <summary>
		/// The module stays loaded while its trays and files are used, as in the host (its finalizer closes the monitor and signs out).
		/// </summary>
		private static DWTOModule trayModule;

		private static IDWTOExtTray2 OpenTray(string trayFile)
		{
			trayModule = CreateModule();
			return OpenTray(trayModule, trayFile);
		}

		/// <summary>
		/// GetTray from the tray file's persisted data.
		/// </summary>
		private static IDWTOExtTray2 OpenTray(DWTOModule module, string trayFile)
		{
			IntPtr tray;
			((IDWTOExtModule)module).GetTray(TrayFile.Load(trayFile), out tray);
			return (IDWTOExtTray2)SeedObject(tray);
		}

		private static object SeedObject(IntPtr seed)
		{
			object value = Marshal.GetObjectForIUnknown(seed);
			Marshal.Release(seed);
			return value;
		}

		/// <summary>
		/// The tray's file seeds, through its enumerator's Next until it hands back no seed.
		/// </summary>
		private static List<IDWTOExtFile> EnumFiles(IDWTOExtTray2 tray)
		{
			IDWTOEnumSeed seeds;
			tray.EnumSeeds(IntPtr.Zero, out seeds, new HostCallback());
			List<IDWTOExtFile> files = new List<IDWTOExtFile>();
			IntPtr seed;
			for (seeds.Next(out seed); seed != IntPtr.Zero; seeds.Next(out seed))
			{
				files.Add((IDWTOExtFile)SeedObject(seed));
			}
			return files;
		}

		private static IDWTOExtFile FindFile(IDWTOExtTray2 tray, string name)
		{
			foreach (IDWTOExtFile file in EnumFiles(tray))
			{
				if (GetData(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_FILEDATA, new DWTOEXT_FILEDATA()).name == name)
				{
					return file;
				}
			}
			throw new ArgumentException("no file named " + name);
		}

		private static void PrintFile(IDWTOExtFile file)
		{
			DWTOEXT_FILEDATA data = GetData(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_FILEDATA, new DWTOEXT_FILEDATA());
			DWTOEXT_FILEUSERINFO user = GetData(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_FILEUSERINFO, new DWTOEXT_FILEUSERINFO());
			DWTOEXT_FILEICON icon = new DWTOEXT_FILEICON();
			icon.flags = DWTO_FILEATA_ITEM.DWTO_FILE_TYPENAME;
			icon = GetData(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_ICON, icon);
			Console.WriteLine("{0}\t{1} bytes\tid {2}\tby {3}\tcreated {4:yyyy-MM-dd HH:mm:ss}\tmodified {5:yyyy-MM-dd HH:mm:ss}\ttype {6}",
				data.name, ((long)data.szHigh << 32) | data.szLow, data.id, user.createUser, ToDateTime(data.tmCreate), ToDateTime(data.tmLastWrite), icon.typeName);
		}

		/// <summary>
		/// GetFileData into host memory holding the structure (sz and the fields the host fills in).
		/// </summary>
		private static unsafe T GetData<T>(IDWTOExtFile file, DWTOEXT_DATATYPE type, T data) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			IntPtr memory = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.StructureToPtr(data, memory, false);
				Marshal.WriteInt32(memory, size);
				file.GetFileData(type, (DWTOEXT_BASEDATA*)memory, null);
				data = (T)ReadStructure(memory, typeof(T));
				Marshal.DestroyStructure(memory, typeof(T));
				return data;
			}
			finally
			{
				Marshal.FreeHGlobal(memory);
			}
		}

		/// <summary>
		/// Marshal.PtrToStructure member by member: Mono cannot read a structure's BSTR members from native memory.
		/// </summary>
		private static object ReadStructure(IntPtr memory, Type type)
		{
			object data = Activator.CreateInstance(type);
			foreach (FieldInfo field in type.GetFields())
			{
				IntPtr member = new IntPtr(memory.ToInt64() + Marshal.OffsetOf(type, field.Name).ToInt64());
				if (field.FieldType != typeof(string))
				{
					field.SetValue(data, Marshal.PtrToStructure(member, field.FieldType));
				}
				else if (Marshal.ReadIntPtr(member) != IntPtr.Zero)
				{
					field.SetValue(data, Marshal.PtrToStringBSTR(Marshal.ReadIntPtr(member)));
				}
			}
			return data;
		}

		private static DateTime ToDateTime(System.Runtime.InteropServices.FILETIME time)
		{
			return DateTime.FromFileTime(((long)time.dwHighDateTime << 32) | (uint)time.dwLowDateTime);
		}
		#endregion

		#region notify
		/// <summary>
		/// Seconds between two reads of the tray's update flag and error code.
		/// </summary>
		private const int NotifyReadSeconds = 5;

		/// <summary>
		/// Change notification for a tray window of the host's own (its process id stands for the window handle).
		/// </summary>
		private static int Notify()
		{
			IDWTOExtTray2 tray = OpenTray(Argument(1));
			int seconds = int.Parse(Argument(2), CultureInfo.InvariantCulture);
			IntPtr window = new IntPtr(System.Diagnostics.Process.GetCurrentProcess().Id);
			tray.StartNotify(window);
			Console.WriteLine("notification started for window 0x{0:X}, {1} s", window.ToInt64(), seconds);
			for (int waited = 0; waited < seconds; waited += NotifyReadSeconds)
			{
				Thread.Sleep(Math.Min(NotifyReadSeconds, seconds - waited) * 1000);
				bool updated;
				int errorCode;
				tray.GetNotifyStatus(out updated, out errorCode);
				Console.WriteLine("{0:HH:mm:ss} updated: {1}, error code: 0x{2:X8}", DateTime.Now, updated, errorCode);
			}
			tray.StopNotify();
			Console.WriteLine("notification stopped");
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
