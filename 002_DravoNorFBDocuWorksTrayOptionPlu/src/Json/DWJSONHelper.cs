namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json
{
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Converts between JSON text and JSONDictionary / JSONCollection on Newtonsoft.Json.
    /// Objects become JSONDictionary, arrays JSONCollection, a JSON null the text "null", and
    /// other values their string, number or boolean.
    /// </summary>
    [ComVisible(false)]
    public static class DWJSONHelper
    {
        /// <summary>
        /// Deserialize a json object.
        /// </summary>
        /// <param name="json">json string.</param>
        /// <returns>dictionary, or null when the text is not a json object.</returns>
        public static JSONDictionary DeserializeObject(string json)
        {
            return FromToken(Parse(json)) as JSONDictionary;
        }

        /// <summary>
        /// Deserialize a json array.
        /// </summary>
        /// <param name="json">json string.</param>
        /// <returns>list, or null when the text is not a json array.</returns>
        public static JSONCollection DeserializeArray(string json)
        {
            return FromToken(Parse(json)) as JSONCollection;
        }

        /// <summary>
        /// Serialize a dictionary to a json object.
        /// </summary>
        /// <param name="json">dictionary.</param>
        /// <returns>json string.</returns>
        public static string SerializeObject(JSONDictionary json)
        {
            return ToToken(json).ToString(Formatting.None);
        }

        /// <summary>
        /// Serialize a list to a json array.
        /// </summary>
        /// <param name="json">list.</param>
        /// <returns>json string.</returns>
        public static string SerializeArray(JSONCollection json)
        {
            return ToToken(json).ToString(Formatting.None);
        }

        /// <summary>
        /// Reads json text, keeping date strings as strings.
        /// </summary>
        private static JToken Parse(string json)
        {
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    return JToken.ReadFrom(reader);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object FromToken(JToken token)
        {
            if (token == null)
            {
                return null;
            }

            switch (token.Type)
            {
                case JTokenType.Object:
                    JSONDictionary dictionary = new JSONDictionary();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        dictionary.Add(property.Name, FromToken(property.Value));
                    }

                    return dictionary;
                case JTokenType.Array:
                    JSONCollection collection = new JSONCollection();
                    foreach (JToken item in (JArray)token)
                    {
                        collection.Add(FromToken(item));
                    }

                    return collection;
                case JTokenType.Null:
                    return Constant.PollingNull;
                default:
                    return ((JValue)token).Value;
            }
        }

        private static JToken ToToken(object value)
        {
            IDictionary<string, object> dictionary = value as IDictionary<string, object>;
            if (dictionary != null)
            {
                JObject jsonObject = new JObject();
                foreach (KeyValuePair<string, object> pair in dictionary)
                {
                    jsonObject.Add(pair.Key, ToToken(pair.Value));
                }

                return jsonObject;
            }

            List<object> list = value as List<object>;
            if (list != null)
            {
                JArray jsonArray = new JArray();
                foreach (object item in list)
                {
                    jsonArray.Add(ToToken(item));
                }

                return jsonArray;
            }

            string text = value as string;
            return new JValue(text != null ? JSONEncode.StrDecode(text) : value);
        }
    }
}
