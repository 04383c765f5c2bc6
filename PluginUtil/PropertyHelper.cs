/*
 * Converts property objects to and from JSON with Json.NET; empty input or the text "null"
 * deserializes to a new default instance instead of null.
 */
using Newtonsoft.Json;

namespace PluginUtil
{
    public static class PropertyHelper
    {
        public static T Deserialize<T>(string json) where T : class, new()
        {
            return (string.IsNullOrEmpty(json) || string.Equals(json, "null")) ? new T() : JsonConvert.DeserializeObject<T>(json);
        }
        public static string Serialize(this object propObj)
        {
            return propObj == null ? null : JsonConvert.SerializeObject(propObj);
        }
    }
}
