using System.Collections.Generic;

namespace quameVik.CoreCefSharp.Json
{
    public class JsonArray : List<object>
    {
    }
}
