// Headless stand-in for Eto.Platform.Gtk, which no registry serves here: an Eto platform whose
// widgets keep their values, print what a window would show and take commands from standard input.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.GtkSharp
{
    /// <summary>
    /// The platform Eto.Platform.Detect loads on Linux; each widget's handler is a <see cref="Handler"/>.
    /// </summary>
    public class Platform : Eto.Platform
    {
        public override string ID
        {
            get { return "Gtk"; }
        }

        public Platform()
        {
            // Registers handlers for only these nine widget interfaces, unlike Eto's Gtk platform,
            // which registers native handlers for all the widgets it supports.
            foreach (Type _HandlerType in new[] { typeof(Application.IHandler), typeof(Form.IHandler), typeof(WebView.IHandler), typeof(MenuBar.IHandler), typeof(ButtonMenuItem.IHandler), typeof(AboutDialog.IHandler), typeof(MessageBox.IHandler), typeof(TableLayout.IHandler), typeof(Icon.IHandler) })
            {
                Add(_HandlerType, typeof(Handler));
            }
        }

        /// <summary>
        /// Registers <paramref name="handlerClass"/>, a <see cref="Handler"/>, for the handler interface.
        /// </summary>
        public void Add(Type handlerInterface, Type handlerClass)
        {
            Add(handlerInterface, () => DispatchProxy.Create(handlerInterface, handlerClass));
        }
    }

    /// <summary>
    /// One handler for every widget: keeps each property's value and gives it back, and acts on the
    /// calls that show something or run the application.
    /// </summary>
    public class Handler : DispatchProxy, Widget.IHandler
    {
        #region Private Definitions

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private bool _quit;

        #endregion

        #region Widget.IHandler

        public virtual string ID { get { return (string)Get("ID"); } set { _values["ID"] = value; } }

        public virtual Widget Widget { get { return (Widget)Get("Widget"); } set { _values["Widget"] = value; } }

        /// <summary>
        /// Always zero, unlike Eto's Gtk handlers, which give the pointer of the native widget.
        /// </summary>
        public virtual IntPtr NativeHandle { get { return IntPtr.Zero; } }

        public virtual void Initialize() { }

        public virtual void HandleEvent(string id, bool defaultEvent = false) { }

        public virtual void UnhandleEvent(string id) { }

        #endregion

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            string _Name = targetMethod.Name;
            // Property setters and SetQuitItem-like calls keep their value under the property's name.
            if (_Name.StartsWith("set_") || (_Name.StartsWith("Set") && args.Length == 1))
            {
                _values[_Name.Substring(_Name.StartsWith("set_") ? 4 : 3)] = args[0];
            }
            switch (_Name)
            {
                case "Run": Run(); break;
                case "Quit": _quit = true; break;
                case "Show": Show(); break;
                case "Close": Close(); break;
                case "set_Url": Navigate((Uri)args[0]); break;
                case "ShowDialog": ShowDialog(targetMethod.DeclaringType == typeof(MessageBox.IHandler)); break;
                case "get_RecurseToChildren": return true;
            }
            Type _ReturnType = targetMethod.ReturnType;
            object _Value = _Name.StartsWith("get_") ? Get(_Name.Substring(4)) : null;
            if (_Value == null && _ReturnType.IsGenericType && _ReturnType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                _Value = Array.CreateInstance(_ReturnType.GetGenericArguments()[0], 0);
            }
            return _Value ?? (_ReturnType.IsValueType && _ReturnType != typeof(void) ? Activator.CreateInstance(_ReturnType) : null);
        }

        /// <summary>
        /// Loads the page at <paramref name="url"/> as the web view would.
        /// </summary>
        protected virtual void Navigate(Uri url)
        {
            // Fetches the page over HTTP and prints it, where Eto's web view renders it in a
            // browser engine.
            Fetch(url, null);
        }

        /// <summary>
        /// Fetches <paramref name="url"/>, sending <paramref name="userAgent"/> where given, and prints
        /// the URL, the status code, the content type and the page's title.
        /// </summary>
        public static void Fetch(Uri url, string userAgent)
        {
            Console.WriteLine("Page: {0}", url);
            try
            {
                using (HttpClient _Client = new HttpClient())
                {
                    if (userAgent != null)
                    {
                        _Client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
                        Console.WriteLine("User agent: {0}", userAgent);
                    }
                    HttpResponseMessage _Response = _Client.GetAsync(url).Result;
                    string _Body = _Response.Content.ReadAsStringAsync().Result;
                    Console.WriteLine("Status: {0} {1}, title: {2}", (int)_Response.StatusCode, _Response.Content.Headers.ContentType, Regex.Match(_Body, "<title>(.*?)</title>").Groups[1].Value);
                }
            }
            catch (Exception _Ex)
            {
                Console.WriteLine("Error: {0}", _Ex.GetBaseException().Message);
            }
        }

        private object Get(string name)
        {
            object _Value;
            return _values.TryGetValue(name, out _Value) ? _Value : null;
        }

        private object Callback
        {
            get { return ((ICallbackSource)Widget).Callback; }
        }

        /// <summary>
        /// Shows the main form, then takes commands from standard input until Quit or its end.
        /// </summary>
        private void Run()
        {
            if (_quit)
            {
                return;
            }
            Application _Application = (Application)Widget;
            ((Application.ICallback)Callback).OnInitialized(_Application, EventArgs.Empty);
            Form _Form = _Application.MainForm;
            string _Line;
            // Reads commands from standard input where Eto's Gtk platform runs the GTK main loop:
            // a menu item's text clicks that item, close closes the form, and an absolute URL
            // loads in the first web view.
            while (!_quit && (_Line = Console.ReadLine()) != null)
            {
                string _Command = _Line.Trim();
                MenuItem _Item = MenuItems(_Form).FirstOrDefault(_I => _I.Text == _Command);
                Uri _Url;
                if (_Item != null)
                {
                    _Item.PerformClick();
                }
                else if (_Command == "close")
                {
                    _Form.Close();
                }
                else if (Uri.TryCreate(_Command, UriKind.Absolute, out _Url))
                {
                    _Form.Children.OfType<WebView>().First().Url = _Url;
                }
            }
            if (!_quit)
            {
                _Form.Close();
            }
        }

        private static IEnumerable<MenuItem> MenuItems(Form form)
        {
            MenuBar _Menu = form.Menu;
            return _Menu == null ? Enumerable.Empty<MenuItem>() : _Menu.Items.Concat(new[] { _Menu.AboutItem, _Menu.QuitItem }).Where(_I => _I != null);
        }

        private void Show()
        {
            Form _Form = (Form)Widget;
            // Prints the window, where Eto displays it, and raises LoadComplete straight away.
            Console.WriteLine("Window: {0} ({1}x{2})", _Form.Title, _Form.Size.Width, _Form.Size.Height);
            Console.WriteLine("Menu: {0}", string.Join(", ", MenuItems(_Form).Select(_I => _I.Text)));
            ((Window.ICallback)Callback).OnLoadComplete(_Form, EventArgs.Empty);
        }

        private void Close()
        {
            Window _Window = (Window)Widget;
            CancelEventArgs _Args = new CancelEventArgs();
            ((Window.ICallback)Callback).OnClosing(_Window, _Args);
            if (!_Args.Cancel)
            {
                ((Window.ICallback)Callback).OnClosed(_Window, EventArgs.Empty);
            }
        }

        private void ShowDialog(bool messageBox)
        {
            // Prints the dialog and returns at once with the return type's default value, where
            // Eto's dialogs wait for the user.
            if (messageBox)
            {
                Console.WriteLine("Message: {0}: {1}", Get("Caption"), Get("Text"));
            }
            else
            {
                Console.WriteLine("{0}: {1}{2}{3}{2}Website: {4} ({5}), logo: {6}", Get("Title"), Get("Version"), Environment.NewLine, Get("ProgramDescription"), Get("Website"), Get("WebsiteLabel"), Get("Logo") != null ? "set" : "none");
            }
        }
    }
}
