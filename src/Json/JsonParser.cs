using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using quameVik.CoreCefSharp.Logger;

namespace quameVik.CoreCefSharp.Json
{
    public static class JsonParser
    {
        /// <summary>
        ///     The JSON object the text holds, or null where it holds none
        /// </summary>
        public static JsonObject ParseString(string text)
        {
            try
            {
                return Wrap(new JavaScriptSerializer().DeserializeObject(text)) as JsonObject;
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(ParseString));
                return null;
            }
        }

        /// <summary>
        ///     JSON text, indented where CefSharpSetting.InnerFormatJson is set
        /// </summary>
        public static string SaveString(JsonObject json)
        {
            return Write(json, CefSharpSetting.InnerFormatJson ? "" : null);
        }

        private static object Wrap(object value)
        {
            switch (value)
            {
                case string text:
                    return new JsonString(text);
                case Dictionary<string, object> map:
                    var json = new JsonObject();
                    foreach (var item in map) json.Add(item.Key, Wrap(item.Value));
                    return json;
                case object[] items:
                    var array = new JsonArray();
                    array.AddRange(items.Select(Wrap));
                    return array;
                default:
                    return value;
            }
        }

        private static string Write(object value, string indent)
        {
            var inner = indent == null ? null : indent + "  ";
            var newLine = indent == null ? "" : Environment.NewLine;
            var serializer = new JavaScriptSerializer();
            switch (value)
            {
                case JsonObject json:
                    return "{" + string.Join(",", json.Select(item =>
                        newLine + inner + serializer.Serialize(item.Key) + ":" + Write(item.Value, inner))) + newLine + indent + "}";
                case JsonArray array:
                    return "[" + string.Join(",", array.Select(item => newLine + inner + Write(item, inner))) + newLine + indent + "]";
                case JsonString text:
                    return serializer.Serialize(text.Value);
                default:
                    return serializer.Serialize(value);
            }
        }
    }
}
