using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using ToolServiceInterface.Tests.Devices;
using Xunit;

namespace ToolServiceInterface.Tests.Forms
{
    /// <summary>
    /// Trigger calibration (group 6) as FormMain opens it, against the TELDEVIA and Web API
    /// stand-ins. FormMain starts behind the licence check: user level and group list are set as
    /// the check would leave them.
    /// </summary>
    public class TriggerCalibrationTests
    {
        private const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        [Fact]
        public void CalibrationRunsToItsEndAndWritesTheLimits()
        {
            using var bench = new Bench("61EA6001");
            var cal = bench.OpenCalibration();
            bench.Press(cal, "btnOK"); // begin: button state checked, trigger polling starts
            bench.MeasureAll(cal);
            Assert.Equal("Calibration is completed. Save?", bench.Ui.Invoke(() => Get<TextBox>(cal, "txtInstruction").Text));

            bench.Press(cal, "btnOK"); // write, read back, compare
            bench.Ui.WaitFor(() => !cal.Visible);

            Assert.Equal("Calibration is successfully completed", bench.Ui.Invoke(() => Get<TextBox>(cal, "txtInstruction").Text));
            Assert.Equal(new[] { "Close calibration." }, bench.Ui.Messages);
            // 15-26 trigger 1 and 2 (released, middle, pressed), 3-6 button 1, 7-10 button 2
            Assert.Equal(new[] { 3000, 3700, 2375, 2875, 1200, 2175, 500, 1389, 1390, 1410, 1411, 2500, 2240, 3300, 1500, 2200, 2240, 3300, 1500, 2200 }, bench.Limits());
            // Every close reports Cancel: FormMain is back at its initial state.
            bench.AssertMainAtInitialState();
        }

        [Fact]
        public void ToolExchangedBetweenTheReadsCancelsWithItsMessage()
        {
            using var bench = new Bench("61EA6001");
            bench.ReadSource();
            bench.SetImage(image => image["eelib"]["tim"]["61.1"]["data"] = Hex("SN-4712"));

            bench.Press(bench.Main, "btnTriggerCalibration");
            bench.AssertMainAtInitialState();

            Assert.Equal(new[] { "The tool has been exchanged. Calibration is canceled." }, bench.Ui.Messages);
            Assert.Empty(bench.Ui.Invoke(() => Application.OpenForms.OfType<FormTriggerCalibration>().ToList()));
        }

        [Fact]
        public void ToolExchangedDuringTheCalibrationWritesNothing()
        {
            using var bench = new Bench("61EA6001");
            var cal = bench.OpenCalibration();
            bench.Press(cal, "btnOK");
            bench.MeasureAll(cal);
            bench.SetImage(image => image["timko"]["switch"]["15"] = 999);

            bench.Press(cal, "btnOK");
            bench.Ui.WaitFor(() => !cal.Visible);

            Assert.Equal(new[] { "The tool has been exchanged. Calibration failed.", "Close calibration." }, bench.Ui.Messages);
            Assert.Equal("Calibration NOT successfully completed", bench.Ui.Invoke(() => Get<TextBox>(cal, "txtInstruction").Text));
            Assert.Equal(116, bench.Limits()[1]);
        }

        /// <summary>
        /// A tool of no known type: the pistol type chosen, the middle position measured, and step
        /// 2 repeated after its released measurement.
        /// </summary>
        [Fact]
        public void PistolWithMiddleMeasurementAndRepeatedStep()
        {
            using var bench = new Bench("TR-600003");
            var cal = bench.OpenCalibration();
            bench.Ui.Invoke(() =>
            {
                cal.GetType().GetMethod("rdoPistol_MouseClick", ANY).Invoke(cal, new object[] { Get<RadioButton>(cal, "rdoPistol"), new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
                Get<CheckBox>(cal, "chkMiddle").Checked = true;
            });
            bench.Press(cal, "btnOK");

            // OK double-clicked: the second click finds OK disabled and starts no other step.
            bench.Measure(cal, "txtLiveValue1", "txtTrigger1Released", 3200, 1000, 3300, 3400, twice: true);
            bench.Measure(cal, "txtLiveValue1", "txtTrigger1Middle", 2600, 1400, 3300, 3400);
            bench.Measure(cal, "txtLiveValue1", "txtTrigger1Pressed", 2000, 2000, 3300, 3400);
            bench.Measure(cal, "txtLiveValue3", "txtPushB1Released", 2000, 2000, 3300, 3400);
            bench.Press(cal, "btnRepeat2");
            Assert.Equal("", bench.Ui.Invoke(() => Get<TextBox>(cal, "txtPushB1Released").Text));
            bench.Measure(cal, "txtLiveValue3", "txtPushB1Released", 2000, 2000, 3400, 3400);
            bench.Measure(cal, "txtLiveValue3", "txtPushB1Pressed", 2000, 2000, 3000, 3400);
            bench.Measure(cal, "txtLiveValue4", "txtPushB2Released", 2000, 2000, 3000, 3400);
            bench.Measure(cal, "txtLiveValue4", "txtPushB2Pressed", 2000, 2000, 3000, 3000);
            bench.Press(cal, "btnOK");
            bench.Ui.WaitFor(() => !cal.Visible);

            Assert.Equal("Calibration of Start Switch / Buttons (...EP... Tool)", bench.Ui.Invoke(() => cal.Text));
            Assert.Equal(new[] { 3020, 3700, 2420, 2780, 1700, 2300, 500, 1389, 1390, 1410, 1411, 2500, 3120, 3900, 2500, 3100, 3120, 3900, 2500, 3100 }, bench.Limits());
        }

        /// <summary>
        /// Last saved values shows what the tool holds now and, on OK, makes it the baseline; its
        /// Cancel ends the calibration and FormMain is back at its initial state.
        /// </summary>
        [Fact]
        public void LastSavedValuesBecomeTheBaselineAndCancelEnds()
        {
            using var bench = new Bench("61EA6001");
            var cal = bench.OpenCalibration();
            bench.Press(cal, "btnOK");
            bench.Ui.WaitFor(() => Get<Button>(cal, "btnLastSavedV").Enabled);
            bench.SetImage(image => image["timko"]["switch"]["3"] = 777);

            bench.Ui.Invoke(() => cal.BeginInvoke(new Action(() => Get<Button>(cal, "btnLastSavedV").PerformClick())));
            var values = bench.Ui.WaitForForm<FormTriggerCalibrationValue>();
            bench.Ui.WaitFor(() => Get<Button>(values, "btnOK").Enabled);
            var row = bench.Ui.Invoke(() => Get<DataGridView>(values, "dgvValues").Rows.Cast<DataGridViewRow>().Single(r => (int)r.Cells[0].Value == 3));
            Assert.Equal(new object[] { 103u, 777u, Color.Yellow }, bench.Ui.Invoke(() => new object[] { row.Cells[2].Value, row.Cells[3].Value, row.DefaultCellStyle.BackColor }));
            bench.Ui.Invoke(() => Get<Button>(values, "btnOK").PerformClick());
            bench.Ui.WaitFor(() => !values.Visible);
            Assert.Equal(777u, bench.Ui.Invoke(() => Get<System.Collections.Generic.Dictionary<int, TransducerLib.Models.ToolMemoryField>>(cal, "m_SwitchLimitRead")[3].Value));

            // Cancel in the dialog ends the calibration with no message, though the live-value
            // loop still reads.
            bench.Ui.Invoke(() => cal.BeginInvoke(new Action(() => Get<Button>(cal, "btnLastSavedV").PerformClick())));
            values = bench.Ui.WaitForForm<FormTriggerCalibrationValue>();
            bench.Ui.Invoke(() => Get<Button>(values, "btnCancel").PerformClick());
            bench.Ui.WaitFor(() => !cal.Visible);
            bench.AssertMainAtInitialState();
            System.Threading.Thread.Sleep(1000);
            Assert.Empty(bench.Ui.Messages);
        }

        private static string Hex(string text) => BitConverter.ToString(Encoding.UTF8.GetBytes(text)).Replace("-", "");

        private static T Get<T>(object owner, string name) => (T)Field(owner, name);

        private static object Field(object owner, string name) => owner.GetType().GetField(name, ANY).GetValue(owner);

        /// <summary>
        /// Web API and TELDEVIA stand-ins, the UI thread and FormMain with group 6 chosen and the
        /// stand-in's host and port entered.
        /// </summary>
        private sealed class Bench : IDisposable
        {
            private readonly WebApiStandIn m_Api;

            public DeviceStandIn Tool { get; }
            public UiThread Ui { get; }
            public FormMain Main { get; }

            public Bench(string matNo)
            {
                m_Api = new WebApiStandIn();
                Tool = DeviceStandIn.Teldevia(ToolImage(matNo));
                Ui = new UiThread();
                Properties.Settings.Default.LastUsedHost = "127.0.0.1";
                Properties.Settings.Default.LastUsedPortNumber = ushort.Parse(Tool.Address);
                Main = Ui.Invoke(() =>
                {
                    var form = BehindLicence.OpenFormMain();
                    BehindLicence.SelectGroup(form, 6);
                    return form;
                });
            }

            private static string ToolImage(string matNo)
            {
                var tim = new JObject
                {
                    ["61.1"] = Item("string", Hex("SN-4711")),
                    ["61.2"] = Item("long", "1700000000"),
                    ["61.3"] = Item("string", Hex(matNo)),
                    ["61.4"] = Item("string", Hex("4623")),
                    ["62.1"] = Item("char", "2"),
                    ["62.2"] = Item("long", "1710000000"),
                    ["62.3"] = Item("string", Hex("service")),
                    ["62.4"] = Item("string", Hex("1024")),
                    ["1.1"] = Item("float", "8.5"),
                    ["1.2"] = Item("short", "1500"),
                };
                var switches = new JObject { ["0"] = 20, ["31"] = 1 };
                foreach (var n in Enumerable.Range(3, 8).Concat(Enumerable.Range(15, 12)))
                {
                    switches[n.ToString()] = 100 + n;
                }
                return new JObject
                {
                    ["eelib"] = new JObject { ["tim"] = tim },
                    ["counter"] = new JObject { ["1"] = 5000, ["2"] = 4000, ["3"] = 1000 },
                    ["timko"] = new JObject { ["switch"] = switches, ["adc"] = new JObject { ["0"] = 3200, ["1"] = 1000, ["2"] = 2900, ["3"] = 2900 } },
                }.ToString();
            }

            private static JObject Item(string type, string data) => new JObject { ["type"] = type, ["data"] = data };

            /// <summary>
            /// Changes the tool as the stand-in serves it; the file is replaced whole.
            /// </summary>
            public void SetImage(Action<JObject> change)
            {
                var image = JObject.Parse(File.ReadAllText(Tool.Image));
                change(image);
                File.WriteAllText(Tool.Image + ".new", image.ToString());
                File.Replace(Tool.Image + ".new", Tool.Image, null);
            }

            public void Press(Form form, string button)
            {
                Ui.Invoke(() => form.GetType().GetMethod(button + "_Click", ANY).Invoke(form, new object[] { Get<Button>(form, button), EventArgs.Empty }));
            }

            public FormTriggerCalibration OpenCalibration()
            {
                ReadSource();
                Press(Main, "btnTriggerCalibration");
                var cal = Ui.WaitForForm<FormTriggerCalibration>();
                Ui.WaitFor(() => Get<Button>(cal, "btnOK").Enabled);
                return cal;
            }

            /// <summary>
            /// The six measurements of a normal tool without middle position: start switches
            /// released and pressed, then buttons 1 and 2 released and pressed.
            /// </summary>
            public void MeasureAll(FormTriggerCalibration cal)
            {
                Measure(cal, "txtLiveValue1", "txtTrigger1Released", 3200, 1000, 2900, 2900);
                Measure(cal, "txtLiveValue1", "txtTrigger1Pressed", 1500, 2000, 2900, 2900);
                Measure(cal, "txtLiveValue3", "txtPushB1Released", 1500, 2000, 2800, 2900);
                Measure(cal, "txtLiveValue3", "txtPushB1Pressed", 1500, 2000, 2000, 2900);
                Measure(cal, "txtLiveValue4", "txtPushB2Released", 1500, 2000, 2000, 2800);
                Measure(cal, "txtLiveValue4", "txtPushB2Pressed", 1500, 2000, 2000, 2000);
            }

            /// <summary>
            /// The tool's switch limits in the order of TriggerCaliDefinitions: 15-26, then 3-10.
            /// </summary>
            public int[] Limits()
            {
                var limits = JObject.Parse(File.ReadAllText(Tool.Image))["timko"]["switch"];
                return Enumerable.Range(15, 12).Concat(Enumerable.Range(3, 8)).Select(n => (int)limits[n.ToString()]).ToArray();
            }

            /// <summary>
            /// Waits until FormMain is back at reading the source, with the calibration button off.
            /// </summary>
            public void AssertMainAtInitialState()
            {
                Ui.WaitFor(() => (FormMain.EnumToolRead)Field(Main, "m_State") == FormMain.EnumToolRead.Source, 10);
                Assert.False(Ui.Invoke(() => Get<Button>(Main, "btnTriggerCalibration").Enabled));
            }

            public void ReadSource()
            {
                Ui.Invoke(() => Main.GetType().GetMethod("btnRead_ClickAsync", ANY).Invoke(Main, new object[] { Get<Button>(Main, "btnRead"), EventArgs.Empty }));
                Ui.WaitFor(() => Get<Button>(Main, "btnTriggerCalibration").Enabled);
                Ui.Messages.Clear();
            }

            /// <summary>
            /// Puts the start switches and buttons where the step wants them (the four adc
            /// values), waits until the live value shows it, presses OK (twice: clicks it twice at
            /// once, as a double click) and waits for the result.
            /// </summary>
            public void Measure(FormTriggerCalibration cal, string live, string result, int adc0, int adc1, int adc2, int adc3, bool twice = false)
            {
                var adc = new[] { adc0, adc1, adc2, adc3 };
                SetImage(image =>
                {
                    for (var i = 0; i < adc.Length; i++)
                        image["timko"]["adc"][i.ToString()] = adc[i];
                });
                var shown = adc[live == "txtLiveValue1" ? 0 : live == "txtLiveValue3" ? 2 : 3].ToString();
                Ui.WaitFor(() => Get<TextBox>(cal, live).Text == shown && Get<Button>(cal, "btnOK").Enabled);
                System.Threading.Thread.Sleep(1000);
                if (twice)
                    Ui.Invoke(() => { var ok = Get<Button>(cal, "btnOK"); ok.PerformClick(); ok.PerformClick(); });
                else
                    Press(cal, "btnOK");
                Ui.WaitFor(() => Get<TextBox>(cal, result).Text != "" && Get<Button>(cal, "btnOK").Enabled);
            }

            public void Dispose()
            {
                Ui.Invoke(() =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                        form.Close();
                    Main.Dispose();
                });
                Ui.Dispose();
                Tool.Dispose();
                m_Api.Dispose();
            }
        }
    }
}
