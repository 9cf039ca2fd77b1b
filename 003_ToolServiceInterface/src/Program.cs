/*
 * Runs the Windows Forms main window at most once at a time, using a named mutex to detect a
 * second copy. The UI culture comes from the saved language setting, so the duplicate-start
 * warning is shown in that language as well.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using ToolServiceInterface.Properties;

namespace ToolServiceInterface
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // The mutex stays owned until Main returns; createdNew is false when another process
            // already holds the name.
            using (new Mutex(true, "ToolServiceInterface", out var createdNew))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.LastUsedLanguage);

                if (createdNew)
                {
                    ApplicationConfiguration.Initialize();
                    Application.Run(new FormMain());
                }
                else
                {
                    MessageBox.Show(Resources.The_program_is_already_open_, @"Tool Service Interface",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
    }
}
