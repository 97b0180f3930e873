/*
 * Walks a list of tray file seeds one at a time for a COM caller. Each seed is handed back as an
 * IDWTOSeed interface pointer until the list runs out, and Reset rewinds to the start. The list is
 * kept by reference, not copied, so the enumeration sees any later changes to it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	/// <summary>
	/// トレイのファイルシードの列挙
	/// </summary>
	[ComVisible(false)]
	[ClassInterface(ClassInterfaceType.None)]
	public class DWTOEnumSeed : IDWTOEnumSeed
	{
		#region メンバ変数
		/// <summary>
		/// 列挙するファイル
		/// </summary>
		private readonly IList<DWTOFile> seedList;

		/// <summary>
		/// 次に返すファイルの位置
		/// </summary>
		private int position;
		#endregion

		#region コンストラクタ
		/// <summary>
		/// 新規列挙オブジェクト作成
		/// </summary>
		/// <param name="seedList">列挙するファイル</param>
		public DWTOEnumSeed(IList<DWTOFile> seedList)
		{
			this.seedList = seedList;
		}
		#endregion

		#region IDWTOEnumSeed メソッド
		/// <summary>
		/// 次のファイルシード(IDWTOSeed)を取得する。終わりに達したらIntPtr.Zeroを返す
		/// </summary>
		/// <param name="ppvObj">ファイルシード</param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public void Next(out IntPtr ppvObj)
		{
			ppvObj = IntPtr.Zero;
			if (this.position < this.seedList.Count)
			{
				// Post-increment hands out the current item and moves on. With an empty list, the
				// very first call already returns IntPtr.Zero.
				ppvObj = Marshal.GetComInterfaceForObject(this.seedList[this.position++], typeof(IDWTOSeed));
			}
		}

		/// <summary>
		/// 列挙を先頭に戻す
		/// </summary>
		public void Reset()
		{
			this.position = 0;
		}
		#endregion
	}
}
