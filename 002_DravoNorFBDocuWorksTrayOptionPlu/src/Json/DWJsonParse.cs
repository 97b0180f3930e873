using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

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
                    return null;
                }

                // Overlimited, so set blnlimited true.
                blnlimited = Convert.ToBoolean(jsonDictionary["limited"]);

                // "items": [{item1}, {object2}, {object3}, ....],
                JavaScriptArray jsonItemsList = jsonDictionary["items"] as JavaScriptArray;

                for (int i = 0; i < jsonItemsList.Count; i++)
                {
                    DataRow jsonItemsDataRow = jsonItemsDataTable.NewRow();

                    // convert Object between "[{" and "}]" to Dictionary<string, Object>
                    JavaScriptObject jsonItemsElement = jsonItemsList[i] as JavaScriptObject;

                    // set eventType
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.eventTypeColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.eventTypeColumn] = jsonItemsElement[jsonItemsDataTable.eventTypeColumn.ToString()].ToString();
                    }

                    // set operatedDate
                    DateTime operatedDate;
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.operatedDateColumn.ToString()) &&
                        DateTime.TryParse(jsonItemsElement[jsonItemsDataTable.operatedDateColumn.ToString()].ToString(), out operatedDate))
                    {                        
                        jsonItemsDataRow[jsonItemsDataTable.operatedDateColumn] = operatedDate;
                    }

                    // set operatorName
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.operatorNameColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.operatorNameColumn] = jsonItemsElement[jsonItemsDataTable.operatorNameColumn.ToString()].ToString();
                    }

                    // set operatorEmailAddress
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.operatorEmailAddressColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.operatorEmailAddressColumn] = jsonItemsElement[jsonItemsDataTable.operatorEmailAddressColumn.ToString()].ToString();
                    }

                    // set clientType
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.clientTypeColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.clientTypeColumn] = jsonItemsElement[jsonItemsDataTable.clientTypeColumn.ToString()].ToString();
                    }

                    // set clientAddress
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.clientAddressColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.clientAddressColumn] = jsonItemsElement[jsonItemsDataTable.clientAddressColumn.ToString()].ToString();
                    }

                    // set targetObjectName
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.targetObjectNameColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.targetObjectNameColumn] = jsonItemsElement[jsonItemsDataTable.targetObjectNameColumn.ToString()].ToString();
                    }

                    // set parentObjectId
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.parentObjectIdColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.parentObjectIdColumn] = jsonItemsElement[jsonItemsDataTable.parentObjectIdColumn.ToString()].ToString();
                    }

                    // set parentObjectName
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.parentObjectNameColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.parentObjectNameColumn] = jsonItemsElement[jsonItemsDataTable.parentObjectNameColumn.ToString()].ToString();
                    }

                    // set childObjectId
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.childObjectIdColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.childObjectIdColumn] = jsonItemsElement[jsonItemsDataTable.childObjectIdColumn.ToString()].ToString();
                    }

                    // set childObjectName
                    if (jsonItemsElement.ContainsKey(jsonItemsDataTable.childObjectNameColumn.ToString()))
                    {
                        jsonItemsDataRow[jsonItemsDataTable.childObjectNameColumn] = jsonItemsElement[jsonItemsDataTable.childObjectNameColumn.ToString()].ToString();
                    }

                    if (jsonItemsDataRow == null)
                    {
                        continue;
                    }

                    jsonItemsDataTable.Rows.Add(jsonItemsDataRow);
                }

                return jsonItemsDataTable;
            }
            catch (Exception)
            {
                throw new COMException(string.Empty, -2147155690);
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
            return (JavaScriptObject)JavaScriptConvert.DeserializeObject(jsonText);
        }
    }
}
