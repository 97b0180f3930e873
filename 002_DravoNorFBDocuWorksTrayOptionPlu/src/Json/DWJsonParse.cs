/*
 * Turns a JSON history response into a typed DataTable of log items for callers that expect
 * COM-style errors. GetDeserializedDataTable asks GetJSONObject to parse the text into a
 * dictionary, reads "total" and "limited", then copies each entry of the "items" array into one
 * row, column by column. Any failure along that path comes out as a single COMException carrying a
 * parse error code. The class has a private constructor, so it only offers static methods.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json
{
    /// <summary>
    /// DWJsonParse add to Newtonsoft.Json.
    /// </summary>
    public sealed class DWJsonParse
    {
        /// <summary>
        /// constructor.
        /// </summary>
        private DWJsonParse()
        {
        }

        /// <summary>
        /// Get DataTable by deserialized DataTable.
        /// </summary>
        /// <param name="jsonText">Json String.</param>
        /// <param name="blnlimited">if the 'limited' is true, return true.</param>
        /// <returns>DataTable</returns>
        public static DataTable GetDeserializedDataTable(string jsonText, out bool blnlimited)
        {
            try
            {
                // A fresh table is created on every call, so rows never carry over between
                // responses.
                DWWFPushNotifyLib.Json.Data.jsondatacollection.JsonItemsDataTable jsonItemsDataTable = new DWWFPushNotifyLib.Json.Data.jsondatacollection.JsonItemsDataTable();

                // blnlimited is true only when the 'limited' is true.
                blnlimited = false;

                // convert json string to Object(Dictionary <string,Object> or List<Object>)
                JavaScriptObject jsonDictionary = GetJSONObject(jsonText);

                // The total amount
                int total = Convert.ToInt32(jsonDictionary["total"]);

                // None history log record here, so return null.
                if (total == 0)
                {
                    // With a zero total the caller gets null rather than an empty table, and
                    // "limited" and "items" are never read, so blnlimited stays false.
                    return null;
                }

                // Overlimited, so set blnlimited true.
                blnlimited = Convert.ToBoolean(jsonDictionary["limited"]);

                // "items": [{item1}, {object2}, {object3}, ....],
                JavaScriptArray jsonItemsList = jsonDictionary["items"] as JavaScriptArray;

                // This loop relies on "items" being an array whenever total is non-zero. If the
                // key is missing or holds another type, the as-cast yields null, Count throws, and
                // the catch below turns that into the COMException. For example,
                // {"total":2,"limited":true,"items":[{..},{..}]} gives two rows and blnlimited
                // true.
                for (int i = 0; i < jsonItemsList.Count; i++)
                {
                    // NewRow only gives a detached row with the table's schema; it joins the table
                    // at Rows.Add below.
                    DataRow jsonItemsDataRow = jsonItemsDataTable.NewRow();

                    // convert Object between "[{" and "}]" to Dictionary<string, Object>
                    JavaScriptObject jsonItemsElement = jsonItemsList[i] as JavaScriptObject;

                    // set eventType
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.eventTypeColumn.ToString()))
                    {
                        // Each JSON key is looked up by the column's ToString(), which for a
                        // DataColumn without an expression is its ColumnName. The JSON keys must
                        // therefore match the column names exactly. Keys that are absent leave the
                        // column as NewRow created it.
                        jsonItemsDataRow[jsonItemsDataTable.eventTypeColumn] = Convert.ToString(jsonItemsElement[jsonItemsDataTable.eventTypeColumn.ToString()]);
                    }

                    // set operatedDate
                    DateTime operatedDate;
                    // The date is stored only when the key exists and its text parses as a
                    // DateTime under the current culture. Otherwise the column is left untouched
                    // instead of failing the whole response.
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.operatedDateColumn.ToString()) &&
                        DateTime.TryParse(Convert.ToString(jsonItemsElement[jsonItemsDataTable.operatedDateColumn.ToString()]), out operatedDate))
                    {                        
                        // A DateTime value is stored here rather than the raw text, unlike the
                        // string columns below.
                        jsonItemsDataRow[jsonItemsDataTable.operatedDateColumn] = operatedDate;
                    }

                    // set operatorName
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.operatorNameColumn.ToString()))
                    {
                        // Each value goes through Convert.ToString, so numbers or booleans in the
                        // JSON are stored as text.
                        jsonItemsDataRow[jsonItemsDataTable.operatorNameColumn] = Convert.ToString(jsonItemsElement[jsonItemsDataTable.operatorNameColumn.ToString()]);
                    }

                    // set operatorEmailAddress
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.operatorEmailAddressColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.operatorEmailAddressColumn] = Convert.ToString(jsonItemsElement[jsonItemsDataTable.operatorEmailAddressColumn.ToString()]);
                    }

                    // set clientType
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.clientTypeColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.clientTypeColumn] = Convert.ToString(jsonItemsElement[jsonItemsDataTable.clientTypeColumn.ToString()]);
                    }

                    // set clientAddress
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.clientAddressColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.clientAddressColumn] = Convert.ToString(jsonItemsElement[jsonItemsDataTable.clientAddressColumn.ToString()]);
                    }

                    // set targetObjectName
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.targetObjectNameColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.targetObjectNameColumn] = Convert.ToString(jsonItemsElement[jsonItemsDataTable.targetObjectNameColumn.ToString()]);
                    }

                    // set parentObjectId
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.parentObjectIdColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.parentObjectIdColumn] = Convert.ToString(jsonItemsElement[jsonItemsDataTable.parentObjectIdColumn.ToString()]);
                    }

                    // set parentObjectName
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.parentObjectNameColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.parentObjectNameColumn] = Convert.ToString(jsonItemsElement[jsonItemsDataTable.parentObjectNameColumn.ToString()]);
                    }

                    // set childObjectId
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.childObjectIdColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.childObjectIdColumn] = Convert.ToString(jsonItemsElement[jsonItemsDataTable.childObjectIdColumn.ToString()]);
                    }

                    // set childObjectName
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.childObjectNameColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.childObjectNameColumn] = Convert.ToString(jsonItemsElement[jsonItemsDataTable.childObjectNameColumn.ToString()]);
                    }

                    if (jsonItemsDataRow == null)
                    {
                        continue;
                    }

                    // Rows are added in the order of the "items" array.
                    jsonItemsDataTable.Rows.Add(jsonItemsDataRow);
                }

                // The returned table holds one row per array element, even when total and the
                // element count differ.
                return jsonItemsDataTable;
            }
            catch (Exception)
            {
                // Every exception from parsing, key lookup, casting or conversion is mapped to
                // this one code with an empty message, so callers cannot tell which step failed.
                throw new COMException(string.Empty, Constant.ERROR_JSONPARSEEXCEPTION);
            }
        }

        /// <summary>
        /// This method is used to convert json string to json object.<br />
        /// The json string is expected to hold a json object, which is returned as a dictionary.
        /// </summary>
        /// <param name="jsonText">json string.</param>
        /// <returns>deserialized json object.</returns>
        private static JavaScriptObject GetJSONObject(string jsonText)
        {
            // The cast expects a top-level JSON object. Array or scalar text throws here, and
            // GetDeserializedDataTable reports that as the parse COMException.
            return (JavaScriptObject)JavaScriptConvert.DeserializeObject(jsonText);
        }
    }
}
