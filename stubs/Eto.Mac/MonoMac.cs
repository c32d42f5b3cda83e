// Headless stand-in for the MonoMac frameworks, which need macOS: only the members that
// gWebUI.Mac/Program.cs calls, with folders typed on standard input.
using System;
using System.IO;

namespace MonoMac.Foundation
{
    public class NSObject
    {
    }

    public class NSUrl : NSObject
    {
        private readonly Uri _uri;

        public NSUrl(string url)
        {
            _uri = new Uri(url);
        }

        public string AbsoluteString
        {
            get { return _uri.AbsoluteUri; }
        }

        public string Path
        {
            get { return _uri.LocalPath; }
        }
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrl Url { get; set; }
    }

    public class NSData : NSObject
    {
        public byte[] Bytes { get; private set; }

        public static NSData FromArray(byte[] bytes)
        {
            return new NSData { Bytes = bytes };
        }
    }

    public class NSFileAttributes
    {
    }

    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager { get; } = new NSFileManager();

        public bool CreateFile(string path, NSData data, NSFileAttributes attributes)
        {
            // This stub ignores the attributes and always returns true, and a failed write throws
            // here. Foundation's CreateFile instead reports a failure by returning false.
            File.WriteAllBytes(path, data.Bytes);
            return true;
        }
    }
}

namespace MonoMac.AppKit
{
    using MonoMac.Foundation;

    /// <summary>
    /// Asks for a folder on standard input; an empty line cancels.
    /// </summary>
    public class NSOpenPanel : NSObject
    {
        public string Message { get; set; }

        public string Prompt { get; set; }

        public bool CanChooseFiles { get; set; }

        public bool CanChooseDirectories { get; set; }

        public bool CanCreateDirectories { get; set; }

        public NSUrl DirectoryUrl { get; private set; }

        /// <summary>
        /// This stub blocks on standard input and calls onEnded before it returns. AppKit instead
        /// shows a panel and calls back later, once the user closes it.
        /// </summary>
        public void Begin(Action<int> onEnded)
        {
            Console.WriteLine("{0} [{1}]:", Message, Prompt);
            string _Folder = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(_Folder))
            {
                onEnded(0);
                return;
            }
            DirectoryUrl = new NSUrl(Path.GetFullPath(_Folder.Trim()));
            onEnded(1);
        }
    }
}

namespace MonoMac.WebKit
{
    using MonoMac.Foundation;

    public class WebNavigationPolicyEventArgs : EventArgs
    {
        public NSUrlRequest Request { get; set; }

        public NSObject DecisionToken { get; set; }
    }

    /// <summary>
    /// Asks DecidePolicyForNavigation before each navigation; the page loads only where DecideUse
    /// is called with its token.
    /// </summary>
    public class WebView : NSObject
    {
        private class Decision : NSObject
        {
            public WebView WebView;
            public NSUrl Url;
        }

        public event EventHandler<WebNavigationPolicyEventArgs> DecidePolicyForNavigation;

        public string CustomUserAgent { get; set; }

        public string UserAgentForUrl(NSUrl url)
        {
            return "Mozilla/5.0 (Macintosh) AppleWebKit (KHTML, like Gecko)";
        }

        public void Navigate(NSUrl url)
        {
            if (DecidePolicyForNavigation != null)
            {
                DecidePolicyForNavigation(this, new WebNavigationPolicyEventArgs { Request = new NSUrlRequest { Url = url }, DecisionToken = new Decision { WebView = this, Url = url } });
            }
        }

        public static void DecideUse(NSObject decisionToken)
        {
            Decision _Decision = (Decision)decisionToken;
            Eto.GtkSharp.Handler.Fetch(new Uri(_Decision.Url.AbsoluteString), _Decision.WebView.CustomUserAgent);
        }
    }
}
