using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ToolServiceInterface.Tests.Forms
{
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheGroupsAndClosesWithoutLicence()
        {
            using (new WebApiStandIn())
            using (var ui = new UiThread())
            {
                var form = ui.Invoke(() => new FormMain());
                ui.Invoke(() => form.Show());
                ui.WaitFor(() => form.IsDisposed || !form.Visible);

                Assert.Contains(ui.Messages, m => m.StartsWith("No license!"));
            }
        }
    }
}
