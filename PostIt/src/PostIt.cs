/*
 * A single-instance tray app that hosts a web page in a borderless, resizable WebView2 window.
 * Main claims a named mutex; a second launch only signals a named event, and the running form's
 * background thread turns that signal into ShowAndFocus on the UI thread. Config reads and writes
 * a key=value file that the form uses for window bounds, the pin state and the start URL. The page
 * and the form exchange plain string web messages: "drag", "hide", "pin" and "ready" come in, and
 * "pinned:0" or "pinned:1" goes out. Closing with the X only hides the window; a real exit happens
 * only after the exiting flag is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

// Post-it - cliente desktop (.NET Framework 4.x / WebView2).
// Janela sem bordas que oculta na bandeja e flutua sobre as demais.
// Compila com csc.exe e depende apenas do Microsoft.Web.WebView2.*.dll.

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // Instancia unica: reativa a ja existente caso seja aberto de novo.
        bool created;
        // created is false when the name already exists, which means another instance is running.
        var mutex = new Mutex(true, "Local\\PostItTrayApp", out created);
        var showEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Local\\PostItTrayApp.Show");
        if (!created)
        {
            // The event is auto-reset, so each Set wakes the waiting thread of the first instance
            // once, and this process then ends.
            showEvent.Set();
            return;
        }

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // "--tray" anywhere in the arguments starts the window hidden, with only the tray icon
        // visible.
        bool startHidden = Array.IndexOf(args, "--tray") >= 0;
        var form = new PostItForm(showEvent, startHidden);
        Application.Run(form);
        // Keeps the mutex referenced until Run returns, so it is not collected while the app runs
        // and the single-instance name stays held.
        GC.KeepAlive(mutex);
    }
}

// Configuracoes simples em um arquivo texto (chave=valor).
class Config
{
    public readonly string Path;
    readonly Dictionary<string, string> values = new Dictionary<string, string>();

    /// <summary>
    /// Splits each line at its first '=', so "a=b=c" gives key "a" and value "b=c". Lines without
    /// '=' or starting with it are skipped, and a later duplicate key overwrites an earlier one.
    /// </summary>
    public Config()
    {
        string dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PostIt");
        Directory.CreateDirectory(dir);
        Path = System.IO.Path.Combine(dir, "app.cfg");
        if (File.Exists(Path))
        {
            foreach (string line in File.ReadAllLines(Path, Encoding.UTF8))
            {
                int i = line.IndexOf('=');
                if (i > 0) values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
        }
    }

    public string Get(string k, string def)
    {
        string v;
        // An empty stored value counts as missing, so Set(k, "") makes later reads return the
        // default.
        return (values.TryGetValue(k, out v) && v != "") ? v : def;
    }
    public int GetInt(string k, int def)
    {
        int v;
        // A missing or non-numeric value falls back to def.
        return int.TryParse(Get(k, ""), out v) ? v : def;
    }
    public void Set(string k, object v) { values[k] = Convert.ToString(v); }
    public void Save()
    {
        var sb = new StringBuilder();
        foreach (var kv in values) sb.Append(kv.Key).Append('=').Append(kv.Value).Append("\r\n");
        // Write errors are swallowed, so a failed save leaves the file as it was and raises no
        // error.
        try { File.WriteAllText(Path, sb.ToString(), new UTF8Encoding(false)); } catch { }
    }
}

class PostItForm : Form
{
    /// <summary>
    /// Pixel width of the border band used by WndProc hit-testing, OnLayout padding and the painted
    /// top strip.
    /// </summary>
    const int EDGE = 5;                          // alca de redimensionamento
    const string RUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";

    // ----- P/Invoke: arraste e redimensionamento -----
    const int WM_NCHITTEST = 0x0084, WM_NCLBUTTONDOWN = 0x00A1;
    const int HTCAPTION = 2, HTLEFT = 10, HTRIGHT = 11, HTTOP = 12, HTTOPLEFT = 13;
    const int HTTOPRIGHT = 14, HTBOTTOM = 15, HTBOTTOMLEFT = 16, HTBOTTOMRIGHT = 17;
    [DllImport("user32.dll")] static extern bool ReleaseCapture();
    [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

    readonly Config cfg;
    readonly WebView2 web;
    readonly NotifyIcon tray;
    readonly ToolStripMenuItem miTop, miStartup;
    readonly EventWaitHandle showEvent;

    /// <summary>
    /// Cleared by ShowAndFocus, so SetVisibleCore suppresses only the first show.
    /// </summary>
    bool startHidden;
    /// <summary>
    /// When false, a user close is turned into Hide in OnFormClosing.
    /// </summary>
    bool exiting;
    bool initStarted;
    /// <summary>
    /// Read by Toggle to tell a tray click that just caused a deactivate apart from a real toggle.
    /// </summary>
    DateTime lastDeactivate = DateTime.MinValue;
    readonly System.Windows.Forms.Timer saveTimer = new System.Windows.Forms.Timer();

    public PostItForm(EventWaitHandle showEvent, bool startHidden)
    {
        this.showEvent = showEvent;
        this.startHidden = startHidden;

        cfg = new Config();
        web = new WebView2();
        tray = new NotifyIcon();

        Text = "Post-it";
        FormBorderStyle = FormBorderStyle.None;
        ShowInTaskbar = false;
        BackColor = Color.FromArgb(232, 197, 71);     // borda amarela
        Padding = new Padding(1);
        MinimumSize = new Size(180, 120);
        StartPosition = FormStartPosition.Manual;
        Icon = LoadIcon();

        // posicao: ultima conhecida, validada contra os monitores atuais
        Rectangle work = Screen.PrimaryScreen.WorkingArea;
        // The default puts the window 24 px in from the right and top of the primary working area;
        // with Right = 1920 and w = 300, x = 1920 - 300 - 24 = 1596.
        int w = cfg.GetInt("w", 300), h = cfg.GetInt("h", 380);
        int x = cfg.GetInt("x", work.Right - w - 24);
        int y = cfg.GetInt("y", work.Top + 24);
        Rectangle r = new Rectangle(x, y, w, h);
        bool onScreen = false;
        foreach (var s in Screen.AllScreens) if (s.WorkingArea.IntersectsWith(r)) onScreen = true;
        // When the saved rectangle meets no monitor's working area, the position resets to the
        // default and the saved size is kept.
        if (!onScreen) r = new Rectangle(work.Right - w - 24, work.Top + 24, w, h);
        Bounds = r;
        TopMost = cfg.Get("topmost", "0") == "1";

        // WebView2 preenchendo a janela
        web.Dock = DockStyle.Fill;
        web.DefaultBackgroundColor = Color.FromArgb(253, 230, 138);
        Controls.Add(web);

        // ----- bandeja -----
        var menu = new ContextMenuStrip();
        menu.Items.Add("Mostrar / esconder", null, delegate { Toggle(); });
        miTop = new ToolStripMenuItem("Sempre por cima", null, delegate { SetTopMost(!TopMost); });
        miTop.Checked = TopMost;
        menu.Items.Add(miTop);
        miStartup = new ToolStripMenuItem("Iniciar com o Windows", null, delegate { SetStartup(!IsStartup()); });
        miStartup.Checked = IsStartup();
        menu.Items.Add(miStartup);
        menu.Items.Add("Recarregar", null, delegate { if (web.CoreWebView2 != null) web.CoreWebView2.Reload(); });
        menu.Items.Add(new ToolStripSeparator());
        // exiting is set before Close so OnFormClosing lets the close go through instead of
        // hiding.
        menu.Items.Add("Sair", null, delegate { exiting = true; Close(); });

        tray.ContextMenuStrip = menu;
        tray.Icon = Icon;
        tray.Text = "Post-it";
        tray.Visible = true;
        tray.MouseClick += delegate(object s, MouseEventArgs e)
        {
            // Only a left click toggles; a right click opens the context menu.
            if (e.Button == MouseButtons.Left) Toggle();
        };

        Deactivate += delegate { lastDeactivate = DateTime.Now; };

        // persiste posicao/tamanho com atraso (apos movimento e redimensionamento)
        saveTimer.Interval = 800;
        // Each Move or Resize restarts the 800 ms timer, so bounds are saved once, after movement
        // has been quiet for 800 ms.
        saveTimer.Tick += delegate { saveTimer.Stop(); SaveBounds(); };
        Move += delegate { saveTimer.Stop(); saveTimer.Start(); };
        Resize += delegate { saveTimer.Stop(); saveTimer.Start(); };

        // instancia secundaria manda-se mostrar por evento
        var t = new Thread(delegate()
        {
            while (true)
            {
                showEvent.WaitOne();
                // BeginInvoke moves the call onto the UI thread; once the handle is gone it throws
                // and the loop ends. The thread is a background thread, so it does not keep the
                // process alive.
                try { this.BeginInvoke((Action)ShowAndFocus); } catch { break; }
            }
        });
        t.IsBackground = true;
        t.Start();
    }

    /// <summary>
    /// Tries postit.ico next to the executable, then the executable's own icon, then the stock
    /// application icon.
    /// </summary>
    Icon LoadIcon()
    {
        string p = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "postit.ico");
        try { if (File.Exists(p)) return new Icon(p, 16, 16); } catch { }
        try { return Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
        return SystemIcons.Application;
    }

    /// <summary>
    /// When starting hidden, the first visibility change creates the handle, so BeginInvoke and the
    /// tray work, but forces the window to stay invisible.
    /// </summary>
    protected override void SetVisibleCore(bool value)
    {
        // Iniciando escondido: cria a janela, mas mantém o processo invisível.
        if (startHidden && !IsHandleCreated)
        {
            CreateHandle();
            value = false;
        }
        base.SetVisibleCore(value);
    }

    protected override async void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // Guards the WebView2 setup so it runs only once per form.
        if (initStarted) return;
        initStarted = true;

        try
        {
            string userData = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PostIt", "WebView2");
            // A user data folder under local app data keeps this app's browser profile separate.
            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, userData, null);
            await web.EnsureCoreWebView2Async(env);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Nao consegui iniciar o WebView2 (motor do Edge).\n\n" + ex.Message,
                "Post-it", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // If WebView2 cannot start, the app exits; exiting stops OnFormClosing from hiding the
            // window instead.
            exiting = true; Close(); return;
        }

        CoreWebView2 c = web.CoreWebView2;
        c.Settings.IsStatusBarEnabled = false;
        c.Settings.IsPasswordAutosaveEnabled = true;
        c.Settings.IsGeneralAutofillEnabled = true;
        c.Settings.IsZoomControlEnabled = false;
        c.Settings.AreDevToolsEnabled = false;
        c.WebMessageReceived += OnWebMessage;
        c.PermissionRequested += delegate(object s, CoreWebView2PermissionRequestedEventArgs a)
        {
            // Only the microphone is granted, and only to the configured site's origin. Other
            // permission kinds and origins keep their default state.
            Uri site = new Uri(cfg.Get("url", "https://postit.example/")), from;
            if (a.PermissionKind == CoreWebView2PermissionKind.Microphone && Uri.TryCreate(a.Uri, UriKind.Absolute, out from)
                && Uri.Compare(from, site, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
                a.State = CoreWebView2PermissionState.Allow;
        };
        c.NewWindowRequested += delegate(object s, CoreWebView2NewWindowRequestedEventArgs a)
        {
            // Every popup is handled here, so no new WebView window opens. Only absolute http,
            // https and mailto links go to the shell's default handler; other links are dropped.
            a.Handled = true;
            Uri target;
            if (!Uri.TryCreate(a.Uri, UriKind.Absolute, out target)) return;
            if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps && target.Scheme != Uri.UriSchemeMailto) return;
            try { System.Diagnostics.Process.Start(target.AbsoluteUri); } catch { }
        };

        // URL e chave de sincronia vindas da configuracao salva.
        string url = cfg.Get("url", "https://postit.example/");
        string key = cfg.Get("key", "");
        // chave vai no fragmento da URL e e apagada da configuracao em seguida
        web.Source = new Uri(key != "" ? url + "#s=" + Uri.EscapeDataString(key) : url);
        // Blanking the key makes Get return its default, so later starts load the plain URL
        // without the fragment.
        if (key != "") { cfg.Set("key", ""); cfg.Save(); }
    }

    void OnWebMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        string msg;
        // Non-string messages throw here and are ignored.
        try { msg = e.TryGetWebMessageAsString(); } catch { return; }
        if (msg == "drag")
        {
            ReleaseCapture();
            // Releasing the WebView's mouse capture and then sending a caption button-down starts
            // the system move loop, so a page element can drag the borderless window.
            SendMessage(Handle, WM_NCLBUTTONDOWN, (IntPtr)HTCAPTION, IntPtr.Zero);
        }
        else if (msg == "hide") Hide();
        else if (msg == "pin") SetTopMost(!TopMost);
        else if (msg == "ready") PostState();
    }

    void PostState()
    {
        // CoreWebView2 is null until initialization finishes; messages sent before that are
        // skipped.
        if (web.CoreWebView2 != null)
            web.CoreWebView2.PostWebMessageAsString(TopMost ? "pinned:1" : "pinned:0");
    }

    void SetTopMost(bool on)
    {
        // Keeps the window, the menu check mark, the saved config and the page's pin state in
        // step.
        TopMost = on;
        miTop.Checked = on;
        cfg.Set("topmost", on ? "1" : "0");
        cfg.Save();
        PostState();
    }

    bool IsStartup()
    {
        // Startup counts as enabled whenever a "PostIt" value exists under the current user's Run
        // key, whatever it contains.
        using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RUN_KEY))
            return k != null && k.GetValue("PostIt") != null;
    }
    void SetStartup(bool on)
    {
        using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RUN_KEY))
        {
            // The path is quoted so paths with spaces run; DeleteValue with false does not throw
            // when the value is absent.
            if (on) k.SetValue("PostIt", "\"" + Application.ExecutablePath + "\"");
            else k.DeleteValue("PostIt", false);
        }
        // Rereads the registry so the check mark shows what was actually written.
        miStartup.Checked = IsStartup();
    }

    void Toggle()
    {
        if (Visible)
        {
            // cliques rapidos na bandeja: o ocultamento por "desativar" ja escondeu;
            // um segundo clique nao deve reabri-la em seguida
            if ((DateTime.Now - lastDeactivate).TotalMilliseconds < 400) { Hide(); return; }
            // Visible but without focus, for example behind other windows, brings the window
            // forward instead of hiding it.
            if (ContainsFocus) Hide();
            else ShowAndFocus();
        }
        else ShowAndFocus();
    }

    void ShowAndFocus()
    {
        startHidden = false;
        Show();
        // Restores a minimized window before activating it.
        if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
        Activate();
        BringToFront();
    }

    void SaveBounds()
    {
        // Only normal-state bounds are saved, so minimized or maximized sizes never replace the
        // remembered ones.
        if (WindowState != FormWindowState.Normal) return;
        cfg.Set("x", Left); cfg.Set("y", Top); cfg.Set("w", Width); cfg.Set("h", Height);
        cfg.Save();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Only user closes are cancelled; closes for other reasons, such as a Windows shutdown, go
        // through and save.
        if (!exiting && e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;             // fechar o X apenas oculta na bandeja
            Hide();
            return;
        }
        SaveBounds();
        // Hiding the tray icon before exit keeps a stale icon from staying in the notification
        // area.
        tray.Visible = false;
        base.OnFormClosing(e);
    }

    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams cp = base.CreateParams;
            cp.ExStyle |= 0x00000080;    // WS_EX_TOOLWINDOW (nao aparece no alt+tab/taskbar)
            cp.ClassStyle |= 0x00020000; // CS_DROPSHADOW
            return cp;
        }
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        // The WebView is docked inside this padding, so it leaves an EDGE-pixel band on every side
        // where the form itself gets the mouse and can show resize handles.
        Padding = new Padding(EDGE);
        base.OnLayout(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Fills everything except a 1-pixel frame, which keeps the BackColor and forms the border,
        // then paints a darker strip EDGE pixels high across the top.
        base.OnPaint(e);
        using (var brush = new SolidBrush(Color.FromArgb(253, 230, 138)))
            e.Graphics.FillRectangle(brush, 1, 1, Width - 2, Height - 2);
        using (var stripBrush = new SolidBrush(Color.FromArgb(250, 215, 90)))
            e.Graphics.FillRectangle(stripBrush, 1, 1, Width - 2, EDGE);  // faixa amarela de arraste
    }

    // Janela sem borda: transforma a area da moldura em alcas de resize.
    protected override void WndProc(ref Message m)
    {
        if (m.Msg == WM_NCHITTEST)
        {
            // Base handling runs first, so points outside the band keep their default result.
            base.WndProc(ref m);
            long lp = m.LParam.ToInt64();
            int sx = unchecked((short)(lp & 0xFFFF));
            // LParam holds screen coordinates as signed 16-bit values; the short casts keep
            // negative positions on monitors left of or above the primary, so 0xFFF6 becomes -10.
            int sy = unchecked((short)((lp >> 16) & 0xFFFF));
            Point p = PointToClient(new Point(sx, sy));
            // Corners are tested before sides, so a point within EDGE of both the top and the left
            // gets the diagonal top-left handle.
            bool left = p.X < EDGE, right = p.X >= Width - EDGE;
            bool top = p.Y < EDGE, bottom = p.Y >= Height - EDGE;
            if (top && left) m.Result = (IntPtr)HTTOPLEFT;
            else if (top && right) m.Result = (IntPtr)HTTOPRIGHT;
            else if (bottom && left) m.Result = (IntPtr)HTBOTTOMLEFT;
            else if (bottom && right) m.Result = (IntPtr)HTBOTTOMRIGHT;
            else if (left) m.Result = (IntPtr)HTLEFT;
            else if (right) m.Result = (IntPtr)HTRIGHT;
            else if (top) m.Result = (IntPtr)HTTOP;
            else if (bottom) m.Result = (IntPtr)HTBOTTOM;
            return;
        }
        base.WndProc(ref m);
    }
}
