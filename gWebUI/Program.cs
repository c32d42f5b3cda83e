/*
 * Runs frmMain, given the command-line arguments, on the platform Eto detects.
 */
using System;
using Eto.Forms;

namespace gWebUI
{
    class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            new Application(Eto.Platform.Detect).Run(new frmMain(args));
        }
    }
}
