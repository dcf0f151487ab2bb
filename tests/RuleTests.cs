/*
 * Checks three library rules, using the shared UI thread where needed. It tests how FormatUrl
 * completes addresses, that JsonParser accepts only JSON objects and writes them compact or
 * indented, and that a control created with a bad address reports the failure through
 * UncaughtError instead of throwing.
 */
using System.IO;
using quameVik.CoreCefSharp.Extension;
using quameVik.CoreCefSharp.Json;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    public class RuleTests
    {
        [Fact]
        public void FormatUrlMakesAbsoluteAddresses()
        {
            var path = Path.Combine(Path.GetTempPath(), "a b.html");
            Assert.Equal("about:blank", "about:blank".FormatUrl());
            Assert.Equal("https://a.b/c", "https://a.b/c".FormatUrl());
            Assert.Equal("http://localhost:8080/x", "localhost:8080/x".FormatUrl());
            Assert.Equal("http://a.b", "a.b".FormatUrl());
            Assert.Equal("file://" + path.Replace(" ", "%20"), path.FormatUrl());
        }

        [Fact]
        public void JsonParserReadsObjectsOnlyAndIndentsWhenAsked()
        {
            Assert.Null(JsonParser.ParseString("null"));
            Assert.Null(JsonParser.ParseString("[1]"));
            Assert.Null(JsonParser.ParseString("{broken"));

            var json = JsonParser.ParseString("{\"a\":{\"b\":[\"x\",2.5]},\"c\":\"d\"}");
            Assert.Equal("{\"a\":{\"b\":[\"x\",2.5]},\"c\":\"d\"}", JsonParser.SaveString(json));
            Assert.True(json.ConvertJsonValue("c", out string c) && c == "d");
            Assert.False(json.ConvertJsonValue("c", out int _));

            // InnerFormatJson is static, so the finally sets it back to compact output for the
            // other tests.
            CefSharpSetting.InnerFormatJson = true;
            try
            {
                Assert.Equal("{\n  \"n\":5\n}".Replace("\n", System.Environment.NewLine), JsonParser.SaveString(new JsonObject { { "n", 5 } }));
            }
            finally
            {
                CefSharpSetting.InnerFormatJson = false;
            }
        }

        [Fact]
        public void AFailedStartRaisesUncaughtError()
        {
            Ui.Run(async () =>
            {
                UncaughtEventArgs error = null;
                // The handler is attached only after Create returns, so the UriFormatException has
                // to arrive later through UncaughtError, not be thrown from Create itself.
                var control = EdgeView.Create("not an address", 800, 600, "");
                control.UncaughtError += (s, e) => error = e;
                await Ui.Until(() => error != null);
                Assert.IsType<System.UriFormatException>(error.Exception);
            });
        }
    }
}
