/*
 * Gives operation history rows a typed schema: a DataSet with a nested DataTable named "JsonItems"
 * whose eleven columns are created in its constructor. The columns are exposed as get-only
 * properties, so callers reach them by property rather than by a name string.
 */
using System;
using System.Data;

namespace DWWFPushNotifyLib.Json.Data
{
    /// <summary>
    /// Typed data set of the operation history items read from the events JSON.
    /// </summary>
    public class jsondatacollection : DataSet
    {
        /// <summary>
        /// One row per item of "items".
        /// </summary>
        public class JsonItemsDataTable : DataTable
        {
            /// <summary>
            /// The base constructor sets the table name; the columns are added in this order, so
            /// their ordinals run from eventType at 0 to childObjectName at 10.
            /// </summary>
            public JsonItemsDataTable()
                : base("JsonItems")
            {
                eventTypeColumn = Columns.Add("eventType", typeof(string));
                // operatedDate is the only DateTime column, so a value stored in it must convert
                // to DateTime; every other column holds strings.
                operatedDateColumn = Columns.Add("operatedDate", typeof(DateTime));
                operatorNameColumn = Columns.Add("operatorName", typeof(string));
                operatorEmailAddressColumn = Columns.Add("operatorEmailAddress", typeof(string));
                clientTypeColumn = Columns.Add("clientType", typeof(string));
                clientAddressColumn = Columns.Add("clientAddress", typeof(string));
                targetObjectNameColumn = Columns.Add("targetObjectName", typeof(string));
                parentObjectIdColumn = Columns.Add("parentObjectId", typeof(string));
                parentObjectNameColumn = Columns.Add("parentObjectName", typeof(string));
                childObjectIdColumn = Columns.Add("childObjectId", typeof(string));
                childObjectNameColumn = Columns.Add("childObjectName", typeof(string));
            }

            public DataColumn eventTypeColumn { get; }

            public DataColumn operatedDateColumn { get; }

            public DataColumn operatorNameColumn { get; }

            public DataColumn operatorEmailAddressColumn { get; }

            public DataColumn clientTypeColumn { get; }

            public DataColumn clientAddressColumn { get; }

            public DataColumn targetObjectNameColumn { get; }

            public DataColumn parentObjectIdColumn { get; }

            public DataColumn parentObjectNameColumn { get; }

            public DataColumn childObjectIdColumn { get; }

            public DataColumn childObjectNameColumn { get; }
        }
    }
}
