/*
 * Hosts the web interface in a desktop window: a local HTTP server serves the WebUI folder, and an
 * embedded WebView opens its index page. The constructor parses the command-line arguments into
 * Parameters, takes a named mutex so only one instance runs, builds the controls and menu, and
 * subscribes to LoadComplete and Closing. Once the form has loaded, the server is started and the
 * browser is pointed at it, with query options built from the arguments. Closing the window stops
 * the server and quits the application.
 */
using System;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using Eto.Forms;
using Eto.Drawing;
using CommandLine;
using CommandLine.Text;

namespace gWebUI
{
    public class frmMain : Form
    {

        /// <summary>
        /// Static, so the named mutex stays referenced and owned for the lifetime of the process.
        /// </summary>
        private static Mutex _SingleInstanceMutex;

        #region Private Definitions

        /// <summary>
        /// Created in FrmMain_LoadComplete, then stopped and cleared in FrmMain_Closing. It is null
        /// before load and after close.
        /// </summary>
        private SimpleHTTPServer _webServer;
        private Parameters _currentParameters;
        private Eto.Forms.WebView browser;
        private Eto.Forms.MenuBar mnbMain;
        private Eto.Forms.Command cmdQuit;
        private Eto.Forms.Command cmdAbout;
        private Eto.Forms.AboutDialog dlgAbout;

        #endregion

        #region Constructor

        public frmMain(string[] args)
        {
            try
            {

                // Bad arguments do not throw here. They fall back to defaults, and the help text
                // is stored in Error. Anything that is thrown, such as a failure to start the
                // shell probe, is handled by the catch below.
                _currentParameters = new Parameters(args);

                bool _CreatedNew;

                // Because this process tries to own a named mutex, a second launch sees
                // _CreatedNew as false. It then shows a notice and quits before any control is
                // built or any event is wired.
                frmMain._SingleInstanceMutex = new Mutex(true, @"IFCBacquireCoreGWebUISingleInstance", out _CreatedNew);
                if (!_CreatedNew)
                {
                    Eto.Forms.MessageBox.Show("There is already one instance of IFCBacquire running.", "IFCBacquire", Eto.Forms.MessageBoxButtons.OK, Eto.Forms.MessageBoxType.Information, Eto.Forms.MessageBoxDefaultButton.Default);
                    Eto.Forms.Application.Instance.Quit();
                    return;
                }

                //Configure Browser Control
                InitializeComponent();
                this.browser.BrowserContextMenuEnabled = false;  //disable the right-click menu
                this.browser.Style = "EnableShortcuts";
                this.Size = new Eto.Drawing.Size(1260, 820);
                this.Icon = Icon.FromResource("gWebUI.RentaTorIcon.ico");

                Version _AppVersion = Helper.CurrentVersion;
                this.Title = string.Format("IFCBacquire - [{0}.{1}{2}]", _AppVersion.Major, _AppVersion.Minor, _AppVersion.Build != 0 ? "." + _AppVersion.Build : string.Empty);

                //Create Menu and Dialog
                this.cmdQuit.MenuText = "Quit";
                this.cmdQuit.Shortcut = Keys.None;
                this.cmdQuit.Executed += CmdQuit_Executed;
                this.dlgAbout.Title = "About";

                this.cmdAbout.MenuText = "About";
                this.cmdAbout.Executed += CmdAbout_Executed;

                this.mnbMain.QuitItem = cmdQuit;
                this.mnbMain.AboutItem = cmdAbout;
                this.Menu = mnbMain;

                // Starting the server and navigating are deferred to LoadComplete, and shutdown is
                // handled in Closing.
                this.LoadComplete += FrmMain_LoadComplete;
                this.Closing += FrmMain_Closing;

                //Exit constructor for this object
                return;
            }
            catch (Exception _Ex)
            {
                // Any failure during setup is shown as an error message, and the application is
                // then asked to quit.
                Eto.Forms.MessageBox.Show(_Ex.Message, "IFCBacquire", Eto.Forms.MessageBoxButtons.OK, Eto.Forms.MessageBoxType.Error, Eto.Forms.MessageBoxDefaultButton.Default);
                Eto.Forms.Application.Instance.Quit();
            }
        }

        private void FrmMain_Closing(Object sender, CancelEventArgs e)
        {
            // The close is cancelled and replaced by an application quit after the server stops.
            // The handler unsubscribes itself first, so any Closing event raised later is no
            // longer cancelled.
            e.Cancel = true;
            if (_webServer != null) { _webServer.Stop(); }
            _webServer = null;
            this.Closing -= this.FrmMain_Closing;
            Eto.Forms.Application.Instance.Quit();

        }

        private void FrmMain_LoadComplete(Object sender, EventArgs e)
        {
            _webServer = new SimpleHTTPServer(Helper.WebUIDirectory);
            string _Server = string.IsNullOrEmpty(_currentParameters.serverIP) ? string.Empty : string.Format("&server=http://{1}:{2}", _webServer.Port, _currentParameters.serverIP, _currentParameters.serverPort);
            // imagerID always has a value because the option is a plain int. So the id parameter
            // is left out only when it is 0, which is the default.
            string _ID = !_currentParameters.imagerID.HasValue || _currentParameters.imagerID.Value == 0 ? string.Empty : string.Format("&id={0}", _currentParameters.imagerID.Value);
            string _Autoconnect = string.Format("&autoconnect={0}", _currentParameters.autoConnect ? 1 : 0);
            this.browser.Url = new Uri(string.Format("http://localhost:{0}/index.html?options=1{1}{2}{3}", _webServer.Port, _Server, _ID, _Autoconnect), UriKind.Absolute);
            Console.WriteLine(string.Format("URL: {0}", this.browser.Url));
        }

        private void CmdAbout_Executed(object sender, EventArgs e)
        {
            // A new dialog is built on each click, replacing the instance created in
            // InitializeComponent.
            this.dlgAbout = new Eto.Forms.AboutDialog();

            Eto.Drawing.Icon _magnifyingGlass = Eto.Drawing.Icon.FromResource("gWebUI.RentaTorIcon.ico");
            // Fixed contact lines joined with CRLF breaks, shown as the program description.
            string _Comments = string.Concat(
                new string[]
                {
                    "Example Instruments, Inc.",
                    "\r\n",
                    "Example Technology Park",
                    "\r\n",
                    "100 Example Drive",
                    "\r\n",
                    "Exampleville, MA 00000  USA",
                    "\r\n\r\n",
                    "Tel: +1(555)555-0100",
                    "\r\n",
                    "Fax: +1(555)555-0101",
                    "\r\n\r\n"
                    
                }
            );

            this.dlgAbout.Logo = _magnifyingGlass;

            Version _AppVersion = Helper.CurrentVersion;

            this.dlgAbout.Version = string.Format("Version {0}.{1}{2}", _AppVersion.Major, _AppVersion.Minor, _AppVersion.Build != 0 ? "." + _AppVersion.Build : string.Empty);

            this.dlgAbout.Website = new Uri("http://www.example-instruments.example");
            this.dlgAbout.WebsiteLabel = "http://www.example-instruments.example";
            this.dlgAbout.ProgramDescription = string.Format(_Comments);
            this.dlgAbout.ShowDialog(this);
        }

        private void CmdQuit_Executed(object sender, EventArgs e)
        {
            Eto.Forms.Application.Instance.Quit();
        }

        #region Eto.Forms

        /// <summary>
        /// Creates the controls that the constructor then configures, so it must run before any of
        /// those fields is used. The form's content is a one-row table whose only cell is the
        /// WebView.
        /// </summary>
        private void InitializeComponent()
        {
            this.browser = new Eto.Forms.WebView();
            this.mnbMain = new Eto.Forms.MenuBar();
            this.cmdQuit = new Eto.Forms.Command();
            this.cmdAbout = new Eto.Forms.Command();
            this.dlgAbout = new Eto.Forms.AboutDialog();
            // 
            // Form
            // 
            this.Padding = new Padding(2);
            this.Content = new TableLayout
            {

                Rows =
            {
                new TableRow(
                    new TableCell(this.browser))
                }
            };
        }
        #endregion

        #endregion

        /// <summary>
        /// Command-line options and helper values captured once, when frmMain is constructed. Of
        /// these, frmMain reads only serverIP, serverPort, imagerID and autoConnect.
        /// </summary>
        private class Parameters
        {

            public Helper.Platforms currentPlatform { get; set; }

            public string localIP { get; set; }

            public string serverIP { get; set; }

            public int serverPort { get; set; }

            public int? imagerID { get; set; }

            public bool autoConnect { get; set; }

            public string basePath { get; set; }

            public string webUIPath { get; set; }

            public string Error { get; set; }

            #region Constructor

            public Parameters(string[] args = null)
            {

                //Command line parameters:
                //  s (string) = Server (Optional)
                //  p (Integer) = Server port number (Optional)
                //  i (integer) = Imager ID (Optional)
                //  a (true|false) = auto start imager connection (Optional)

                {
                    CommandLineOptions _options = new CommandLineOptions();
                    StringBuilder _ParserErrors = new StringBuilder();

                    // With HelpWriter set to null, the parser prints no help or errors to the
                    // console. They are captured through WithNotParsed instead.
                    var _argumentParser = new Parser(config => config.HelpWriter = null);

                    ParserResult<CommandLineOptions> _ParserResults = _argumentParser.ParseArguments<CommandLineOptions>(args);
                    // On success, the parsed object replaces the default. On failure, _options
                    // stays the fresh default instance: port 8092, id 0, no server and
                    // auto-connect off.
                    _ParserResults.WithParsed(_O => _options = _O)
                                  .WithNotParsed(_E =>
                                  {
                                      HelpText _Help = HelpText.AutoBuild
                                          (_ParserResults,
                                           (HelpText h) =>
                                           {
                                               h.Heading = string.Empty;
                                               h.Copyright = string.Empty;
                                               h.AdditionalNewLineAfterOption = false;
                                               h.AddNewLineBetweenHelpSections = false;
                                               h.AutoVersion = false;
                                               return HelpText.DefaultParsingErrorsHandler(_ParserResults, h);
                                           },
                                           (Example e) => e);
                                      _ParserErrors.Append(_Help);
                                  });

                    // Empty unless parsing failed.
                    this.Error = _ParserErrors.ToString();

                    this.currentPlatform = Helper.CurrentPlatform;
                    this.localIP = Helper.LocalIPAddress;
                    this.serverIP = _options.ServerIP;
                    this.serverPort = _options.ServerPort;
                    this.imagerID = _options.ImagerID;
                    this.autoConnect = _options.AutoConnect;


                }

                this.basePath = Helper.BaseDirectory;
                this.webUIPath = Helper.WebUIFile;
            }
            #endregion

            public override string ToString()
            {
                // Writes one Name: value line for each public instance property, in reflection
                // order, joined with the platform newline.
                return string.Join(Environment.NewLine, typeof(Parameters).GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(_S => string.Format("{0}: {1}", _S.Name, _S.GetValue(this, null))).ToArray());
            }

            private class CommandLineOptions
            {
                [Option('s', "server", Required = false, HelpText = "Server address")]
                public string ServerIP { get; set; }

                [Option('p', "port", Required = false, HelpText = "Server TCP Port number")]
                public int ServerPort { get; set; } = 8092;

                [Option('i', "id", Required = false, HelpText = "IFCB imager ID")]
                public int ImagerID { get; set; }

                /// <summary>
                /// A bool switch: giving -a or --auto sets it to true.
                /// </summary>
                [Option('a', "auto", Required = false, HelpText = "Auto-connect")]
                public bool AutoConnect { get; set; }

            }
        }

    }

}
