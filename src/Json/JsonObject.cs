using System.Collections.Generic;

namespace quameVik.CoreCefSharp.Json
{
    public class JsonObject : Dictionary<string, object>
    {
    }
}
