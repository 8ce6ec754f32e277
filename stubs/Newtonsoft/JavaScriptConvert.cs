// Stand-in for the old Newtonsoft.Json names (JavaScriptConvert, JavaScriptObject) that no served
// Newtonsoft.Json has: they hand on to Json.NET 13.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json
{
    /// <summary>A JSON object: a dictionary of its values.</summary>
    public class JavaScriptObject : Dictionary<string, object> { }

    public static class JavaScriptConvert
    {
        public static void SerializeObject(TextWriter writer, object value, JsonConverter[] converters)
        {
            JsonSerializer.Create(new JsonSerializerSettings { Converters = converters.ToList() }).Serialize(writer, value);
        }

        /// <summary>An object becomes a JavaScriptObject, an array a List&lt;object&gt;.</summary>
        public static object DeserializeObject(string json)
        {
            return ToPlain(JToken.Parse(json));
        }

        private static object ToPlain(JToken token)
        {
            if (token is JObject)
            {
                var result = new JavaScriptObject();
                foreach (var property in (JObject)token)
                    result[property.Key] = ToPlain(property.Value);
                return result;
            }
            if (token is JArray)
                return token.Select(ToPlain).ToList();
            return ((JValue)token).Value;
        }
    }
}
