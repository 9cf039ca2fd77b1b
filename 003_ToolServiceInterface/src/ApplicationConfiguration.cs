using System.Windows.Forms;

namespace ToolServiceInterface
{
    /// <summary>
    /// The application's start-up configuration for Windows Forms.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
