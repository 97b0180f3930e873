// Stand-in: the legacy Json.NET types JavaScriptObject, JavaScriptArray and
// JavaScriptConvert.DeserializeObject, which no served Newtonsoft.Json version has any more.
// They hand the work on to Newtonsoft.Json 13.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json
{
    /// <summary>
    /// A JSON object: property name to value.
    /// </summary>
    public class JavaScriptObject : Dictionary<string, object>
    {
    }

    /// <summary>
    /// A JSON array.
    /// </summary>
    public class JavaScriptArray : List<object>
    {
    }

    /// <summary>
    /// Reads JSON text into JavaScriptObject, JavaScriptArray and plain values.
    /// </summary>
    public static class JavaScriptConvert
    {
        /// <summary>
        /// Deserializes JSON text; date strings stay strings. Malformed text throws
        /// JsonReaderException.
        /// </summary>
        public static object DeserializeObject(string value)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(value)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return Convert(JToken.ReadFrom(reader));
            }
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JavaScriptObject jsonObject = new JavaScriptObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        jsonObject[property.Name] = Convert(property.Value);
                    }

                    return jsonObject;
                case JTokenType.Array:
                    JavaScriptArray jsonArray = new JavaScriptArray();
                    foreach (JToken item in (JArray)token)
                    {
                        jsonArray.Add(Convert(item));
                    }

                    return jsonArray;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
