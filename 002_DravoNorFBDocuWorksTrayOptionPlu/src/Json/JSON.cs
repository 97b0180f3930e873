namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// SerializeObejct.
    /// </summary>
    [System.Serializable]
    [ComVisible(false)]
    public class JSONDictionary : Dictionary<string, object>
    {
        /// <summary>
        /// Deserialize a json string to a dictionary.
        /// </summary>
        /// <param name="json">string.</param>
        /// <returns>Dictionary.</returns>
        public static JSONDictionary FromObject(string json)
        {
            return DWJSONHelper.DeserializeObject(json);
        }

        /// <summary>
        /// Override Add method to make member field str.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public new void Add(string key, object value)
        {
            // The type is matched by its short name, and Add hides Dictionary.Add. Calls made
            // through a Dictionary<string, object> or IDictionary reference bypass this method.
            if (value != null && value.GetType().Name == "String")
            {
                value = value.ToString();
            }

            base.Add(key, value);
        }

        /// <summary>
        /// Override ToString method to make string.
        /// </summary>
        /// <returns>return converted string.</returns>
        public override string ToString()
        {
            // This serialized text is what PollingTarget sends as the request body.
            return DWJSONHelper.SerializeObject(this);
        }
    }

    /// <summary>
    /// SerializeArray.
    /// </summary>
    [ComVisible(false)]
    public class JSONCollection : List<object>
    {
        /// <summary>
        /// Override Add method to make member field str.
        /// </summary>
        /// <param name="item">serialize target item.</param>
        public new void Add(object item)
        {
            // Add hides List<object>.Add rather than overriding it. A call made through a
            // List<object> or IList reference skips the encoding.
            if (item != null && item.GetType().Name.Equals("String"))
            {
                // Strings added to a collection pass through StrEncodeForDeserialize, while
                // JSONDictionary.Add stores strings unchanged. Values placed in an array are
                // therefore encoded differently from values placed in an object.
                item = JSONEncode.StrEncodeForDeserialize(item.ToString());
            }

            base.Add(item);
        }

        /// <summary>
        /// Override ToString method to make string.
        /// </summary>
        /// <returns>return converted string.</returns>
        public override string ToString()
        {
            return DWJSONHelper.SerializeArray(this);
        }

        /// <summary>
        /// Deserialize a json string to a list.
        /// </summary>
        /// <param name="json">string.</param>
        /// <returns>List.</returns>
        public static JSONCollection FromObject(string json)
        {
            return DWJSONHelper.DeserializeArray(json);
        }
    }
}
