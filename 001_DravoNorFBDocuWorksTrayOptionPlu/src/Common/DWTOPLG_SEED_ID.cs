/*
 * Holds three fixed GUIDs that identify the tray, file and plugin seed types as static fields
 * visible to COM. DWTOFile.GetType reports the file GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	/// <summary>
	/// シードのGUIDを提供するクラス
	/// .net framework上で呼び出せるように扱うため、<br />
	/// Enumではなくクラスへ変更
	/// </summary>
	[ComVisible(true)]
	public class DWTOPLG_SEED_ID
	{
		public static readonly System.Guid DWTOEXT_SEED_TRAY = new Guid("347CDBB4-22A5-4db8-9E64-F56A0D0C7CD5");
		public static readonly System.Guid DWTOEXT_SEED_FILE = new Guid("276B3FDC-034F-49d7-A954-E326A3314EC3");
		public static readonly System.Guid DWTOEXT_SEED_PLUGIN = new Guid("8931ED2F-8636-4700-8AE1-792124395C11");
	}
}
