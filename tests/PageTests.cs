/*
 * Covers traffic between the host control and its page: frame navigations to custom schemes turned
 * into NewMessage, scripts the control sends, reading and filling page fields, and mouse, drag and
 * double-click messages posted from the page. Facts set PageAnswer to a fixed script reply and
 * compare the last entries of browser.Scripts with the scripts they expect.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    public class PageTests
    {
        [Fact]
        public void FrameProtocolsRaiseNewMessage()
        {
            Ui.Run(async () =>
            {
                var control = await Ui.Show(Ui.Page());
                var messages = new List<string>();
                control.NewMessage += (s, message) => messages.Add(message);
                var browser = control.Browser();
                var framesLoaded = 0;
                browser.FrameNavigationCompleted += (s, e) => framesLoaded++;

                // Each custom-scheme frame load should raise NewMessage, and about:blank should
                // raise none. The first two addresses come back unchanged. The third address's
                // query becomes JSON, with url decoded from http%3A%2F%2Fa.b and n as the number
                // 5. Three frame completions are expected for the four frame navigations.
                await browser.NavigateFrameAsync("welmero://x");
                await browser.NavigateFrameAsync("weixin://x");
                await browser.NavigateFrameAsync("airdroid://open?url=http%3A%2F%2Fa.b&n=5");
                await browser.NavigateFrameAsync("about:blank");
                await Ui.Until(() => messages.Count == 3);

                Assert.Equal(new[] { "welmero://x", "weixin://x", "{\"action\":\"open\",\"url\":\"http://a.b\",\"n\":5}" }, messages);
                Assert.Equal(3, framesLoaded);
            });
        }

        [Fact]
        public void ScriptsReachThePage()
        {
            Ui.Run(async () =>
            {
                var control = await Ui.Show(Ui.Page());
                var browser = control.Browser();
                browser.PageAnswer = script => "\"<body>answer</body>\"";

                // The leading U+FEFF, the space and the trailing newline should be trimmed, and
                // the arguments joined as f(1,"a") with the string quoted.
                control.InvokeScript("\uFEFF document.title = 'x';\n");
                control.InvokeScript("f", 1, "a");
                control.GetHtmlBodyTask("document.body.outerHTML");
                control.ScrollTo(new System.Drawing.Point(0, 0));
                control.ScrollTo(new System.Drawing.Point(0, 120));

                // ScrollTo(0,0) must send nothing: the last four scripts run from the title script
                // to the scroll to 120, with no other scroll between them.
                var sent = browser.Scripts.Skip(browser.Scripts.Count - 4);
                Assert.Equal(new[] { "document.title = 'x';", "f(1,\"a\")", "document.body.outerHTML", "window.scrollTo({top: 120, behavior: 'smooth'});" }, sent);
                // The log line should hold the JSON answer exactly as returned, quotes included.
                await Ui.Until(() => Ui.Log().Contains("Html Body:\"<body>answer</body>\""));
            });
        }

        [Fact]
        public void PageFieldsAreReadAndFilled()
        {
            Ui.Run(async () =>
            {
                var control = await Ui.Show(Ui.Page());
                var browser = control.Browser();
                browser.PageAnswer = script => "\"abc\"";
                var got = new List<string>();
                control.GotDocumentElement += (s, value) => got.Add(value);

                control.GetInputElemByClassName("k");
                control.GetInputElemByTagName();
                control.GetElemInnerTextByClassName("k");
                await Ui.Until(() => got.Count == 3);
                // Each getter should raise GotDocumentElement once, with the JSON string "abc"
                // decoded to abc.
                Assert.Equal(new[] { "abc", "abc", "abc" }, got);

                control.SetInputElemByTagName("it's");
                control.SetInputElemByClassName("k", "it's");
                control.SetElemInnerTextByClassName("k", "it's");
                Assert.All(browser.Scripts.Skip(browser.Scripts.Count - 3), script => Assert.Contains("= 'it\\u0027s';", script));
            });
        }

        [Fact]
        public void PageMouseDragAndDoubleClickReachTheHost()
        {
            Ui.Run(async () =>
            {
                var completed = 0;
                var events = new List<string>();
                var control = await Ui.Show(Ui.Page(), c =>
                {
                    c.AllowMouseDown = true;
                    c.AllowDrop = true;
                    c.DocumentCompleted += (s, e) => completed++;
                    c.DoubleClick += (s, e) => events.Add("DoubleClick " + ((DocumentEventArgs)e).Contents);
                });
                var browser = control.Browser();
                await Ui.Until(() => completed == 1);
                // With AllowMouseDown and AllowDrop set in setup, the scripts sent by the first
                // DocumentCompleted should listen for mousedown, drop and dblclick.
                Assert.Contains(browser.Scripts, script => script.Contains("'mousedown'") && script.Contains("'drop'"));
                Assert.Contains(browser.Scripts, script => script.Contains("'dblclick'"));

                control.MouseDownDocument += (s, e) => events.Add($"MouseDown {e.X},{e.Y}");
                control.DragEnter += (s, e) => events.Add("DragEnter");
                control.DragOver += (s, e) => events.Add("DragOver");
                control.DragOverDocument += (s, e) => events.Add("DragOverDocument");
                control.DragDrop += (s, e) => events.Add("DragDrop " + string.Join(",", (string[])e.Data.GetData(DataFormats.FileDrop)));
                browser.PageAnswer = script => "{\"scrollX\":0,\"scrollY\":300,\"scrollWidth\":800,\"scrollHeight\":2000}";
                // Six posts should give six events. DragOver raises DragOverDocument before
                // DragOver, and DragDrop carries FileList as FileDrop data. The last post has no
                // type and raises nothing.
                browser.PostMessageFromPage("{\"type\":\"MouseDown\",\"x\":5,\"y\":6}");
                browser.PostMessageFromPage("{\"type\":\"DragEnter\",\"x\":1,\"y\":2}");
                browser.PostMessageFromPage("{\"type\":\"DragOver\",\"x\":1,\"y\":2}");
                browser.PostMessageFromPage("{\"type\":\"DragDrop\",\"x\":1,\"y\":2,\"FileList\":[\"a.txt\",\"b.txt\"]}");
                browser.PostMessageFromPage("{\"type\":\"DoubleClick\",\"x\":1,\"y\":1,\"element\":\"DIV\"}");
                browser.PostMessageFromPage("{\"x\":1,\"y\":1}");
                await Ui.Until(() => events.Count == 6);
                Assert.Equal(new[] { "MouseDown 5,6", "DragEnter", "DragOverDocument", "DragOver", "DragDrop a.txt,b.txt", "DoubleClick DIV" }, events);

                var navigated = 0;
                control.Navigated += (s, e) => navigated++;
                control.Navigate(Ui.Page());
                await Ui.Until(() => navigated == 1);
                EdgeView.Create(Ui.Page(), 800, 600, "").Dispose();
                // The scroll answer's scrollY of 300 should come back as a smooth scroll to 300
                // after navigating away and going Back, with a fresh control created and disposed
                // in between.
                control.Back();
                await Ui.Until(() => browser.Scripts.Last() == "window.scrollTo({top: 300, behavior: 'smooth'});");
            });
        }
    }
}
