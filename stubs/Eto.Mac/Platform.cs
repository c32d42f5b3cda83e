// Headless stand-in for Eto.Platform.Mac, which needs macOS: the headless handlers of stubs/Eto.Gtk,
// with a web view handler whose Control is the MonoMac.WebKit.WebView stand-in.
using System;
using MonoMac.Foundation;

namespace Eto.Mac
{
    /// <summary>
    /// The Mac platform on the headless handlers.
    /// </summary>
    public class Platform : Eto.GtkSharp.Platform
    {
        public override string ID
        {
            get { return "Mac"; }
        }

        public Platform()
        {
            Add(typeof(Eto.Forms.Application.IHandler), typeof(Forms.ApplicationHandler));
        }

        /// <summary>
        /// Makes web views use the WebKit web view handler.
        /// </summary>
        public void UseWebView()
        {
            Add(typeof(Eto.Forms.WebView.IHandler), typeof(Forms.Controls.WebViewHandler));
        }
    }
}

namespace Eto.Mac.Forms
{
    /// <summary>
    /// The application's handler.
    /// </summary>
    public class ApplicationHandler : Eto.GtkSharp.Handler
    {
        public bool AllowClosingMainForm { get; set; }
    }
}

namespace Eto.Mac.Forms.Controls
{
    /// <summary>
    /// The web view's handler: setting the Url navigates its WebKit Control.
    /// </summary>
    public class WebViewHandler : Eto.GtkSharp.Handler
    {
        public MonoMac.WebKit.WebView Control { get; } = new MonoMac.WebKit.WebView();

        protected override void Navigate(Uri url)
        {
            Control.Navigate(new NSUrl(url.AbsoluteUri));
        }
    }
}
