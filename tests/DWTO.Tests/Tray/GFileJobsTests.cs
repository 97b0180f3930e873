using System;
using System.Collections.Generic;
using System.Drawing;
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
	/// <summary>The server stand-in and the plug-in's settings shared by the tray and file job tests.</summary>
	public sealed class GServer : IDisposable
	{
		public readonly string Data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		public readonly ServerHost Host;

		public GServer()
		{
			// xUnit's class fixture starts this once and shares it with every test in the class;
			// gil with password pw is the only account the tests use.
			Host = ServerHost.Start(0, Data, new Dictionary<string, string> { { "gil", "pw" } });
		}

		public void Dispose()
		{
			// The modules' finalizers sign out of the server: let them run while it still answers.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Host.Stop();
		}
	}

	/// <summary>Jobs 9-15 through the tray and file objects as the host reaches them, and the rules they rest on.</summary>
	public class GFileJobsTests : IClassFixture<GServer>
	{
		/// <summary>
		/// Answers the module's callbacks for unique names, branch numbering, SPI version and log
		/// and cache folders. The same class also serves as the persisted tray data built in
		/// Tray().
		/// </summary>
		private class Host : IDWTOFileOperation, IDWTOTrayOptionInfo, IDWTOPersistData
		{
			/// <summary>
			/// A fresh temp folder per instance; local sources, downloads and the thumbnail cache
			/// (its cache subfolder) all land here.
			/// </summary>
			public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			public readonly List<KeyValuePair<string, object>> Items = new List<KeyValuePair<string, object>>();

			/// <summary>
			/// Three digits and an underscore, the same _001 form that GetUniqFileName builds.
			/// </summary>
			public void GetBranchNumber(out uint pNumber, out string pSeparator) { pNumber = 3; pSeparator = "_"; }
			public void GetUniqFileName(string fileName, out string pUniqFileName)
			{
				pUniqFileName = fileName;
				// Tries name_001, name_002 and so on until no file has the name: with out.txt and
				// out_001.txt present it returns out_002.txt. A name that does not exist yet comes
				// back unchanged.
				for (int i = 1; File.Exists(pUniqFileName); i++)
				{
					pUniqFileName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_" + i.ToString("D3") + Path.GetExtension(fileName));
				}
			}
			public void GetSpiVersion(out uint pVersion) { pVersion = 2; }
			public void GetLogFolderPath(out string pLogFolderPath) { pLogFolderPath = Folder; }
			public void GetCacheFolderPath(out string pCacheFolderPath) { pCacheFolderPath = Path.Combine(Folder, "cache"); }
			/// <summary>
			/// Items keep insertion order and allow duplicate names; GetData and DeleteData address
			/// them by position.
			/// </summary>
			public void AddData(string name, object data) { Items.Add(new KeyValuePair<string, object>(name, data)); }
			public void GetDataCount(out uint pCount) { pCount = (uint)Items.Count; }
			public void GetData(uint index, out string pName, out object pData) { pName = Items[(int)index].Key; pData = Items[(int)index].Value; }
			public void DeleteData(uint index) { Items.RemoveAt((int)index); }
			public void SetData(uint index, object data) { }
		}

		private readonly GServer server;
		/// <summary>
		/// xUnit builds a new class instance per test, so each test gets its own Host and folder.
		/// </summary>
		private readonly Host host = new Host();
		/// <summary>One module, as in the host: a finalized module signs out of every cabinet.</summary>
		private static readonly DWTOModule module = new DWTOModule();
		private readonly Dictionary<string, string> folders;

		/// <summary>
		/// Runs before every test. It points the shared module's callbacks at this test's host and
		/// sets the static sign-in with an empty cabinet id. A separate ServerClient session is
		/// used only to learn the drawer ids by name.
		/// </summary>
		public GFileJobsTests(GServer server)
		{
			this.server = server;
			((IDWTOExtModuleCaps)module).SetUtil((uint)DWTO_UTILTYPE.DWTO_UTIL_FILEOPERATION, host);
			((IDWTOExtModuleCaps)module).SetUtil((uint)DWTO_UTILTYPE.DWTO_UTIL_TRAYOPTIONINFO, host);
			DWTOWebAPIOperation.AuthInfo = new CheckInfo { baseUrl = server.Host.BaseUrl, userName = "gil", password = "pw", cabinetId = string.Empty };
			DWTOWebAPIOperation.UserIsCredible = true;
			folders = new ServerClient(server.Host.BaseUrl, "gil", "pw").Drawers;
		}

		[Fact]
		public void AddAndList_UploadCopiesOrMovesTheSource_AndTheEnumeratorListsAndRewinds()
		{
			IDWTOExtTray2 tray = Tray("Drawer");
			IDWTOExtFile kept = Add(tray, "kept.txt", "one", false);
			// With move set, AddFile is expected to remove the local source, while kept.txt stays.
			IDWTOExtFile moved = Add(tray, "moved.txt", "two", true);

			Assert.Equal("kept.txt", Data(kept).name);
			Assert.True(File.Exists(Path.Combine(host.Folder, "kept.txt")));
			Assert.False(File.Exists(Path.Combine(host.Folder, "moved.txt")));
			IDWTOEnumSeed seeds;
			tray.EnumSeeds(IntPtr.Zero, out seeds, null);
			List<string> names = Seeds(seeds).Select(f => Data(f).name).ToList();
			Assert.Contains("kept.txt", names);
			Assert.Contains("moved.txt", names);
			// Seeds consumes the enumerator, so it is rewound here; the second listing must match
			// the first name for name and in order.
			seeds.Reset();
			Assert.Equal(names, Seeds(seeds).Select(f => Data(f).name));
		}

		[Fact]
		public void GetFileData_GivesFileDataIconUserAndMetadata()
		{
			IDWTOExtFile file = Add(Tray("Drawer"), "data.xdw", "12345", false);

			DWTOEXT_FILEDATA data = Data(file);
			// Five ASCII characters make five bytes, held in the size's low part.
			Assert.Equal(5u, data.szLow);
			Assert.Equal("gil", Get(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_FILEUSERINFO, new DWTOEXT_FILEUSERINFO()).createUser);
			Assert.Equal(".xdw", Get(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_ICON, new DWTOEXT_FILEICON { flags = DWTO_FILEATA_ITEM.DWTO_FILE_TYPENAME }).typeName);
			// The METADATA value is expected to equal the file's id.
			Assert.Equal(data.id, Get(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_METADATA, new DWTOEXT_METADATA()).dataValue);
		}

		[Fact]
		public void ThumbnailAndPreview_AreDIBsOfTheRequestedSizeAndPage()
		{
			// The numbers 1 to 70 on separate lines; page 2 of this upload is previewed below.
			IDWTOExtFile file = Add(Tray("Drawer"), "pages.txt", string.Join("\n", Enumerable.Range(1, 70)), false);

			IntPtr thumb = Get(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_THUMBIMAGE, new DWTOEXT_THUMBIMAGE { cx = 40, cy = 30 }).hDib;
			// Offsets 4 and 8 of a DIB are the width and height in its BITMAPINFOHEADER, so the
			// thumbnail must be exactly the requested 40x30.
			Assert.Equal(new[] { 40, 30 }, new[] { Marshal.ReadInt32(thumb, 4), Marshal.ReadInt32(thumb, 8) });
			IntPtr preview = Get(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_PREVIEWIMAGE, new DWTOEXT_PREVIEWIMAGE { nPage = 2 }).hDib;
			Assert.Equal(842, Marshal.ReadInt32(preview, 8));
			// The caller owns both DIBs and frees them with FreeHGlobal.
			Marshal.FreeHGlobal(thumb);
			Marshal.FreeHGlobal(preview);
		}

		[Fact]
		public void DuplicateAndMove_DownloadToUniqueNames_AndMoveRemovesTheServerFile()
		{
			IDWTOExtTray2 tray = Tray("Drawer");
			IDWTOExtFile file = Add(tray, "out.txt", "content", false);
			// out.txt still exists locally, because Add copied rather than moved it.
			string target = Path.Combine(host.Folder, "out.txt"), first, second;

			// Duplicate gets out_001.txt because out.txt exists. Move then finds both names taken
			// and gets out_002.txt.
			file.Duplicate(target, out first, null);
			file.Move(target, out second, null);

			Assert.Equal(new[] { "out_001.txt", "out_002.txt" }, new[] { Path.GetFileName(first), Path.GetFileName(second) });
			Assert.Equal("content", File.ReadAllText(second));
			Assert.DoesNotContain("out.txt", Names(tray));
		}

		[Fact]
		public void MoveSeed_MovesAFileOfAnotherTray_AndRefusesAForeignSeed()
		{
			IDWTOExtTray2 source = Tray("Drawer"), destination = Tray("gil");
			IDWTOExtFile file = Add(source, "travel.txt", "x", false);
			IntPtr seed;

			// A file object of another tray is passed as the seed; the moved file's new seed comes
			// back as an IUnknown pointer.
			destination.MoveSeed(IntPtr.Zero, file, out seed, null);

			Assert.Equal("travel.txt", Data((IDWTOExtFile)Marshal.GetObjectForIUnknown(seed)).name);
			Assert.Contains("travel.txt", Names(destination));
			Assert.DoesNotContain("travel.txt", Names(source));
			// A plain object that is not one of the plug-in's files is refused with
			// DWTO_E_INVALIDARG.
			Assert.Equal(DWTOError.DWTO_E_INVALIDARG, Assert.Throws<COMException>(() => destination.MoveSeed(IntPtr.Zero, new object(), out seed, null)).ErrorCode);
		}

		[Fact]
		public void UploadSizeLimit_RefusesAFileOverTheSetMegabytes()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DRAVONOR\DWTO\ExtTray\" + typeof(DWTOModule).GUID.ToString("B")))
			{
				// A 1 MB limit; the file below is 1024*1024+1 ASCII bytes, one over it.
				key.SetValue("MaxSizeOfFileUpload", 1, RegistryValueKind.DWord);
				try
				{
					var ex = Assert.Throws<COMException>(() => Add(Tray("Drawer"), "big.bin", new string('x', 1024 * 1024 + 1), false));
					Assert.Equal(DWTOError.DWTO_WEBAPI_ERRCOD_FILESIZE_LIMIT, ex.ErrorCode);
				}
				finally
				{
					// Removed in finally, so later tests run without the limit even when the
					// assertion fails.
					key.DeleteValue("MaxSizeOfFileUpload");
				}
			}
		}

		[Fact]
		public void ThumbnailCache_IsKeyedByCabinetIdAndLastWriteTime()
		{
			IDWTOExtTray2 tray = Tray("Drawer");
			// A solid blue 60x40 PNG, so the centre of any thumbnail made from it is blue.
			string picture = Path.Combine(host.Folder, "blue.png");
			using (Bitmap blue = new Bitmap(60, 40))
			{
				Graphics.FromImage(blue).Clear(Color.Blue);
				blue.Save(picture);
			}
			IntPtr seed;
			tray.AddFile(IntPtr.Zero, picture, false, out seed, null);
			DWTOFile file = (DWTOFile)Marshal.GetObjectForIUnknown(seed);
			DWTOEXT_FILEDATA data = Data(file);
			Assert.Equal(Color.Blue.ToArgb(), ThumbCenter(file));

			// The expected cache path is the host's cache folder plus the cabinet id, the file id
			// with ':' replaced by '-', and the last-write high and low halves written back to
			// back in decimal. For example, id a:b with high 1 and low 2 gives
			// cabinet1_a-b_12.png.
			string cached = Path.Combine(host.Folder, "cache", "cabinet1_" + data.id.Replace(':', '-') + "_" + data.tmLastWrite.dwHighDateTime + data.tmLastWrite.dwLowDateTime + ".png");
			using (Bitmap red = new Bitmap(32, 32))
			{
				Graphics.FromImage(red).Clear(Color.Red);
				red.Save(cached);
			}
			// After the cached image is overwritten with red, the thumbnail comes out red, so it
			// is read from the cache.
			Assert.Equal(Color.Red.ToArgb(), ThumbCenter(file));
			// A changed write time gives a different cache name, so the copy built below misses
			// the cache and gets blue again.
			data.tmLastWrite.dwLowDateTime++;
			Assert.Equal(Color.Blue.ToArgb(), ThumbCenter(new DWTOFile((DWTOTray)tray, data, new DWTOEXT_FILEICON(), new DWTOEXT_FILEUSERINFO())));
		}

		[Fact]
		public void NoPageList_SkipsTheThumbnailRequestOnce()
		{
			IDWTOExtFile file = Add(Tray("Drawer"), "nopage.txt", "text", false);
			string id = Data(file).id;
			DWTOWebAPIOperation.NoPageFileList.Add(id);

			var ex = Assert.Throws<COMException>(() => Get(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_THUMBIMAGE, new DWTOEXT_THUMBIMAGE { cx = 16, cy = 16 }));

			// The request fails with this code, and the id is taken off the static list, so the
			// file is skipped only once.
			Assert.Equal(unchecked((int)0x800700E8), ex.ErrorCode);
			Assert.DoesNotContain(id, DWTOWebAPIOperation.NoPageFileList);
		}

		[Fact]
		public void LockedFile_IsReportedLockedSoCheckOutIsRefused()
		{
			DWTOTray tray = (DWTOTray)Tray("Drawer");
			string id = Data(Add(tray, "locked.xdw", "x", false)).id;
			Assert.Equal(0, new DWTOWebAPIOperation_FileIsLocked(tray.CustomTray.UrlInfo, id).RunWithCallback(null));

			Assert.Equal(0, new DWTOWebAPIOperation_LockFile(tray.CustomTray.UrlInfo, id).RunWithCallback(null));

			// After the lock, the same check returns this code instead of 0.
			Assert.Equal(unchecked((int)0x80070020), new DWTOWebAPIOperation_FileIsLocked(tray.CustomTray.UrlInfo, id).RunWithCallback(null));
		}

		[Fact]
		public void Open_RefusesAFileNameThatWouldLeaveTheTempFolder()
		{
			// The name climbs two folders up; the id belongs to no uploaded file.
			DWTOEXT_FILEDATA data = new DWTOEXT_FILEDATA { name = "../../escaped.txt", id = "vk:0" };
			DWTOFile file = new DWTOFile((DWTOTray)Tray("Drawer"), data);

			var ex = Assert.Throws<COMException>(() => ((IDWTOExtFile3)file).Open(IntPtr.Zero, null));

			Assert.Equal(DWTOError.DWTO_E_INVALIDARG, ex.ErrorCode);
			Assert.False(File.Exists(Path.Combine(host.Folder, "escaped.txt")));
		}

		[Fact]
		public void OpenCheckedOut_WhenTheViewerCannotStart_ReleasesTheLock()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DWTOFile.OpenFileRegisterInfo.ASSIGN_APPKEYROOT))
			{
				// The open mode is read from HKCU; this value selects check-out.
				key.SetValue(DWTOFile.OpenFileRegisterInfo.OPENFILEMODE_KEY, DWTOFile.OpenFileRegisterInfo.CHECKOUT_VALUE);
			}
			DWTOTray tray = (DWTOTray)Tray("Drawer");
			IDWTOExtFile file = Add(tray, "viewer.xdw", "no viewer here", false);
			string id = Data(file).id;

			try
			{
				// The content is no real document, and Open is expected to throw.
				Assert.Throws<COMException>(() => ((IDWTOExtFile3)file).Open(IntPtr.Zero, null));
			}
			finally
			{
				// Called whether or not Open threw.
				DWTOModule.CloseMonitor();
			}

			// The server's log must show the check-out's lock and download followed by an unlock,
			// and the file must be unlocked again.
			Assert.Equal(new[] { "upload", "lock", "download", "unlock" }, server.Host.Store.GetEvents(id).Select(e => e.EventType));
			Assert.Equal(0, new DWTOWebAPIOperation_FileIsLocked(tray.CustomTray.UrlInfo, id).RunWithCallback(null));
		}

		[Fact]
		public void OpenReadOnly_WhenTheViewerCannotStart_KeepsACheckOutOfAnotherSession()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DWTOFile.OpenFileRegisterInfo.ASSIGN_APPKEYROOT))
			{
				key.SetValue(DWTOFile.OpenFileRegisterInfo.OPENFILEMODE_KEY, DWTOFile.OpenFileRegisterInfo.READONLY_VALUE);
			}
			IDWTOExtFile file = Add(Tray("Drawer"), "elsewhere.txt", "checked out elsewhere", false);
			string id = Data(file).id;
			// Locks the file in the store as a different client, standing for a check-out made
			// elsewhere.
			server.Host.Store.Lock("gil", id, new Store.Client { Address = "127.0.0.1", Type = "other" });

			Assert.Throws<COMException>(() => ((IDWTOExtFile3)file).Open(IntPtr.Zero, null));

			// Only the other client's lock and a download appear, with no unlock, so that lock is
			// left alone.
			Assert.Equal(new[] { "upload", "lock", "download" }, server.Host.Store.GetEvents(id).Select(e => e.EventType));
		}

		private IDWTOExtTray2 Tray(string drawer)
		{
			// A fresh Host used only as persisted data; the three values tell the tray its server,
			// cabinet and drawer.
			Host data = new Host();
			data.AddData("ServerURL", server.Host.BaseUrl);
			data.AddData("CabinetID", "cabinet1");
			data.AddData("FolderID", folders[drawer]);
			IntPtr tray;
			((IDWTOExtModule)module).GetTray(data, out tray);
			return (IDWTOExtTray2)Marshal.GetObjectForIUnknown(tray);
		}

		private IDWTOExtFile Add(IDWTOExtTray2 tray, string name, string content, bool move)
		{
			string path = Path.Combine(host.Folder, name);
			File.WriteAllText(path, content);
			IntPtr seed;
			tray.AddFile(IntPtr.Zero, path, move, out seed, null);
			return (IDWTOExtFile)Marshal.GetObjectForIUnknown(seed);
		}

		private static IEnumerable<IDWTOExtFile> Seeds(IDWTOEnumSeed seeds)
		{
			IntPtr seed;
			// Next yields IntPtr.Zero at the end, which stops the loop. As an iterator it calls
			// Next only as the caller takes items.
			for (seeds.Next(out seed); seed != IntPtr.Zero; seeds.Next(out seed))
			{
				yield return (IDWTOExtFile)Marshal.GetObjectForIUnknown(seed);
			}
		}

		private static List<string> Names(IDWTOExtTray2 tray)
		{
			IDWTOEnumSeed seeds;
			// A new enumerator on each call, so the listing always starts from the beginning.
			tray.EnumSeeds(IntPtr.Zero, out seeds, null);
			return Seeds(seeds).Select(f => Data(f).name).ToList();
		}

		private static DWTOEXT_FILEDATA Data(IDWTOExtFile file)
		{
			return Get(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_FILEDATA, new DWTOEXT_FILEDATA());
		}

		/// <summary>The RGB of the middle pixel of a 32x32 thumbnail DIB (24-bit, rows bottom-up).</summary>
		private static int ThumbCenter(IDWTOExtFile file)
		{
			IntPtr dib = Get(file, DWTOEXT_DATATYPE.DWTOEXT_DATATYPE_THUMBIMAGE, new DWTOEXT_THUMBIMAGE { cx = 32, cy = 32 }).hDib;
			// 40 header bytes, then 16 rows of 96 bytes (32 pixels x 3, already a multiple of 4),
			// then 16 pixels x 3: 40 + 1536 + 48 = 1624.
			int offset = 40 + 16 * 96 + 16 * 3;
			// DIB pixels are stored blue, green, red, so offset+2 is red; alpha comes out 255.
			int color = Color.FromArgb(Marshal.ReadByte(dib, offset + 2), Marshal.ReadByte(dib, offset + 1), Marshal.ReadByte(dib, offset)).ToArgb();
			Marshal.FreeHGlobal(dib);
			return color;
		}

		/// <summary>GetFileData into host memory; read back member by member (Mono cannot read BSTR members of a structure).</summary>
		private static unsafe T Get<T>(IDWTOExtFile file, DWTOEXT_DATATYPE type, T data) where T : struct
		{
			// One block the size of T, starting with the caller's values such as the requested
			// size or flags.
			IntPtr memory = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
			try
			{
				Marshal.StructureToPtr(data, memory, false);
				// The first four bytes are overwritten with the structure's byte size before the
				// call.
				Marshal.WriteInt32(memory, Marshal.SizeOf(typeof(T)));
				file.GetFileData(type, (DWTOEXT_BASEDATA*)memory, null);
				// Boxed once, so FieldInfo.SetValue changes this box; setting fields on the struct
				// variable itself would only change copies.
				object result = data;
				foreach (var field in typeof(T).GetFields())
				{
					IntPtr member = new IntPtr(memory.ToInt64() + Marshal.OffsetOf(typeof(T), field.Name).ToInt64());
					// Other members are read at their offsets. String members hold a BSTR pointer,
					// and a zero pointer is read as null.
					field.SetValue(result, field.FieldType != typeof(string) ? Marshal.PtrToStructure(member, field.FieldType) : Marshal.ReadIntPtr(member) == IntPtr.Zero ? null : Marshal.PtrToStringBSTR(Marshal.ReadIntPtr(member)));
				}
				return (T)result;
			}
			finally
			{
				// Freed even when GetFileData throws; that exception reaches the tests as the
				// COMException they assert.
				Marshal.FreeHGlobal(memory);
			}
		}
	}
}
