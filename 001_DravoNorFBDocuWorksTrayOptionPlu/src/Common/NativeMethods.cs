/*
 * Declares Win32 calls for events, waits, file and pipe handles, posted window messages and GDI
 * object release. It also adds two helpers: one picks an image list color depth from the primary
 * screen, and the other turns a bitmap handle into a packed, bottom-up, 24-bit DIB in global
 * memory.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	/// <summary>
	/// Win32 API の宣言と補助処理です。
	/// </summary>
	internal static class NativeMethods
	{
		#region 定数
		/// <summary>書込みアクセス</summary>
		public const uint GENERIC_WRITE = 0x40000000;

		/// <summary>既存のファイルを開く</summary>
		public const uint OPEN_EXISTING = 3;

		/// <summary>無効なハンドル</summary>
		public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
		#endregion

		#region 構造体
		/// <summary>
		/// セキュリティ属性(SECURITY_ATTRIBUTES)
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class SECURITY_ATTRIBUTES
		{
			/// <summary>
			/// Declared as a class, so CreateEvent receives a pointer to it and null can stand for
			/// no attributes.
			/// </summary>
			public int nLength;
			public IntPtr lpSecurityDescriptor;
			public bool bInheritHandle;
		}
		#endregion

		#region kernel32
		[DllImport("kernel32.dll", EntryPoint = "CreateEventW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateEvent(SECURITY_ATTRIBUTES lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

		[DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool CloseHandle(IntPtr hObject);
		#endregion

		#region user32
		[DllImport("user32.dll", EntryPoint = "PostMessageW", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
		#endregion

		#region gdi32
		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool DeleteObject(IntPtr hObject);
		#endregion

		#region 補助処理
		/// <summary>
		/// 画面の色数に合ったイメージリストの色深度
		/// </summary>
		public static ColorDepth DesktopColorDepth
		{
			get
			{
				// The thresholds step down from 32 bits. Example: a 16-bit display gives
				// Depth16Bit, and anything under 8 bits gives Depth4Bit.
				int bitsPerPixel = Screen.PrimaryScreen.BitsPerPixel;
				if (bitsPerPixel >= 32)
				{
					return ColorDepth.Depth32Bit;
				}
				if (bitsPerPixel >= 24)
				{
					return ColorDepth.Depth24Bit;
				}
				if (bitsPerPixel >= 16)
				{
					return ColorDepth.Depth16Bit;
				}
				return bitsPerPixel >= 8 ? ColorDepth.Depth8Bit : ColorDepth.Depth4Bit;
			}
		}

		/// <summary>
		/// DDB(ビットマップハンドル)をパックDIB(BITMAPINFOHEADER+24bitボトムアップ画素)に変換する。
		/// 変換元のDDBは解放する。
		/// </summary>
		/// <param name="hBitmap">DDBのハンドル</param>
		/// <returns>DIBのメモリハンドル(IntPtr.Zeroは画像なし)</returns>
		public static IntPtr ConvertDDBToDIB(IntPtr hBitmap)
		{
			// A zero handle returns IntPtr.Zero without calling DeleteObject. Any other handle is
			// deleted in the finally block even if conversion throws, so callers must not use it
			// afterwards.
			if (hBitmap == IntPtr.Zero)
			{
				return IntPtr.Zero;
			}
			try
			{
				using (Bitmap bitmap = Image.FromHbitmap(hBitmap))
				{
					const int headerSize = 40;
					int width = bitmap.Width;
					int height = bitmap.Height;
					// Each DIB row is padded to a multiple of 4 bytes. Example: width 5 gives 15
					// bytes of pixels, and (15 + 3) & ~3 = 16.
					int stride = (width * 3 + 3) & ~3;
					BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
					IntPtr hDib = Marshal.AllocHGlobal(headerSize + stride * height);
					try
					{
						// Ten ints make up the 40-byte BITMAPINFOHEADER: size, width, a positive
						// height meaning bottom-up rows, planes 1 in the low 16 bits with 24 bits
						// per pixel in the high 16, compression 0, image size stride * height, and
						// zeros for resolution and palette counts.
						int[] header = { headerSize, width, height, 1 | (24 << 16), 0, stride * height, 0, 0, 0, 0 };
						Marshal.Copy(header, 0, hDib, header.Length);
						byte[] row = new byte[stride];
						for (int y = 0; y < height; y++)
						{
							// DIBは下の行から格納する
							Marshal.Copy(new IntPtr(bits.Scan0.ToInt64() + (long)bits.Stride * (height - 1 - y)), row, 0, stride);
							// Source row height - 1 - y goes to destination row y. For example,
							// with height 3 the top source row ends up written last.
							Marshal.Copy(row, 0, new IntPtr(hDib.ToInt64() + headerSize + (long)stride * y), stride);
						}
					}
					finally
					{
						bitmap.UnlockBits(bits);
					}
					// The global memory block is not freed here; the caller receives it and
					// becomes its owner.
					return hDib;
				}
			}
			finally
			{
				DeleteObject(hBitmap);
			}
		}
		#endregion
	}
}
