/*
 * Feeds event-list JSON to the parser and checks that each entry of the items array becomes one
 * DataTable row, that the limited flag is read out, and that text ending too early raises a COM
 * error carrying the JSON-parse code.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json;
using Xunit;

namespace DWTO.Tests.PushNotifyLib
{
    public class DWJsonParseTests
    {
        [Fact]
        public void GetDeserializedDataTable_Items_BecomeRows()
        {
            string json = "{\"total\": 2, \"limited\": true, \"items\": ["
                + "{\"eventType\": \"childDocument\", \"operatedDate\": \"2024-05-01T10:20:30\", \"operatorName\": \"Ann\", \"childObjectName\": \"a.xdw\"},"
                + "{\"eventType\": \"object\", \"operatorName\": \"Bob\", \"parentObjectId\": \"F1\"}]}";
            bool limited;

            DataTable table = DWJsonParse.GetDeserializedDataTable(json, out limited);

            Assert.True(limited);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("childDocument", table.Rows[0]["eventType"]);
            // The operatedDate string is converted to a DateTime cell value, not kept as text.
            Assert.Equal(new DateTime(2024, 5, 1, 10, 20, 30), table.Rows[0]["operatedDate"]);
            Assert.Equal("a.xdw", table.Rows[0]["childObjectName"]);
            Assert.Equal("Bob", table.Rows[1]["operatorName"]);
            Assert.Equal("F1", table.Rows[1]["parentObjectId"]);
            // A key missing from an item leaves that cell as DBNull, so the second row has no
            // date.
            Assert.Equal(DBNull.Value, table.Rows[1]["operatedDate"]);
        }

        [Fact]
        public void GetDeserializedDataTable_MalformedText_FailsWithJsonParseError()
        {
            bool limited;

            // The items array is left unclosed.
            COMException e = Assert.Throws<COMException>(() => DWJsonParse.GetDeserializedDataTable("{\"total\": 1, \"items\": [", out limited));

            Assert.Equal(Constant.ERROR_JSONPARSEEXCEPTION, e.ErrorCode);
        }
    }
}
