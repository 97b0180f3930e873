using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;
using DWTOServer;
using wfolderCommunicationModel;
using Xunit;

namespace DWTO.Tests.Host
{
	/// <summary>
	/// Jobs 8 and 9 as the host reaches them: a tray from the persisted data that SelectTray stores, and
	/// the updater watching that tray's folder on the server stand-in (in-process, free loopback port).
	/// </summary>
	public class TrayUpdaterTests : IDisposable
	{
		private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "dwto-host-" + Guid.NewGuid().ToString("N"));
		private readonly ServerHost host;
		private readonly string cabinet;
		private readonly StoreObject folder;
		/// <summary>One module, as in the host: a finalized module signs out of every cabinet.</summary>
		private static readonly DWTOModule module = new DWTOModule();

		/// <summary>The host's tray window: hands back its tray and counts the updater's passes and the updates.</summary>
		private class Listener : IDWTOTrayListener
		{
			public IntPtr Tray;
			public int Passes;
			public int Updates;

			public void NotifyUpdate() { Interlocked.Increment(ref Updates); }
			public void GetTray(out IntPtr ppTray) { Interlocked.Increment(ref Passes); Marshal.AddRef(Tray); ppTray = Tray; }
		}

		public TrayUpdaterTests()
		{
			host = ServerHost.Start(0, dataFolder, new Dictionary<string, string> { { "alice", "secret" } });
			cabinet = host.Store.Cabinets()[0].Key;
			StoreObject drawer = host.Store.Children("alice", cabinet, true, false).Single(o => o.Name == "Drawer");
			folder = host.Store.CreateFolder("alice", drawer.Id, "Inbox", new Store.Client());
		}

		public void Dispose()
		{
			host.Stop();
			Directory.Delete(dataFolder, true);
		}

		/// <summary>The data SelectTray stores for the folder, under the same names.</summary>
		private PersistData SelectedTrayData()
		{
			var data = new PersistData();
			data.AddData("ServerURL", host.BaseUrl);
			data.AddData("CabinetID", cabinet);
			data.AddData("FolderID", folder.Id);
			data.AddData("TRAY_REAL_ADDRESS", host.BaseUrl + "/view/" + cabinet + "/" + folder.Id);
			return data;
		}

		private IntPtr GetTray(object data)
		{
			IntPtr tray;
			((IDWTOExtModule)module).GetTray(data, out tray);
			return tray;
		}

		private StoreObject AddFile(string name)
		{
			string temp = host.Store.TempPath();
			File.WriteAllText(temp, name);
			return host.Store.Upload("alice", folder.Id, name, null, 0, temp, 1, new Store.Client());
		}

		/// <summary>A new updater thread makes its first pass at once.</summary>
		private static void RestartUpdate(IDWTOExtTrayUpdater updater)
		{
			updater.StopUpdate();
			updater.StartUpdate();
		}

		private static bool WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 100 && !condition(); i++)
			{
				Thread.Sleep(100);
			}
			return condition();
		}

		[Fact]
		public void GetTray_PersistedDataOfSelectTray_GivesTrayOfSameFolder_AndTheTrayComesBackAsItself()
		{
			IntPtr pointer = GetTray(SelectedTrayData());
			var tray = (DWTOTray)Marshal.GetObjectForIUnknown(pointer);

			string cabinetId, locator;
			((IDWTOExtTray2)tray).GetCabinetID(out cabinetId);
			((IDWTOExtTray2)tray).GetLocator(out locator);
			Assert.Equal(cabinet, cabinetId);
			Assert.Equal(folder.Id, tray.CustomTray.UrlInfo.FolderID);
			Assert.Equal(host.BaseUrl + "/" + cabinet + "/" + folder.Id.Substring(folder.Id.LastIndexOf(':') + 1), locator);
			Assert.Same(tray, Marshal.GetObjectForIUnknown(GetTray(tray)));

			var ex = Assert.Throws<COMException>(() => GetTray(new object()));
			Assert.Equal(unchecked((int)0x80070057), ex.ErrorCode);
		}

		[Fact]
		public void Updater_NotifiesOnceWhenAFileIsAdded_NotAgainWithoutAChange_AndWhenTheFolderIsEmptied()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();   // modules other tests left sign out of every cabinet when finalized
			DWTOWebAPIOperation.AuthInfo = new CheckInfo { userName = "alice", password = "secret", baseUrl = host.BaseUrl };
			var listener = new Listener { Tray = GetTray(SelectedTrayData()) };
			var tray = (DWTOTray)Marshal.GetObjectForIUnknown(listener.Tray);
			Assert.Equal(0, new DWTOWebAPIOperation_Login(tray.CustomTray.UrlInfo).Run());

			IDWTOExtTrayUpdater updater = module;
			updater.RegisterListener(listener, 1000);
			updater.StartUpdate();
			try
			{
				Thread.Sleep(1000);
				Assert.Equal(0, listener.Updates);   // an empty folder is no change
				Assert.Equal(1, listener.Passes);    // one pass, then the updater waits its interval

				StoreObject added = AddFile("a.txt");
				RestartUpdate(updater);
				Assert.True(WaitFor(() => listener.Updates > 0));
				RestartUpdate(updater);
				Assert.True(WaitFor(() => listener.Passes == 3));
				Thread.Sleep(1000);
				Assert.Equal(1, listener.Updates);

				host.Store.Delete("alice", added.Id);
				RestartUpdate(updater);
				Assert.True(WaitFor(() => listener.Updates > 1));
				Assert.Equal(2, listener.Updates);
			}
			finally
			{
				updater.StopUpdate();
				updater.UnregisterListener(listener);
				// Signed-in cabinets are signed out by the module's finalizer, which cannot reach the stopped server.
				new DWTOWebAPIOperation_Logout(tray.CustomTray.UrlInfo).Run();
			}
		}
	}
}
