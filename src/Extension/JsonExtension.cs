using System;
using System.Globalization;
using quameVik.CoreCefSharp.Json;
using quameVik.CoreCefSharp.Logger;

namespace quameVik.CoreCefSharp.Extension
{
    public static class JsonExtension
    {
        public static string ConvertJsonString(this JsonObject json, string key)
        {
            return json.ConvertJsonValue(key, out string value) ? value : null;
        }

        public static bool ConvertJsonValue<T>(this JsonObject json, string key, out T value)
        {
            value = default;
            var raw = json.GetValue(key);
            if (raw is JsonString text) raw = text.Value;
            if (raw == null) return false;
            if (raw is T typed)
            {
                value = typed;
                return true;
            }

            try
            {
                value = (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(ConvertJsonValue));
                return false;
            }
        }
    }
}
