namespace quameVik.CoreCefSharp.Json
{
    public class JsonString
    {
        public JsonString(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
