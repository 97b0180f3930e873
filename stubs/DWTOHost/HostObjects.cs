// Stand-in for the tray host program: the objects the host hands to the plug-in (file operation,
// tray option info, persisted tray data kept in a tray file, tray listener, cancel callback).
namespace DWTOHost
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

	/// <summary>
	/// The host's file operation utility: branch numbering of names that are taken.
	/// </summary>
	internal class HostFileOperation : IDWTOFileOperation
	{
		private const uint BranchDigits = 3;
		private const string BranchSeparator = "_";

		public void GetBranchNumber(out uint pNumber, out string pSeparator)
		{
			pNumber = BranchDigits;
			pSeparator = BranchSeparator;
		}

		/// <summary>
		/// "a.xdw" when free, else "a_001.xdw", "a_002.xdw", ...
		/// </summary>
		public void GetUniqFileName(string fileName, out string pUniqFileName)
		{
			string folder = Path.GetDirectoryName(fileName);
			string name = Path.GetFileNameWithoutExtension(fileName);
			string extension = Path.GetExtension(fileName);
			pUniqFileName = fileName;
			for (int branch = 1; File.Exists(pUniqFileName) || Directory.Exists(pUniqFileName); branch++)
			{
				pUniqFileName = Path.Combine(folder, name + BranchSeparator + branch.ToString("D" + BranchDigits, CultureInfo.InvariantCulture) + extension);
			}
		}
	}

	/// <summary>
	/// The host's tray option info: its cache and log folders under the user's local data folder.
	/// </summary>
	internal class HostTrayOptionInfo : IDWTOTrayOptionInfo
	{
		private const uint SpiVersion = 2;
		private readonly string home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DWTOHost");

		public void GetSpiVersion(out uint pVersion)
		{
			pVersion = SpiVersion;
		}

		public void GetLogFolderPath(out string pLogFolderPath)
		{
			pLogFolderPath = Directory.CreateDirectory(Path.Combine(home, "Log")).FullName;
		}

		public void GetCacheFolderPath(out string pCacheFolderPath)
		{
			pCacheFolderPath = Directory.CreateDirectory(Path.Combine(home, "Cache")).FullName;
		}
	}

	/// <summary>
	/// The plug-in's data of one tray, kept by the host in a tray file of "name=value" lines.
	/// </summary>
	internal class TrayFile : IDWTOPersistData
	{
		private readonly List<KeyValuePair<string, object>> items = new List<KeyValuePair<string, object>>();

		public static TrayFile Load(string path)
		{
			TrayFile tray = new TrayFile();
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				int equal = line.IndexOf('=');
				if (equal > 0)
				{
					tray.AddData(line.Substring(0, equal), line.Substring(equal + 1));
				}
			}
			return tray;
		}

		public void Save(string path)
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, object> item in items)
			{
				lines.Add(item.Key + "=" + Convert.ToString(item.Value, CultureInfo.InvariantCulture));
			}
			File.WriteAllLines(path, lines.ToArray(), Encoding.UTF8);
		}

		public void AddData(string name, object data)
		{
			items.Add(new KeyValuePair<string, object>(name, data));
		}

		public void GetDataCount(out uint pCount)
		{
			pCount = (uint)items.Count;
		}

		public void GetData(uint index, out string pName, out object pData)
		{
			pName = items[(int)index].Key;
			pData = items[(int)index].Value;
		}

		public void DeleteData(uint index)
		{
			items.RemoveAt((int)index);
		}

		public void SetData(uint index, object data)
		{
			items[(int)index] = new KeyValuePair<string, object>(items[(int)index].Key, data);
		}
	}

	/// <summary>
	/// The host's tray window as the updater sees it: hands back its tray and prints each update.
	/// </summary>
	internal class HostTrayListener : IDWTOTrayListener
	{
		private readonly IntPtr tray;
		private int updates;

		public HostTrayListener(IntPtr tray)
		{
			this.tray = tray;
		}

		public int Updates
		{
			get { return updates; }
		}

		public void NotifyUpdate()
		{
			updates++;
			Console.WriteLine("{0:HH:mm:ss} NotifyUpdate #{1}", DateTime.Now, updates);
		}

		public void GetTray(out IntPtr ppTray)
		{
			Marshal.AddRef(tray);
			ppTray = tray;
		}
	}

	/// <summary>
	/// The host's progress callback: asks the plug-in to stop (1) once Ctrl+C was pressed.
	/// </summary>
	internal class HostCallback : IDWTOCallback
	{
		private volatile bool canceled;

		public HostCallback()
		{
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
			{
				e.Cancel = !canceled;
				canceled = true;
			};
		}

		public int QueryContinue()
		{
			return canceled ? 1 : 0;
		}
	}
}
