/*
 * Opens a compiled HTML help file at a given topic. The file's path is read from a value under a
 * local-machine registry key, HtmlHelp is asked to show the context ID, and a zero return is
 * raised as FileNotFoundException.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.CommonResources
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;
	using Microsoft.Win32;

	/// <summary>
	/// DWTOのヘルプを表示するクラスです。
	/// </summary>
	internal class ExcuteDWTOWinHelp
	{
		/// <summary>
		/// コンテキストIDを指定してトピックを表示するコマンド
		/// </summary>
		private const uint HH_HELP_CONTEXT = 0x000F;

		[DllImport("hhctrl.ocx", EntryPoint = "HtmlHelpW", CharSet = CharSet.Unicode)]
		private static extern IntPtr HtmlHelp(IntPtr hwndCaller, string pszFile, uint uCommand, IntPtr dwData);

		/// <summary>
		/// 設定(HelpFilePath)のヘルプファイルを指定のコンテキストIDで開く
		/// </summary>
		/// <param name="contextID">ヘルプのコンテキストID</param>
		public void ExCuteDLL(int contextID)
		{
			string helpFilePath = null;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DWTORegisterInfo.subKey_dwto))
			{
				if (key != null)
				{
					// A missing key or a non-string value leaves the path null, and that null is
					// passed on to HtmlHelp as is.
					helpFilePath = key.GetValue(DWTORegisterInfo.DWTOEXT_REGNAME_HELPFILEPATH) as string;
				}
			}
			// ヘルプを開けない場合は呼出し元にIOExceptionとして通知する
			if (HtmlHelp(IntPtr.Zero, helpFilePath, HH_HELP_CONTEXT, new IntPtr(contextID)) == IntPtr.Zero)
			{
				// FileNotFoundException is an IOException, and it carries the attempted path,
				// possibly null, as FileName.
				throw new FileNotFoundException(null, helpFilePath);
			}
		}
	}
}
