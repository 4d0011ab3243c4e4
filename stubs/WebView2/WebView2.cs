// Stand-in for Microsoft.Web.WebView2: its engine is Edge's native runtime, which can't run here.
// Only the members the tray window calls. The control shows the page's Source and the last message
// the window posted; Enter in its one text box posts the box's text as the page's web message
// (drag, hide, pin, ready). RequestPermission (from a page's address) and RequestNewWindow raise
// the other two events as a page would.
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2PermissionKind { UnknownPermission, Microphone, Camera }

    public enum CoreWebView2PermissionState { Default, Allow, Deny }

    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, object options)
        {
            // All three arguments are ignored and an environment is always returned, whereas
            // WebView2 looks for the browser runtime and fails when none is installed.
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings
    {
        /// <summary>
        /// These flags only store values and change nothing; they all start false, whereas WebView2
        /// starts with the status bar, zoom control, dev tools and general autofill enabled.
        /// </summary>
        public bool IsStatusBarEnabled { get; set; }
        public bool IsPasswordAutosaveEnabled { get; set; }
        public bool IsGeneralAutofillEnabled { get; set; }
        public bool IsZoomControlEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        readonly object message;

        public CoreWebView2WebMessageReceivedEventArgs(object message) { this.message = message; }

        public string TryGetWebMessageAsString()
        {
            string s = message as string;
            if (s == null) throw new ArgumentException("The message posted is not a string.");
            return s;
        }
    }

    public class CoreWebView2PermissionRequestedEventArgs : EventArgs
    {
        public string Uri { get; set; }
        public CoreWebView2PermissionKind PermissionKind { get; set; }
        public CoreWebView2PermissionState State { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2
    {
        readonly Action<string> show;

        internal CoreWebView2(Action<string> show) { this.show = show; }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public string LastPostedMessage { get; private set; }

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2PermissionRequestedEventArgs> PermissionRequested;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

        /// <summary>
        /// Nothing is reloaded: the shown message is replaced with a fixed word, whereas WebView2
        /// reloads the current page.
        /// </summary>
        public void Reload() { show("recarregado"); }

        public void PostWebMessageAsString(string message)
        {
            LastPostedMessage = message;
            show(message);
        }

        /// <summary>The page posts a message (a string, or any other value).</summary>
        public void PostMessageFromPage(object message)
        {
            var handler = WebMessageReceived;
            if (handler != null) handler(this, new CoreWebView2WebMessageReceivedEventArgs(message));
        }

        public CoreWebView2PermissionRequestedEventArgs RequestPermission(CoreWebView2PermissionKind kind, string uri)
        {
            var args = new CoreWebView2PermissionRequestedEventArgs { Uri = uri, PermissionKind = kind };
            var handler = PermissionRequested;
            if (handler != null) handler(this, args);
            return args;
        }

        public CoreWebView2NewWindowRequestedEventArgs RequestNewWindow(string uri)
        {
            var args = new CoreWebView2NewWindowRequestedEventArgs { Uri = uri };
            var handler = NewWindowRequested;
            if (handler != null) handler(this, args);
            return args;
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        readonly Label page = new Label { Dock = DockStyle.Fill };
        readonly TextBox input = new TextBox { Dock = DockStyle.Bottom };
        Uri source;
        string posted = "";

        public WebView2()
        {
            Controls.Add(page);
            Controls.Add(input);
            input.KeyDown += delegate(object s, KeyEventArgs e)
            {
                if (e.KeyCode != Keys.Enter || CoreWebView2 == null) return;
                CoreWebView2.PostMessageFromPage(input.Text);
                input.Text = "";
            };
        }

        public Color DefaultBackgroundColor
        {
            get { return page.BackColor; }
            set { page.BackColor = value; }
        }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source
        {
            get { return source; }
            set { source = value; Show(posted); }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (CoreWebView2 == null) CoreWebView2 = new CoreWebView2(Show);
            return Task.FromResult(0);
        }

        void Show(string message)
        {
            posted = message;
            page.Text = "Página: " + source + "\nÚltima mensagem: " + message;
        }
    }
}
