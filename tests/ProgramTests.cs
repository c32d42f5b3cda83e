/*
 * Runs the built gWebUI and gWebUI.Mac programs through dotnet as child processes. The tests type
 * commands on standard input and check the printed window title, page URL, page status and about
 * text. Start launches a program with both streams redirected. Run types the lines, ends the
 * input, and waits for the output. DataUrl builds a download link that carries a file name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

// The single-instance mutex is machine-wide, so no two tests may start the program at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace gWebUI.Tests
{
    /// <summary>
    /// Starts the built programs as a user would, typing commands on standard input.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The dll is resolved against the test output folder and run through dotnet. Input and
        /// output are both redirected, so the caller has to write to one and read from the other.
        /// </summary>
        private static Process Start(string program, string arguments)
        {
            ProcessStartInfo _Info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program) + " " + arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            return Process.Start(_Info);
        }

        /// <summary>
        /// Types the lines, then ends the input, and gives what the program printed once it ended.
        /// </summary>
        private static string Run(string program, string arguments, params string[] lines)
        {
            using (Process _Process = Start(program, arguments))
            {
                foreach (string _Line in lines)
                {
                    _Process.StandardInput.WriteLine(_Line);
                }
                // Closing the input gives the program end-of-file after the last line, so any
                // further ReadLine in the child returns null.
                _Process.StandardInput.Close();
                // The output is read asynchronously before waiting, so a full output pipe cannot
                // stall the child while WaitForExit blocks. After 60 seconds the test fails
                // instead of hanging.
                var _Output = _Process.StandardOutput.ReadToEndAsync();
                Assert.True(_Process.WaitForExit(60000), "the program did not end");
                return _Output.Result;
            }
        }

        private static string DataUrl(string data, string fileName)
        {
            // The text is base64-encoded as the first block, and a second base64 block encodes the
            // marker IFCBacquireDownloadFileName followed by the file name. The two blocks are
            // joined with no separator, so padding on the first block, such as the one equals sign
            // for the five bytes of hello, stays in the middle.
            return "data:text/plain;base64," + Convert.ToBase64String(Encoding.ASCII.GetBytes(data)) + Convert.ToBase64String(Encoding.ASCII.GetBytes("IFCBacquireDownloadFileName" + fileName));
        }

        [Fact]
        public void OptionsReachThePageUrl_AndQuitEndsTheProgram()
        {
            // About is typed after Quit, so the missing Version text shows that nothing was
            // handled after Quit.
            string _Output = Run("gWebUI.dll", "-s 127.0.0.1 -p 8092 -i 3 -a", "Quit", "About");

            Assert.Contains("Window: IFCBacquire - [1.0]", _Output);
            // The options -s, -p, -i and -a show up in the query as server=host:port, id and
            // autoconnect=1. The page's own port is the server's free port, hence \d+.
            Assert.Matches(@"URL: http://localhost:\d+/index.html\?options=1&server=http://127.0.0.1:8092&id=3&autoconnect=1", _Output);
            Assert.Contains("Status: 200 text/html", _Output);
            Assert.DoesNotContain("Version", _Output);
        }

        [Fact]
        public void BadOptionKeepsTheDefaults_AndClosingTheWindowEndsTheProgram()
        {
            string _Output = Run("gWebUI.dll", "-p abc", "close", "About");

            // A port that is not a number drops both server and id, leaves autoconnect at 0, and
            // the URL line must end right after it.
            Assert.Matches(@"URL: http://localhost:\d+/index.html\?options=1&autoconnect=0\r?\n", _Output);
            Assert.DoesNotContain("Version", _Output);
        }

        [Fact]
        public void AboutShowsVersionAddressAndWebsite()
        {
            string _Output = Run("gWebUI.dll", "", "About", "Quit");

            Assert.Contains("About: Version 1.0", _Output);
            Assert.Contains("100 Example Drive", _Output);
            Assert.Contains("Website: http://www.example-instruments.example/", _Output);
            Assert.Contains("logo: set", _Output);
        }

        [Fact]
        public void SecondCopyShowsTheMessageAndEnds_WhileTheFirstRunsOn()
        {
            using (Process _First = Start("gWebUI.dll", ""))
            {
                // Reads the first copy's output up to its URL line, so the first copy already
                // holds the mutex when the second starts.
                while (!_First.StandardOutput.ReadLine().StartsWith("URL:"))
                {
                }

                string _Output = Run("gWebUI.dll", "");

                Assert.Contains("There is already one instance of IFCBacquire running.", _Output);
                Assert.DoesNotContain("URL:", _Output);
                Assert.False(_First.HasExited);
                _First.StandardInput.WriteLine("Quit");
                Assert.True(_First.WaitForExit(60000));
            }
        }

        [Fact]
        public void MacStartSendsItsUserAgent_AndSavesADownloadInTheChosenFolder()
        {
            string _Folder = Directory.CreateTempSubdirectory().FullName;
            // A Mac on Apple silicon: its uname -m prints arm64.
            string _Machine = Directory.CreateTempSubdirectory().FullName;
            // A fake uname placed first on PATH makes the program see arm64. SetUnixFileMode and
            // the colon separator limit this test to Unix.
            File.WriteAllText(Path.Combine(_Machine, "uname"), "#!/bin/sh\necho arm64\n");
            File.SetUnixFileMode(Path.Combine(_Machine, "uname"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
            string _Path = Environment.GetEnvironmentVariable("PATH");
            // The child inherits this PATH because ProcessStartInfo copies the current environment
            // when it is created.
            Environment.SetEnvironmentVariable("PATH", _Machine + ":" + _Path);

            string _Output;
            try
            {
                // The lines answer the program in order: a data URL carrying a.txt, then the
                // download folder, then Quit.
                _Output = Run("gWebUI.Mac.dll", "-s 127.0.0.1 -i 3", DataUrl("hello", "a.txt"), _Folder, "Quit");
            }
            finally
            {
                // PATH is restored even when Run fails, so later tests see the real uname.
                Environment.SetEnvironmentVariable("PATH", _Path);
            }

            Assert.Matches(@"User agent: .+ IFCBacquire/MAC", _Output);
            Assert.Contains("Status: 200 text/html", _Output);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(_Folder, "a.txt")));
        }

        [Fact]
        public void MacDownloadWritesNothing_ForANameOutsideTheFolderOrACancelledFolder()
        {
            string _Parent = Directory.CreateTempSubdirectory().FullName;
            string _Folder = Directory.CreateDirectory(Path.Combine(_Parent, "chosen")).FullName;

            Run("gWebUI.Mac.dll", "", DataUrl("evil", "../evil.txt"), _Folder, DataUrl("data", "b.txt"), "", "Quit");

            Assert.Empty(Directory.GetFileSystemEntries(_Folder));
            // The parent holds only the chosen folder, so ../evil.txt was not written beside it.
            Assert.Equal(new[] { _Folder }, Directory.GetFileSystemEntries(_Parent));
        }
    }
}
