// Stand-in for the file monitor dwtofilemonitorwf.exe that DWTOModule.StartMonitor starts with the
// name of its ready event: it creates the pipe the plug-in writes to (DWTOTray.PipeName), signals the
// event, prints every PIPEDATA record it reads and ends on fMask 0x20 (DWTOModule.CloseMonitor).
// Its Win32 calls go to the native stand-in (stubs/native) through dwtofilemonitorwf.exe.config.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

namespace DWTOFileMonitor
{
	/// <summary>
	/// The monitor's process.
	/// </summary>
	internal static class Program
	{
		private const uint PIPE_ACCESS_INBOUND = 1;
		private const uint PIPE_TYPE_MESSAGE_READMODE_MESSAGE = 4 | 2;
		private const uint EVENT_MODIFY_STATE = 2;
		private const uint CloseMask = 0x20;
		private const int ERROR_PIPE_BUSY = 231;
		private const int ERROR_PIPE_CONNECTED = 535;
		private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		[DllImport("kernel32.dll", EntryPoint = "CreateNamedPipeW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CreateNamedPipe(string lpName, uint dwOpenMode, uint dwPipeMode, uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut, IntPtr lpSecurityAttributes);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool ConnectNamedPipe(IntPtr hNamedPipe, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool DisconnectNamedPipe(IntPtr hNamedPipe);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", EntryPoint = "OpenEventW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr OpenEvent(uint dwDesiredAccess, bool bInheritHandle, string lpName);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool SetEvent(IntPtr hEvent);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Serves the plug-in's pipe until a record with fMask 0x20 arrives.
		/// </summary>
		/// <param name="args">The ready event's name.</param>
		/// <returns>0, or the Win32 error that stopped it.</returns>
		private static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: dwtofilemonitorwf READY-EVENT-NAME");
				return 87;
			}
			// Started by a Windows path (DWTOFile.Open), Mono misses this folder and its dllmap: start
			// again by the Unix path.
			string self = Assembly.GetExecutingAssembly().Location;
			if (self.IndexOf('\\') >= 0)
			{
				Process.Start(self.Replace('\\', '/'), "\"" + args[0] + "\"");
				return 0;
			}
			int size = Marshal.SizeOf(typeof(PIPEDATA));
			IntPtr pipe = CreateNamedPipe(@"\\.\pipe\" + Environment.UserName + "-PipeObjtray", PIPE_ACCESS_INBOUND, PIPE_TYPE_MESSAGE_READMODE_MESSAGE, 1, 0, (uint)size, 0, IntPtr.Zero);
			// Busy: a monitor already serves the pipe (Mono names every process mono-sgen, so the
			// plug-in cannot see it), and the plug-in is handed to it.
			if (pipe == INVALID_HANDLE_VALUE && Marshal.GetLastWin32Error() != ERROR_PIPE_BUSY)
			{
				return Fail("CreateNamedPipe");
			}
			IntPtr ready = OpenEvent(EVENT_MODIFY_STATE, false, args[0]);
			if (ready == IntPtr.Zero || !SetEvent(ready))
			{
				return Fail("OpenEvent/SetEvent " + args[0]);
			}
			CloseHandle(ready);
			if (pipe == INVALID_HANDLE_VALUE)
			{
				Console.WriteLine("monitor already running: " + args[0]);
				return 0;
			}
			Console.WriteLine("monitor ready: " + args[0]);

			byte[] buffer = new byte[size];
			while (true)
			{
				if (!ConnectNamedPipe(pipe, IntPtr.Zero) && Marshal.GetLastWin32Error() != ERROR_PIPE_CONNECTED)
				{
					return Fail("ConnectNamedPipe");
				}
				int read;
				while (ReadFile(pipe, buffer, (uint)size, out read, IntPtr.Zero))
				{
					PIPEDATA pd = ToRecord(buffer, read, size);
					Print(pd, read);
					if (pd.fMask == CloseMask)
					{
						CloseHandle(pipe);
						return 0;
					}
				}
				// The plug-in closed its end: wait for the next one.
				DisconnectNamedPipe(pipe);
			}
		}

		private static PIPEDATA ToRecord(byte[] buffer, int read, int size)
		{
			IntPtr ptr = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.Copy(new byte[size], 0, ptr, size);
				Marshal.Copy(buffer, 0, ptr, read);
				return (PIPEDATA)Marshal.PtrToStructure(ptr, typeof(PIPEDATA));
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
		}

		private static void Print(PIPEDATA pd, int read)
		{
			Console.Write("PIPEDATA ({0} bytes)", read);
			foreach (FieldInfo field in typeof(PIPEDATA).GetFields())
			{
				object value = field.GetValue(pd);
				if (field.Name == "password" && !string.IsNullOrEmpty((string)value))
				{
					value = "***";
				}
				Console.Write(field.Name == "fMask" ? " {0}=0x{1:X}" : " {0}={1}", field.Name, value);
			}
			Console.WriteLine();
		}

		private static int Fail(string what)
		{
			int error = Marshal.GetLastWin32Error();
			Console.Error.WriteLine("{0} failed: error {1}", what, error);
			return error;
		}
	}
}
