/*
 * Checks the runtime version, then opens the main window on a start file: the first command-line
 * argument, else the configured AppStart path if that file exists, else none.
 */
using System;
using System.Windows.Forms;
using System.IO;
using NorleRel.CLServer.Properties;
using NorleRel.Log;

namespace NorleRel.CLServer
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Older runtimes get a message box and the program exits.
            if (Environment.Version < new Version(4, 0, 30319))
            {
                MessageBox.Show("请安装.NET Framework 版本 4.0 或更高版本, 当前版本 " + Environment.Version,
                    Dict.AppError);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string appStart = Settings.Default.AppStart;
            if (appStart != "")
            {
                // A missing file clears the value, so the no-file form opens.
                appStart = AppDomain.CurrentDomain.BaseDirectory + appStart;
                if (!File.Exists(appStart))
                    appStart = "";
            }

            // An argument takes priority and is not checked for existence.
            if (args.Length > 0)
                Application.Run(new MainForm(args[0]));
            else if (appStart != "")
                Application.Run(new MainForm(appStart));
            else
                Application.Run(new MainForm());
        }
    }
}
