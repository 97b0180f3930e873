using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;
using DWTOServer;
using Microsoft.Win32;
using wfolderCommunicationModel;
using Xunit;

namespace DWTO.Tests.Tray
{
	/// <summary>Runs alone: a module finalized meanwhile (PushAllUnsubscribeClose) would end the subscription.</summary>
	[CollectionDefinition("HNotify", DisableParallelization = true)]
	public class HNotifyCollection
	{
	}

	/// <summary>Job 16: change notification for a tray window.</summary>
	[Collection("HNotify")]
	public class HNotifyTests
	{
		[Fact]
		public void StartNotify_FileAddedOnServer_ReachesTheTray_AndStopNotifyClosesTheClient()
		{
			// Finalizers of modules left by earlier tests run now, before the subscription starts.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			string dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			ServerHost host = ServerHost.Start(0, dataFolder, new Dictionary<string, string> { { "hana", "pw" } });
			string settingsKey = @"SOFTWARE\DRAVONOR\DWTO\ExtTray\" + typeof(DWTOModule).GUID.ToString("B");
			// The earlier value, or null, is kept so finally can restore it.
			object pollingServer = Registry.LocalMachine.CreateSubKey(settingsKey).GetValue(DWTOPushOperation.PollingServer);
			try
			{
				Registry.LocalMachine.CreateSubKey(settingsKey).SetValue(DWTOPushOperation.PollingServer, host.BaseUrl + "/");
				DWTOWebAPIOperation.AuthInfo = new CheckInfo { baseUrl = host.BaseUrl, userName = "hana", password = "pw", cabinetId = string.Empty };
				DWTOWebAPIOperation.UserIsCredible = true;
				// Keeps the sign-in from being saved over the user's own (restored below).
				DWTOWebAPIOperation.IsUserInfoCleared = true;
				string cabinet = host.Store.Cabinets()[0].Key;
				StoreObject drawer = host.Store.Children("hana", cabinet, true, false).First(o => o.Kind == StoreObject.Drawer && !o.ReadOnly);
				PersistData trayData = new PersistData();
				trayData.AddData("ServerURL", host.BaseUrl);
				trayData.AddData("CabinetID", cabinet);
				trayData.AddData("FolderID", drawer.Id);
				DWTOTray tray = new DWTOTray(null);
				tray.Load(trayData);
				DWTOPushOperation push = DWTOPushOperation.GetInstance();

				tray.StartNotify(new IntPtr(0x1234));
				// The handle 0x1234 is 4660 in decimal; the channel joins it, /tray, the cabinet
				// and the drawer id with @.
				string channel = push.TrayHwndDic.Single(c => c.Value == new IntPtr(0x1234)).Key;
				Assert.Equal("4660@/tray@" + cabinet + "@" + drawer.Id, channel);
				string local = Path.Combine(dataFolder, "added.txt");
				File.WriteAllText(local, "added");
				host.Store.Upload("hana", drawer.Id, "added.txt", null, 0, local, 1, new Store.Client { Address = "127.0.0.1", Type = "test" });

				// The first poll runs at once; the next one comes a minute later (the library's floor).
				bool updated = false;
				int errorCode = 0;
				// Up to 180 waits of 500 ms, 90 seconds in all, which covers the second poll.
				for (int i = 0; i < 180 && !updated; i++)
				{
					Thread.Sleep(500);
					tray.GetNotifyStatus(out updated, out errorCode);
				}
				Assert.True(updated);
				Assert.Equal(0, errorCode);
				// A second read right afterwards reports no update, so the flag is cleared once
				// read.
				tray.GetNotifyStatus(out updated, out errorCode);
				Assert.False(updated);

				tray.StopNotify();
				Assert.False(push.IsConnected);
				Assert.Empty(push.HasUpdateDic);
				Assert.Empty(push.TrayHwndDic);
			}
			finally
			{
				DWTOWebAPIOperation.IsUserInfoCleared = false;
				using (RegistryKey settings = Registry.LocalMachine.CreateSubKey(settingsKey))
				{
					if (pollingServer == null)
					{
						// There was no value before, so it is removed; false means no error if it
						// is already gone.
						settings.DeleteValue(DWTOPushOperation.PollingServer, false);
					}
					else
					{
						settings.SetValue(DWTOPushOperation.PollingServer, pollingServer);
					}
				}
				host.Stop();
				Directory.Delete(dataFolder, true);
			}
		}
	}
}
