/*
 * Drives PostItForm, a tray window hosting a WebView2 page, through its config file, page
 * messages, permission and new-window requests, tray menu items and border hit testing. NewConfig
 * gives each test a fresh folder under XDG_CONFIG_HOME, which is process-wide, so tests run one at
 * a time. TestForm sends hit-test messages to WndProc, clicks tray menu items by text and finds
 * the WebView2 control.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs under Mono and Xvfb; each test has its own config folder (XDG_CONFIG_HOME).
public class TrayTests
{
    class TestForm : PostItForm
    {
        public TestForm() : base(new EventWaitHandle(false, EventResetMode.AutoReset), false) { }

        public int HitTest(int x, int y)
        {
            Point p = PointToScreen(new Point(x, y));
            // Packs the screen point with Y in the high 16 bits and X in the low 16, so (300, 5)
            // gives 5×65536+300 = 327980; the result is the code WndProc leaves in Result.
            var m = Message.Create(Handle, 0x0084, IntPtr.Zero, (IntPtr)((p.Y << 16) | (p.X & 0xFFFF)));
            WndProc(ref m);
            return m.Result.ToInt32();
        }

        public void ClickItem(string item)
        {
            // The tray icon is a private field of PostItForm and is read by reflection; First
            // throws if no menu item has exactly that text.
            var tray = (NotifyIcon)typeof(PostItForm).GetField("tray", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this);
            tray.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
        }

        public WebView2 Web { get { return Controls.OfType<WebView2>().Single(); } }
    }

    static string NewConfig(string cfg)
    {
        string dir = Path.Combine(Path.GetTempPath(), "postit-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "PostIt"));
        if (cfg != null) File.WriteAllText(Path.Combine(dir, "PostIt", "app.cfg"), cfg);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        return Path.Combine(dir, "PostIt", "app.cfg");
    }

    static TestForm Shown(string cfg)
    {
        NewConfig(cfg);
        var form = new TestForm();
        form.Show();
        return form;
    }

    [Fact]
    public void PageGetsTheKeyInItsFragmentAndTheKeyIsErased()
    {
        string path = NewConfig("url=http://127.0.0.1:9/n\nkey=a b\n");
        using (var form = new TestForm())
        {
            form.Show();
            // The key is percent-encoded into the URL fragment as s=, and once the form is shown
            // it is gone from both the file and Config.
            Assert.Equal("http://127.0.0.1:9/n#s=a%20b", form.Web.Source.AbsoluteUri);
            Assert.True(form.Web.CoreWebView2.Settings.IsPasswordAutosaveEnabled);
            Assert.DoesNotContain("a b", File.ReadAllText(path));
            Assert.Equal("", new Config().Get("key", ""));
        }
    }

    [Fact]
    public void PageMessagesPinHideAndReady()
    {
        using (var form = Shown("url=http://127.0.0.1:9/\n"))
        {
            var core = form.Web.CoreWebView2;
            core.PostMessageFromPage("ready");
            // "ready" makes the form post the current pin state back; "pin" sets TopMost, posts
            // "pinned:1" and saves topmost=1. A numeric message is then posted before "hide",
            // which still hides the form.
            Assert.Equal("pinned:0", core.LastPostedMessage);
            core.PostMessageFromPage("pin");
            Assert.True(form.TopMost);
            Assert.Equal("pinned:1", core.LastPostedMessage);
            Assert.Equal("1", new Config().Get("topmost", "0"));
            core.PostMessageFromPage(42);
            core.PostMessageFromPage("hide");
            Assert.False(form.Visible);
        }
    }

    [Fact]
    public void OnlyTheSitesMicrophoneIsAllowedAndNewWindowsAreAlwaysHandled()
    {
        using (var form = Shown("url=http://127.0.0.1:9/n\n"))
        {
            var core = form.Web.CoreWebView2;
            // The microphone is allowed for the configured origin whatever the path, but another
            // port or a camera request stays at Default; new windows are marked handled even for a
            // file URI or a string that is not a URI.
            Assert.Equal(CoreWebView2PermissionState.Allow, core.RequestPermission(CoreWebView2PermissionKind.Microphone, "http://127.0.0.1:9/other").State);
            Assert.Equal(CoreWebView2PermissionState.Default, core.RequestPermission(CoreWebView2PermissionKind.Microphone, "http://127.0.0.1:8/n").State);
            Assert.Equal(CoreWebView2PermissionState.Default, core.RequestPermission(CoreWebView2PermissionKind.Camera, "http://127.0.0.1:9/n").State);
            Assert.True(core.RequestNewWindow("file:///etc/passwd").Handled);
            Assert.True(core.RequestNewWindow("not a uri").Handled);
        }
    }

    [Fact]
    public void CloseHidesAndSairClosesAndSavesBounds()
    {
        using (var form = Shown("x=100\ny=110\nw=200\nh=210\n"))
        {
            Assert.Equal(new Rectangle(100, 110, 200, 210), form.Bounds);
            // Close only hides the form; "Sair" disposes it and writes the bounds it had at that
            // moment to x, y, w and h.
            form.Close();
            Assert.True(!form.IsDisposed && !form.Visible);
            form.ClickItem("Mostrar / esconder");
            Assert.True(form.Visible);
            form.Bounds = new Rectangle(120, 130, 220, 230);
            form.ClickItem("Sair");
            Assert.True(form.IsDisposed);
            var cfg = new Config();
            Assert.Equal(new[] { 120, 130, 220, 230 }, new[] { "x", "y", "w", "h" }.Select(k => cfg.GetInt(k, 0)));
        }
    }

    [Fact]
    public void TrayMenuSavesTopMostAndTheRunKey()
    {
        // The Run value is removed first, without throwing if it is absent, so each later click of
        // "Iniciar com o Windows" flips it from a known start: the first adds it, the second
        // removes it.
        using (var run = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            run.DeleteValue("PostIt", false);
        using (var form = Shown(null))
        {
            form.ClickItem("Sempre por cima");
            Assert.True(form.TopMost);
            Assert.Equal("1", new Config().Get("topmost", ""));
            form.ClickItem("Iniciar com o Windows");
            using (var run = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.NotNull(run.GetValue("PostIt"));
            form.ClickItem("Iniciar com o Windows");
            using (var run = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Null(run.GetValue("PostIt"));
        }
    }

    [Fact]
    public void OffScreenPlacementMovesToTheTopRightOfThePrimaryScreen()
    {
        NewConfig("x=-5000\ny=-5000\nw=300\nh=380\n");
        using (var form = new TestForm())
        {
            Rectangle work = Screen.PrimaryScreen.WorkingArea;
            // Bounds at -5000,-5000 are replaced by the saved size placed 24 pixels in from the
            // working area's top and right: with a right edge of 1920, x becomes 1920−300−24 =
            // 1596. This happens in the constructor, before Show.
            Assert.Equal(new Rectangle(work.Right - 324, work.Top + 24, 300, 380), form.Bounds);
        }
    }

    [Fact]
    public void EdgesHitTestAsResizeHandles()
    {
        using (var form = Shown("x=100\ny=100\nw=300\nh=380\n"))
        {
            Assert.Equal(13, form.HitTest(1, 1));      // HTTOPLEFT
            Assert.Equal(14, form.HitTest(296, 2));    // HTTOPRIGHT
            Assert.Equal(17, form.HitTest(299, 379));  // HTBOTTOMRIGHT
            Assert.Equal(10, form.HitTest(0, 100));    // HTLEFT
            Assert.Equal(11, form.HitTest(295, 100));  // HTRIGHT
            Assert.Equal(15, form.HitTest(100, 377));  // HTBOTTOM
            // On this 300-wide form, x 295 still hits the right edge but 294 does not, so the
            // right band is the last five columns.
            Assert.NotEqual(11, form.HitTest(294, 100));
        }
    }

    [Fact]
    public void ConfigRules()
    {
        NewConfig("noequals\n=empty key\n a = b=c \nn=1\nn=2\nblank=\nbad=x\n");
        var cfg = new Config();
        // Keys and values are trimmed and split at the first '=', lines without '=' or with an
        // empty key are ignored, the later of two equal keys wins, and an empty or non-numeric
        // value gives the default.
        Assert.Equal("b=c", cfg.Get("a", "?"));
        Assert.Equal("?", cfg.Get("noequals", "?"));
        Assert.Equal("?", cfg.Get("", "?"));
        Assert.Equal(2, cfg.GetInt("n", 0));
        Assert.Equal("def", cfg.Get("blank", "def"));
        Assert.Equal(7, cfg.GetInt("bad", 7));
    }
}
