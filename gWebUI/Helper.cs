/*
 * Resolves the running platform and the folders the embedded web interface is served from, all as
 * static members. The platform check runs at most once and is cached in a nullable field. The path
 * properties are recomputed on every read and chain ApplicationDirectory into BaseDirectory,
 * WebUIDirectory and WebUIFile.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;

namespace gWebUI
{
    internal class Helper
    {
        internal enum Platforms
        {
            Windows,
            Linux,
            LinuxArm
        }

        #region Private Definitions

        /// <summary>
        /// Null until CurrentPlatform is first read. After that it holds the detected platform, so
        /// the shell probe is not repeated.
        /// </summary>
        private static Platforms? _CurrentPlatform = null;

        #endregion

    #region Version

        internal static Version CurrentVersion
        {
            // Reads the version of the assembly that contains Helper. frmMain formats its Major,
            // Minor and Build parts for the window title and the About dialog.
            get { return typeof(Helper).Assembly.GetName().Version; }
        }
        #endregion

        #region Properties

        internal static Platforms CurrentPlatform
        {
            get
            {
                // On Unix the architecture is read from "uname -m" through bash: aarch64 or any
                // arm machine is LinuxArm, and any other output is Linux.
                if (!_CurrentPlatform.HasValue)
                {
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        StringBuilder _sbCheckArchitecture = new StringBuilder();
                        Process _ProcTest = new Process();
                        _ProcTest.StartInfo.FileName = "/bin/bash";
                        _ProcTest.StartInfo.Arguments = "-c \"uname -m\"";
                        _ProcTest.StartInfo.RedirectStandardInput = true;
                        _ProcTest.StartInfo.RedirectStandardOutput = true;
                        _ProcTest.StartInfo.RedirectStandardError = true;
                        _ProcTest.StartInfo.UseShellExecute = false;
                        _ProcTest.StartInfo.CreateNoWindow = true;
                        _ProcTest.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        _ProcTest.EnableRaisingEvents = true;
                        // Output arrives line by line on a background reader and is joined without
                        // separators. Only substring checks are made on it, so the lost line
                        // breaks do not matter.
                        _ProcTest.OutputDataReceived += (_sender, _args) => { _sbCheckArchitecture.Append(_args.Data); };
                        _ProcTest.Start();
                        _ProcTest.BeginOutputReadLine();
                        // The parameterless WaitForExit also waits for the asynchronous output
                        // handler to finish, so the builder is complete before it is tested below.
                        _ProcTest.WaitForExit();
                        _ProcTest.Dispose();
                        if (_sbCheckArchitecture.ToString().Contains("x86_64")) { _CurrentPlatform = Platforms.Linux; }
                        else if (_sbCheckArchitecture.ToString().Contains("aarch64") || _sbCheckArchitecture.ToString().Contains("arm")) { _CurrentPlatform = Platforms.LinuxArm; }
                        else { _CurrentPlatform = Platforms.Linux; }
                    }
                    else
                    {
                        // Any platform that Environment.OSVersion does not report as Unix is
                        // treated as Windows, and no probe is run.
                        _CurrentPlatform = Platforms.Windows;
                    }
                }

                return _CurrentPlatform.Value;
            }
        }

        internal static string LocalIPAddress
        {
            get
            {
                // A fixed host name, not a looked-up interface address. Parameters copies it into
                // localIP.
                return "localhost";
            }
        }

        internal static string ApplicationDirectory
        {
            get
            {
                // The directory holding the executing assembly's file, so paths resolve next to
                // the binary whatever the working directory is.
                return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
        }

        internal static string BaseDirectory
        {
            get
            {
                    return ApplicationDirectory;
            }
        }

        internal static string WebUIDirectory
        {
            get
            {
                return Path.Combine(BaseDirectory, "WebUI");
            }
        }

        internal static string WebUIFile
        {
            get
            {
                // Gives ApplicationDirectory/WebUI/index.html with the platform's separator.
                // frmMain gives WebUIDirectory to the web server, and Parameters stores this file
                // path.
                return Path.Combine(WebUIDirectory, "index.html");
            }
        }

        #endregion

    }
}
