/*
 * Starts the Eto Mac app with a WebKit web view, styling web views marked "EnableShortcuts" to tag
 * their user agent and screen every navigation. Navigations to data: URLs are not loaded. Instead,
 * the user picks a folder, and the URL's base64 payload is saved there under a file name carried
 * in the URL after a base64-encoded marker.
 */
using System;
using System.Text;
using Eto.Forms;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.WebKit;
using WebView = MonoMac.WebKit.WebView;

namespace gWebUI.Mac
{
	class Program
	{
		[STAThread]
		public static void Main (string[] args)
		{
            var platform = new Eto.Mac.Platform ();
            platform.UseWebView();

			// Enable shortcut key by WebView
			Eto.Style.Add<Eto.Mac.Forms.Controls.WebViewHandler>("EnableShortcuts", handler =>
            {
                var control = handler.Control;
                control.DecidePolicyForNavigation += WebView_DecidePolicyForNavigation;

                control.CustomUserAgent = control.UserAgentForUrl(new NSUrl("http://localhost")) + " IFCBacquire/MAC";
            });

            // You may enable/disable closing of the main form (defaults to false)
            Eto.Style.Add<Eto.Mac.Forms.ApplicationHandler>(null, handler =>
            {
                handler.AllowClosingMainForm = true;
            });

            new Application (platform).Run (new frmMain (args));
		}

		private static void WebView_DecidePolicyForNavigation(object sender, WebNavigationPolicyEventArgs e)
		{
			var _url = e.Request.Url.AbsoluteString;
			// Data URLs never receive DecideUse, so the current page stays loaded while the file
			// is saved.
			if(_url.StartsWith("data:"))
			{
				//Save data to file
				NSOpenPanel openPanel = new NSOpenPanel();
				openPanel.Message = "Select folder";
				openPanel.Prompt = "Select";
				openPanel.CanChooseFiles = false;
				openPanel.CanChooseDirectories = true;
				openPanel.CanCreateDirectories = true;
				
				
				openPanel.Begin((result) => {
					// A result of 1 means the user confirmed a folder; cancelling writes nothing.
					if(result == 1)
					{
						string marker = "IFCBacquireDownloadFileName";
						string b64marker = Convert.ToBase64String(Encoding.ASCII.GetBytes(marker));
						// Dropping the last three characters keeps a leading part of the encoded
						// marker that still matches when the marker and file name were encoded as
						// one base64 string.
						b64marker = b64marker.Substring(0, b64marker.Length - 3);
						string b64fileName = _url.Substring(_url.IndexOf(b64marker));
						string fileName = Encoding.ASCII.GetString(Convert.FromBase64String(b64fileName));
						fileName = fileName.Substring(marker.Length);
						string data = _url.Substring(0, _url.IndexOf(b64marker));
						// Strips the "data:...;base64," header, leaving only the payload.
						data = data.Substring(data.IndexOf(',') + 1);
						string folder = System.IO.Path.GetFullPath(openPanel.DirectoryUrl.Path);
						string target = System.IO.Path.GetFullPath(folder + "/" + fileName);
						string folderPrefix = folder.EndsWith("/") ? folder : folder + "/";
						// Rejects names that resolve outside the chosen folder or onto the folder
						// itself. For example, "../x" gives a target without the folder prefix, so
						// nothing is written.
						if (!target.StartsWith(folderPrefix, StringComparison.Ordinal) || target.Length <= folderPrefix.Length)
						{
							return;
						}
						NSData _data = NSData.FromArray(Convert.FromBase64String(data));
						NSFileManager.DefaultManager.CreateFile(target, _data, (NSFileAttributes)null);
					}
				});
			}
			else
			{
				// Every other URL loads normally.
				WebView.DecideUse (e.DecisionToken);
			}
		}
	}
}
