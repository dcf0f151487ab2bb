/*
 * Drives the control through history, cancelled navigations and failed loads, using a local Server
 * and pages from Ui.Page(). Each fact subscribes to Navigated or NavigateError and starts
 * navigations. It then checks the event counts, the addresses the events carry, and the request
 * paths Server recorded, in order.
 */
using System.Collections.Generic;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void NavigateMovesThroughTheHistory()
        {
            Ui.Run(async () =>
            {
                using (var server = new Server())
                {
                    var first = Ui.Page();
                    var control = await Ui.Show(first);
                    var navigated = new List<string>();
                    control.Navigated += (s, e) => navigated.Add(e.Url);

                    control.Navigate(server.Root + "page");
                    await Ui.Until(() => navigated.Count == 1);
                    Assert.Equal("http://" + server.Root + "page", navigated[0]);
                    Assert.True(control.CanGoBack);

                    // Back returns to the first page, leaving forward history and no back history.
                    control.Back();
                    await Ui.Until(() => navigated.Count == 2);
                    Assert.Equal(first, navigated[1]);
                    Assert.True(control.CanGoForward);
                    Assert.False(control.CanGoBack);

                    control.Forward();
                    await Ui.Until(() => navigated.Count == 3);
                    control.Reload();
                    await Ui.Until(() => navigated.Count == 4);
                    // The server saw /page three times: on the first visit, on Forward and on
                    // Reload. Forward reached the newest entry, so nothing is left ahead.
                    Assert.Equal(new[] { "/page", "/page", "/page" }, server.Requests);
                    Assert.False(control.CanGoForward);

                    LoadErrorEventArgs error = null;
                    control.NavigateError += (s, e) => error = e;
                    // The slow request is the fourth one the server records. Stopping it should
                    // raise NavigateError while Navigated stays at 4, one each for navigate, back,
                    // forward and reload.
                    control.Navigate("http://" + server.Root + "slow");
                    await Ui.Until(() => server.Requests.Count == 4);
                    control.Stop();
                    await Ui.Until(() => error != null);
                    Assert.Equal(4, navigated.Count);
                }
            });
        }

        [Fact]
        public void WelmeroAndAFourthRedirectAreCancelled()
        {
            Ui.Run(async () =>
            {
                using (var server = new Server())
                {
                    var control = await Ui.Show(Ui.Page());
                    var errors = 0;
                    control.NavigateError += (s, e) => errors++;

                    // The welmero scheme should be cancelled, raising one NavigateError and
                    // setting Cancel.
                    control.Navigate("welmero://open");
                    await Ui.Until(() => errors == 1);
                    Assert.True(control.Cancel);

                    // redirect/3 follows three redirects down to /redirect/0 and loads. redirect/5
                    // goes 5, 4, 3, 2, and the fourth redirect, to /redirect/1, is cancelled as
                    // the second error.
                    control.Navigate("http://" + server.Root + "redirect/3");
                    var navigated = false;
                    control.Navigated += (s, e) => navigated = true;
                    await Ui.Until(() => navigated);

                    control.Navigate("http://" + server.Root + "redirect/5");
                    await Ui.Until(() => errors == 2);
                    Assert.Equal(new[] { "/redirect/3", "/redirect/2", "/redirect/1", "/redirect/0", "/redirect/5", "/redirect/4", "/redirect/3", "/redirect/2" },
                        server.Requests);
                }
            });
        }

        [Fact]
        public void FailedLoadsRaiseNavigateError()
        {
            Ui.Run(async () =>
            {
                var control = await Ui.Show(Ui.Page());
                var errors = new List<LoadErrorEventArgs>();
                control.NavigateError += (s, e) => errors.Add(e);
                // The port from Server.FreePort() is expected to have no listener, and the
                // .missing.html address is expected to name no file.
                var refused = $"http://127.0.0.1:{Server.FreePort()}/";
                var missing = Ui.Page().Replace(".html", ".missing.html");

                control.Navigate(refused);
                await Ui.Until(() => errors.Count == 1);
                control.Navigate(missing);
                await Ui.Until(() => errors.Count == 2);

                // The refused connection should map to ConnectionFailed with its error text and
                // keep the exact URL. For the missing page, only the URL is checked.
                Assert.Equal(CefErrorCode.ConnectionFailed, errors[0].ErrorCode);
                Assert.Equal("Indicates that a connection to the destination was not established.", errors[0].ErrorText);
                Assert.Equal(refused, errors[0].FailedUrl);
                Assert.Equal(missing, errors[1].FailedUrl);
            });
        }
    }
}
