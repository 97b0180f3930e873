using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;
using DWTOServer;
using Microsoft.Win32;
using wfolderCommunicationModel;
using Xunit;

namespace DWTO.Tests.Tray
{
	/// <summary>Job 17: the tray's operation history, read as the host does (structs through IntPtr).</summary>
	public class IHistoryTests
	{
		[Fact]
		public void History_AfterUploadAndDownload_ListsBothInOrder_AndLimitSetsExceeded()
		{
			string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			ServerHost host = ServerHost.Start(0, data, new Dictionary<string, string> { { "ann", "pw" } });
			string settingsKey = @"SOFTWARE\DRAVONOR\DWTO\ExtTray\" + typeof(DWTOModule).GUID.ToString("B").ToUpperInvariant();
			object pollingServer = Registry.LocalMachine.CreateSubKey(settingsKey).GetValue(DWTOPushOperation.PollingServer);
			IntPtr pCondition = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DWTOEXT_OPERATION_HISTORY_CONDITION)));
			IntPtr pResult = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DWTOEXT_OPERATION_HISTORY_GET_RESULT)));
			// Room for ten entries, matching maxCount 10 in the first condition.
			IntPtr pData = Marshal.AllocHGlobal(10 * Marshal.SizeOf(typeof(DWTOEXT_OPERATION_HISTORY_DATA)));
			try
			{
				string folderId = new ServerClient(host.BaseUrl, "ann", "pw").UploadAndDownload(data);

				Registry.LocalMachine.CreateSubKey(settingsKey).SetValue(DWTOPushOperation.PollingServer, host.BaseUrl);
				DWTOWebAPIOperation.AuthInfo = new CheckInfo { baseUrl = host.BaseUrl, userName = "ann", password = "pw", cabinetId = string.Empty };
				DWTOWebAPIOperation.UserIsCredible = true;
				PersistData trayData = new PersistData();
				trayData.AddData("ServerURL", host.BaseUrl);
				trayData.AddData("CabinetID", "cabinet1");
				trayData.AddData("FolderID", folderId);
				DWTOTray tray = new DWTOTray(null);
				tray.Load(trayData);
				IDWTOExtTrayOperationHistory2 history = tray;

				// tmToDate is the latest representable time, so no entry is cut off by date.
				Marshal.StructureToPtr(new DWTOEXT_OPERATION_HISTORY_CONDITION { maxCount = 10, tmToDate = ToFileTime(DateTime.MaxValue.ToFileTimeUtc()) }, pCondition, false);
				history.GetHistoryWithData(IntPtr.Zero, pCondition, pData, pResult);
				var result = (DWTOEXT_OPERATION_HISTORY_GET_RESULT)Marshal.PtrToStructure(pResult, typeof(DWTOEXT_OPERATION_HISTORY_GET_RESULT));
				Assert.Equal(2u, result.count);
				Assert.False(result.exceeded);
				int size = Marshal.SizeOf(typeof(DWTOEXT_OPERATION_HISTORY_DATA));
				// Entries lie back to back in pData, one structure size apart.
				var entries = Enumerable.Range(0, 2).Select(i => new IntPtr(pData.ToInt64() + i * size)).ToList();
				Assert.Equal(new[] { "upload", "download" }, entries.Select(e => Field(e, "operation")));
				Assert.All(entries, e => Assert.Equal("a.txt", Field(e, "name")));
				Assert.All(entries, e => Assert.Equal("ann", Field(e, "userName")));

				Marshal.StructureToPtr(new DWTOEXT_OPERATION_HISTORY_CONDITION { maxCount = 1, tmToDate = ToFileTime(DateTime.MaxValue.ToFileTimeUtc()) }, pCondition, false);
				history.GetHistory(IntPtr.Zero, pCondition, pResult);
				result = (DWTOEXT_OPERATION_HISTORY_GET_RESULT)Marshal.PtrToStructure(pResult, typeof(DWTOEXT_OPERATION_HISTORY_GET_RESULT));
				Assert.Equal(1u, result.count);
				// Two entries exist but only one is asked for, so exceeded is set.
				Assert.True(result.exceeded);
				// Index 1 reads the single kept entry, the upload; index 2 lies past it and is
				// refused.
				history.GetNthHistoryData(1, pData);
				Assert.Equal("upload", Field(pData, "operation"));
				Assert.Equal(DWTOError.DWTO_E_INVALIDARG, Assert.Throws<COMException>(() => history.GetNthHistoryData(2, pData)).ErrorCode);
			}
			finally
			{
				Marshal.FreeHGlobal(pCondition);
				Marshal.FreeHGlobal(pResult);
				Marshal.FreeHGlobal(pData);
				host.Stop();
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(settingsKey))
				{
					if (pollingServer == null)
					{
						key.DeleteValue(DWTOPushOperation.PollingServer, false);
					}
					else
					{
						key.SetValue(DWTOPushOperation.PollingServer, pollingServer);
					}
				}
			}
		}

		/// <summary>A BSTR field of a DWTOEXT_OPERATION_HISTORY_DATA (Mono's PtrToStructure cannot read BSTR fields).</summary>
		private static string Field(IntPtr data, string name)
		{
			// Reads the BSTR pointer stored at the named field's offset and converts it to a
			// string.
			return Marshal.PtrToStringBSTR(Marshal.ReadIntPtr(data, Marshal.OffsetOf(typeof(DWTOEXT_OPERATION_HISTORY_DATA), name).ToInt32()));
		}

		private static FILETIME ToFileTime(long value)
		{
			// Splits a 64-bit file time into its halves: 0x0000000100000002 gives high 1 and low
			// 2.
			return new FILETIME { dwHighDateTime = (int)(value >> 32), dwLowDateTime = (int)value };
		}
	}
}
