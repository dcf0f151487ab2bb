/*
 * Checks that the control lays out inside its parents and passes size and appearance settings to
 * its WebView2 child. It also checks which key presses the child lets reach the page. The key fact
 * raises the protected OnKeyDown through reflection and reads back Handled.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    public class ControlTests
    {
        [Fact]
        public void LayoutFollowsTheParents()
        {
            Ui.Run(async () =>
            {
                var control = EdgeView.Create(Ui.Page(), 800, 600, "");
                control.ShowLoadingWait = false;
                // With ShowLoadingWait off, the WebView2 should be the only child control.
                Assert.Single(control.Controls);
                control.BodySize = new Size(20, 40);
                var panel = new Panel { Dock = DockStyle.Fill };
                panel.Controls.Add(control);
                var form = new Form { Size = new Size(800, 600) };
                form.Controls.Add(panel);
                form.Show();
                var webView = control.Controls.OfType<WebView2>().Single();

                // Shrinking the form to 700x500 should leave the control, the panel and the
                // browser all at 680x460, which is 20 narrower and 40 shorter than the form.
                form.Size = new Size(700, 500);
                Assert.Equal(new Size(680, 460), control.Size);
                Assert.Equal(new Size(680, 460), panel.Size);
                Assert.Equal(new Size(680, 460), webView.Size);

                // With KeepParentSize on, the control still tracks the form (600x400 gives
                // 580x360) but no longer matches the panel.
                control.KeepParentSize = true;
                form.Size = new Size(600, 400);
                Assert.Equal(new Size(580, 360), control.Size);
                Assert.NotEqual(control.Size, panel.Size);

                // With IsResized off, the fixed 300x200 size sticks, and each setting should reach
                // the WebView2. The float 1.5f reads back as the double 1.5.
                control.IsResized = false;
                control.Width = 300;
                control.Height = 200;
                control.BackColor = Color.Red;
                control.ZoomFactor = 1.5f;
                control.AllowWebBrowserDrop = true;
                Assert.Equal(new Size(300, 200), webView.Size);
                Assert.Equal(Color.Red, webView.BackColor);
                Assert.Equal(1.5, webView.ZoomFactor);
                Assert.True(webView.AllowExternalDrop);

                // Hiding the control should also hide the WebView2 and the parent panel.
                control.Visible = false;
                Assert.False(webView.Visible);
                Assert.False(panel.Visible);
            });
        }

        [Fact]
        public void OnlyEditingAndDevToolsKeysReachThePage()
        {
            Ui.Run(async () =>
            {
                var control = await Ui.Show(Ui.Page());
                var webView = control.Controls.OfType<WebView2>().Single();
                var onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);

                bool Swallowed(Keys keys)
                {
                    var e = new KeyEventArgs(keys);
                    onKeyDown.Invoke(webView, new object[] { e });
                    return e.Handled;
                }

                // Ctrl+C and F12 should pass through unhandled, while Ctrl+P, Alt+F4 and a plain
                // letter are swallowed.
                Assert.False(Swallowed(Keys.Control | Keys.C));
                Assert.True(Swallowed(Keys.Control | Keys.P));
                Assert.True(Swallowed(Keys.Alt | Keys.F4));
                Assert.False(Swallowed(Keys.F12));
                Assert.True(Swallowed(Keys.Q));
            });
        }
    }
}
