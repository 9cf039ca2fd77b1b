using System.Drawing;
using System.Windows.Forms;

namespace ToolServiceInterface
{
    /// <summary>
    /// Shown by FormMain_Load while the main form is prepared, and closed there again. Nothing
    /// pumps messages in between, so the form paints itself as soon as it becomes visible. It is
    /// not TopMost, because message boxes may appear while it is open.
    /// </summary>
    public class SplashScreen : Form
    {
        private readonly Label lblText;

        public SplashScreen()
        {
            lblText = new Label
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font(SystemFonts.DefaultFont.FontFamily, 14F, FontStyle.Bold),
                Text = "Tool Service Interface\r\n\r\nLoading, please wait ...",
                TextAlign = ContentAlignment.MiddleCenter
            };

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 150);
            BackColor = SystemColors.Window;
            Controls.Add(lblText);
        }

        /// <summary>
        /// Show makes the form visible without painting it, and no message loop runs before it is
        /// closed again. So it paints itself here, the form and then the label. Under Mono the
        /// drawing then still waits in the X client's output buffer; reading the mouse position
        /// is a round trip to the X server, which sends the buffer on. On Windows it costs
        /// nothing.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value);
            if (value)
            {
                Refresh();
                lblText.Update();
                _ = MousePosition;
            }
        }
    }
}
