/*
 * Implements the host's persisted-data interface over an ordered list of name/value pairs, so
 * tests can hand a tray the same entries the host would store.
 */
using System.Collections.Generic;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

namespace DWTO.Tests
{
	/// <summary>The host's persisted tray data: named values kept in order.</summary>
	internal class PersistData : IDWTOPersistData
	{
		private readonly List<KeyValuePair<string, object>> items = new List<KeyValuePair<string, object>>();

		/// <summary>
		/// Adding never replaces an existing name, so duplicate names are kept in insertion order.
		/// </summary>
		public void AddData(string name, object data) { items.Add(new KeyValuePair<string, object>(name, data)); }
		public void GetDataCount(out uint pCount) { pCount = (uint)items.Count; }
		/// <summary>
		/// The index is the list position; an index at or beyond the count throws from the list
		/// indexer.
		/// </summary>
		public void GetData(uint index, out string pName, out object pData) { pName = items[(int)index].Key; pData = items[(int)index].Value; }
		public void DeleteData(uint index) { items.RemoveAt((int)index); }
		public void SetData(uint index, object data) { items[(int)index] = new KeyValuePair<string, object>(items[(int)index].Key, data); }
	}
}
