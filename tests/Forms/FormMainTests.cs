/*
 * Tests FormMain by opening it behind the licence check on a UiThread, choosing groups and then
 * using its own handlers. Read and Write run against serial or network device servers and the Web
 * API server. Private state is read and set through reflection, mainly the m_State reading step,
 * the read dictionaries and the group lists. Some tests call FormMain's static helpers directly,
 * and one follows the saved connection settings through a new FormMain and the program run in its
 * own process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ToolServiceInterface.Tests.Devices;
using TransducerLib.Models;
using Xunit;
using State = ToolServiceInterface.FormMain.EnumToolRead;

namespace ToolServiceInterface.Tests.Forms
{
    /// <summary>
    /// FormMain's jobs through its own handlers against the Web API and device stand-ins. The
    /// licence stand-in refuses, so the tests start behind the check: FormMain_Load is detached and
    /// the test sets what it leaves (user level, group list, COM list, grid colours).
    /// </summary>
    public class FormMainTests
    {
        /// <summary>
        /// Static and public are included because some members are set without an instance, such as
        /// the special function list.
        /// </summary>
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// GetField returns null for an unknown name, so a wrong name fails with a
        /// NullReferenceException.
        /// </summary>
        private static T Get<T>(object form, string name) => (T)typeof(FormMain).GetField(name, All).GetValue(form);

        private static void Set(object form, string name, object value) => typeof(FormMain).GetField(name, All).SetValue(form, value);

        private static object Call(object form, string name, params object[] args) => typeof(FormMain).GetMethod(name, All).Invoke(form, args);

        /// <summary>
        /// Runs on the UI thread, adds the system's serial port names to the COM list and selects
        /// the group unless groupId is 0.
        /// </summary>
        private static FormMain Open(UiThread ui, WebApiStandIn api, int groupId = 0, FormMain.EnumUserLevel level = FormMain.EnumUserLevel.UserLevel2)
        {
            return ui.Invoke(() =>
            {
                var form = BehindLicence.OpenFormMain(level);
                form.cmbComPort.Items.AddRange(SerialPort.GetPortNames());
                if (groupId != 0)
                {
                    BehindLicence.SelectGroup(form, groupId);
                }
                return form;
            });
        }

        private static void Connect(UiThread ui, FormMain form, DeviceStandIn device) => ui.Invoke(() =>
        {
            Get<TextBox>(form, "txtHost").Text = "127.0.0.1:" + device.Address;
            Call(form, "txtHost_Leave", form, EventArgs.Empty);
        });

        /// <summary>
        /// Reading is not awaited through the click. The test waits until m_State reaches next:
        /// Source goes to DestFirst after the first read and to DestSecond after the second, and a
        /// write returns it to Source.
        /// </summary>
        private static void Read(UiThread ui, FormMain form, State next)
        {
            ui.Invoke(() => form.btnRead.PerformClick());
            ui.WaitFor(() => Get<State>(form, "m_State") == next);
        }

        /// <summary>
        /// The link path carries the process ID so parallel test processes do not share it; callers
        /// delete it in finally.
        /// </summary>
        private static string Link() => "/dev/ttyUSB_fm" + Process.GetCurrentProcess().Id;

        /// <summary>
        /// A group 16 tool on the TELDEVIA stand-in: servo and tim EELIB items.
        /// </summary>
        private static string Tool16(string ident, string serial, uint angleOffset)
        {
            // A long is sent as its decimal text.
            object Long(uint v) => new { type = "long", data = v.ToString() };
            // A string is sent as the hex of its UTF-8 bytes without hyphens, e.g. "AB" becomes
            // "4142".
            object Str(string s) => new { type = "string", data = BitConverter.ToString(Encoding.UTF8.GetBytes(s)).Replace("-", "") };
            // Items are keyed "group.item" under their chip name.
            return JsonConvert.SerializeObject(new
            {
                eelib = new Dictionary<string, object>
                {
                    ["servo"] = new Dictionary<string, object> { ["4.1"] = Long(0), ["8.4"] = Long(angleOffset), ["8.5"] = Long(800), ["8.6"] = Long(100), ["11.4"] = Long(4711) },
                    ["tim"] = new Dictionary<string, object>
                    {
                        ["61.1"] = Str(serial), ["61.2"] = Long(1700000000), ["61.3"] = Str(ident), ["61.4"] = Str("4623"),
                        ["62.1"] = new { type = "char", data = "2" }, ["62.2"] = Long(1700000000), ["62.3"] = Str("service"), ["62.4"] = Str("0124"),
                        ["62.5"] = Long(5000), ["62.6"] = Long(4000), ["62.7"] = Long(1000),
                    },
                },
            });
        }

        private static JArray Recorded(WebApiStandIn api, UiThread ui)
        {
            // The server writes the recorded revisions to AssignedFile; the wait ends once that
            // file exists.
            ui.WaitFor(() => File.Exists(api.AssignedFile));
            return JArray.Parse(File.ReadAllText(api.AssignedFile));
        }

        [Fact]
        public void ChoosingAGroupLoadsItsSettingsAndShowsItsBoxes()
        {
            using (var api = new WebApiStandIn())
            using (var ui = new UiThread())
            {
                // Group 3 runs a serial protocol: only the COM list is shown.
                var form = Open(ui, api, 3);
                ui.Invoke(() =>
                {
                    Assert.Equal("EldaTor", Get<string>(form, "m_CommunicationProtocol"));
                    Assert.Equal(10, Get<List<DataFieldDefinition>>(form, "m_Definitions").Count);
                    Assert.Equal(new List<int> { 1, 2, 10, 5, 11, 34 }, Get<List<int>>(form, "m_OverviewTableFieldList"));
                    Assert.Equal(1, Get<List<int>>(form, "m_SpecialFunctionFieldList")[4]);
                    Assert.Equal("EL-300001", Get<ICollection<MaterialDataset>>(form, "m_MaterialDatasetGroup").Single().MatNo);
                    Assert.True(form.cmbComPort.Visible);
                    Assert.False(Get<TextBox>(form, "txtHost").Visible || form.btnTriggerCalibration.Visible || form.btnMotorCalibration.Visible);

                    // Group 6 swaps the COM list for the host box in the same place and shows
                    // trigger calibration.
                    BehindLicence.SelectGroup(form, 6);
                    Assert.Equal(34, Get<List<DataFieldDefinition>>(form, "m_Definitions").Count);
                    Assert.True(Get<TextBox>(form, "txtHost").Visible && form.btnTriggerCalibration.Visible);
                    Assert.Equal(form.cmbComPort.Location, Get<TextBox>(form, "txtHost").Location);
                    Assert.False(form.cmbComPort.Visible || form.btnMotorCalibration.Visible);

                    BehindLicence.SelectGroup(form, 16);
                    Assert.True(form.btnMotorCalibration.Visible);
                    Assert.False(form.btnTriggerCalibration.Visible);
                });

                // A group without definitions: the API answers 404.
                var data = JObject.Parse(File.ReadAllText(api.DataFile));
                // Emptying group 2's definitions makes the API answer 404, which gives the "no
                // definitions" message.
                data["materialGroups"].Children().Single(g => (int)g["id"] == 2)["fieldDefinitions"] = new JArray();
                File.WriteAllText(api.DataFile, data.ToString());
                ui.Invoke(() => BehindLicence.SelectGroup(form, 2));
                Assert.Equal(new[] { string.Format(Properties.Resources.No_Definitions_found_for_Group__0__, 2) }, ui.Messages);

                // Any other failure of the API (here 401) is shown as well.
                data["refusedUsers"] = new JArray(Environment.UserName);
                File.WriteAllText(api.DataFile, data.ToString());
                ui.Invoke(() => BehindLicence.SelectGroup(form, 3));
                Assert.Equal(2, ui.Messages.Count);
                Assert.Contains("HTTP 401", ui.Messages[1]);
            }
        }

        [Fact]
        public void ReadingASerialToolFillsTheSourceAndRecordsItAndWritingItAfterwards()
        {
            // Forty-byte memory image: material number from offset 0, serial number from offset
            // 10.
            var image = new byte[40];
            Encoding.ASCII.GetBytes("EL-300001").CopyTo(image, 0);
            Encoding.ASCII.GetBytes("SN-0003").CopyTo(image, 10);
            var link = Link();
            using (var api = new WebApiStandIn())
            using (var device = DeviceStandIn.Serial("eldator", image, "--link " + link))
            using (var ui = new UiThread())
            {
                try
                {
                    var form = Open(ui, api, 3);
                    ui.Invoke(() =>
                    {
                        form.cmbComPort.SelectedItem = link;
                        Call(form, "cmbComPort_Leave", form, EventArgs.Empty);
                    });

                    // The first read records the source tool with the API and fills the source
                    // grid.
                    Read(ui, form, State.DestFirst);

                    var revision = Recorded(api, ui).Single();
                    Assert.Equal(("EL-300001", "SN-0003"), ((string)revision["matNo"], (string)revision["serialNo"]));
                    ui.Invoke(() =>
                    {
                        Assert.Equal(new object[] { "EL-300001", "SN-0003" }, new[] { form.dgvSource[2, 0].Value, form.dgvSource[2, 1].Value });
                        Assert.Equal(Color.SeaGreen, form.dgvSource.BackgroundColor);
                    });
                    Assert.Empty(ui.Messages);

                    // The same transducer writes a second tool after its port was closed.
                    image[13] = (byte)'9';
                    File.WriteAllBytes(device.Image, image);
                    Read(ui, form, State.DestSecond);
                    // Only the success message is confirmed; every other question is answered No.
                    ui.Answer = text => text == "Written successfully!" ? DialogResult.OK : DialogResult.No;
                    ui.Invoke(() => form.btnWrite.PerformClick());
                    ui.WaitFor(() => ui.Messages.Contains("Written successfully!") && Get<State>(form, "m_State") == State.Source);
                    Assert.Single(ui.Messages);
                    // The write raised the tool's service counter.
                    Assert.Equal(1, File.ReadAllBytes(device.Image)[26]);
                }
                finally
                {
                    File.Delete(link);
                }
            }
        }

        [Fact]
        public void ReadingASecondTeldeviaToolCopiesTheCopyToNewFields()
        {
            // The device first holds tool EN-1600001 with angle offset 1200.
            using (var api = new WebApiStandIn())
            using (var device = DeviceStandIn.Teldevia(Tool16("EN-1600001", "SN-0001", 1200)))
            using (var ui = new UiThread())
            {
                var form = Open(ui, api, 16);
                Connect(ui, form, device);
                Read(ui, form, State.DestFirst);
                var revision = Recorded(api, ui).Single();
                Assert.Equal(("EN-1600001", "SN-0001"), ((string)revision["matNo"], (string)revision["serialNo"]));
                Assert.Equal("EN-1600001", ui.Invoke(() => form.dgvSource[2, 0].Value));

                // The second tool has its own ident, serial and an angle offset of 5.
                File.WriteAllText(device.Image, Tool16("EN-1600002", "SN-0002", 5));
                Read(ui, form, State.DestSecond);

                ui.Invoke(() =>
                {
                    // The target keeps the first tool's 1200 in field 804 and its ident in field
                    // 6103, takes the second tool's serial in field 6101 and the user name in
                    // field 6203. The target grid still shows the second tool's own ident.
                    var target = Get<Dictionary<int, ToolMemoryField>>(form, "m_TargetRead");
                    Assert.Equal(new object[] { 1200u, "EN-1600001", "SN-0002", Environment.UserName },
                        new[] { target[804].Value, target[6103].Value, target[6101].Value, target[6203].Value });
                    Assert.Equal("EN-1600002", form.dgvTarget[2, 0].Value);
                    Assert.Equal(Color.SeaGreen, form.dgvTarget.BackgroundColor);
                    Assert.True(form.btnWrite.Enabled);
                });
                Assert.Empty(ui.Messages);

                // A recording the API refuses with a status other than 400 or 500 is shown too.
                var data = JObject.Parse(File.ReadAllText(api.DataFile));
                data["refusedUsers"] = new JArray(Environment.UserName);
                File.WriteAllText(api.DataFile, data.ToString());
                // Calls the static recording directly with the target readings; its refusal
                // reaches the messages.
                ui.Invoke(() => FormMain.WriteCurrentDataToDbAsync("SN-0002", "EN-1600002", Get<Dictionary<int, ToolMemoryField>>(form, "m_TargetRead")));
                ui.WaitFor(() => ui.Messages.Count == 1, 10);
                Assert.Contains("HTTP 401", ui.Messages.Single());
            }
        }

        [Fact]
        public void EditOkMakesTheChangedValuesTheTarget()
        {
            using (var api = new WebApiStandIn())
            using (var device = DeviceStandIn.Teldevia(Tool16("EN-1600001", "SN-0001", 1200)))
            using (var ui = new UiThread())
            {
                var form = Open(ui, api, 16);
                Connect(ui, form, device);
                Read(ui, form, State.DestFirst);

                // BeginInvoke queues the click so the UI thread can run FormEdit's dialog while
                // the test waits for it.
                form.BeginInvoke(new Action(() => form.btnEdit.PerformClick()));
                var edit = ui.WaitForForm<FormEdit>();
                ui.Invoke(() =>
                {
                    var grid = (DataGridView)typeof(FormEdit).GetField("dgvEdit", All).GetValue(edit);
                    // Rows are matched by the ID text in the first cell; the value column is index
                    // 3.
                    grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "804").Cells[3].Value = "1300";
                    ((Button)typeof(FormEdit).GetField("btnOK", All).GetValue(edit)).PerformClick();
                });
                // After OK in Edit the form goes back to DestSecond.
                ui.WaitFor(() => Get<State>(form, "m_State") == State.DestSecond);

                ui.Invoke(() =>
                {
                    Assert.Equal(1300, Get<Dictionary<int, ToolMemoryField>>(form, "m_TargetRead")[804].Value);
                    // The edit changes only the target; the source keeps 1200.
                    Assert.Equal(1200u, Get<Dictionary<int, ToolMemoryField>>(form, "m_SourceRead")[804].Value);
                    Assert.Equal("1300", form.dgvTarget.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[1].Value == "Motor Angle Offset").Cells[2].Value);
                    Assert.True(form.btnWrite.Enabled);
                });
                Assert.Empty(ui.Messages);
            }
        }

        [Fact]
        public void SettingsOkBringsTheFormBackToItsInitialState()
        {
            using (var api = new WebApiStandIn())
            using (var device = DeviceStandIn.Teldevia(Tool16("EN-1600001", "SN-0001", 1200)))
            using (var ui = new UiThread())
            {
                var form = Open(ui, api, 16);
                Connect(ui, form, device);
                Read(ui, form, State.DestFirst);

                // Queued like the Edit click, so FormSettings can be found and answered.
                form.BeginInvoke(new Action(() => form.BtnSettings.PerformClick()));
                var settings = ui.WaitForForm<FormSettings>();
                ui.Invoke(() => settings.Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.OK).PerformClick());
                // OK in settings returns m_State to Source and clears the grids.
                ui.WaitFor(() => Get<State>(form, "m_State") == State.Source);

                ui.Invoke(() =>
                {
                    Assert.True(form.dgvSource.Rows.Cast<DataGridViewRow>().All(r => r.IsNewRow));
                    Assert.Equal(Properties.Resources._Read_Source_Tool_Memory, form.btnRead.Text);
                    Assert.True(form.cmbGroup.Enabled && !form.btnEdit.Enabled);
                });
            }
        }

        [Fact]
        public void ConnectionSettingsAreSavedAndComeBackAtTheNextStart()
        {
            var link = Link();
            using (var api = new WebApiStandIn())
            using (var device = DeviceStandIn.Serial("eldator", new byte[40], "--link " + link))
            using (var ui = new UiThread())
            {
                try
                {
                    var first = Open(ui, api, 16);
                    // -1 marks that the UI-thread lambda has not yet set them.
                    int group = -1, com = -1;
                    ui.Invoke(() =>
                    {
                        group = first.cmbGroup.SelectedIndex;
                        first.cmbComPort.SelectedItem = link;
                        com = first.cmbComPort.SelectedIndex;
                        Get<TextBox>(first, "txtHost").Text = "127.0.0.1:9901";
                        // Closing the first form saves the selected group, COM port and host.
                        first.Close();
                    });
                    // Reload reads the saved values back instead of the ones in memory.
                    Properties.Settings.Default.Reload();
                    var saved = Properties.Settings.Default;
                    // Set only in memory, so the next FormMain reaches this test's API.
                    saved["WebApiUrl"] = api.Url;
                    Assert.Equal((group, com, "127.0.0.1", (ushort)9901), (saved.LastMaterialNumber, saved.LastUsedCom, saved.LastUsedHost, saved.LastUsedPortNumber));

                    // The next start runs FormMain_Load: the licence stand-in refuses, lists no
                    // group and closes the form; the close is held off to see the boxes it filled.
                    FormClosingEventHandler keep = (s, e) => e.Cancel = true;
                    var next = ui.Invoke(() =>
                    {
                        var form = new FormMain();
                        // The handler cancels the close FormMain_Load asks for; it is removed
                        // before the real close.
                        form.FormClosing += keep;
                        form.Show();
                        return form;
                    });
                    ui.Invoke(() =>
                    {
                        Assert.Equal(link, next.cmbComPort.SelectedItem);
                        Assert.Equal("127.0.0.1:9901", Get<TextBox>(next, "txtHost").Text);
                        next.FormClosing -= keep;
                        next.Close();
                    });

                    // The program's own config, in its own process: the first start ends at "No
                    // license!" and saves; the host and port saved after it come back at the
                    // second start, which saves them again at its close.
                    XElement Value(XDocument config, string name) =>
                        config.Descendants("setting").Single(s => (string)s.Attribute("name") == name).Element("value");
                    var runs = new List<(string, string)>();
                    // The callback returns true only after the first run; runs[1] holds what the
                    // second start saved at its close.
                    StartTests.RunProgram(api.Url, home =>
                    {
                        var file = Directory.GetFiles(home, "user.config", SearchOption.AllDirectories).Single();
                        var config = XDocument.Load(file);
                        runs.Add((Value(config, "LastUsedHost").Value, Value(config, "LastUsedPortNumber").Value));
                        Value(config, "LastUsedHost").Value = "127.0.0.1";
                        Value(config, "LastUsedPortNumber").Value = "9901";
                        config.Save(file);
                        return runs.Count == 1;
                    });
                    Assert.Equal(("127.0.0.1", "9901"), runs[1]);
                }
                finally
                {
                    // The settings are put back to fixed values and saved, so later starts do not
                    // inherit this test's choices.
                    File.Delete(link);
                    var settings = Properties.Settings.Default;
                    (settings.LastMaterialNumber, settings.LastUsedCom, settings.LastUsedHost, settings.LastUsedPortNumber) = (0, 0, "", (ushort)9900);
                    settings.Save();
                }
            }
        }

        [Fact]
        public void IdentAndSerialNumberAreTakenFromTheFieldsOfTheSpecialList()
        {
            using (var ui = new UiThread())
            {
                // Field 1 holds an ident; field 2 holds a null serial.
                var values = new Dictionary<int, ToolMemoryField> { [1] = new ToolMemoryField("EL-300001", "Ident"), [2] = new ToolMemoryField(null, "Serial") };
                bool Take(List<int> list, out string ident, out string serial)
                {
                    // "old" shows whether the call overwrote the ref arguments.
                    string i = "old", s = "old";
                    var ok = ui.Invoke(() =>
                    {
                        // The list is set on the static field, which is why no form is needed.
                        Set(null, "m_SpecialFunctionFieldList", list);
                        return FormMain.GetIdentNrAndSerialNr(ref i, ref s, values);
                    });
                    (ident, serial) = (i, s);
                    return ok;
                }

                // Index 4 names ident field 1 and index 5 names serial field 2; a null serial is
                // still taken and the call succeeds.
                Assert.True(Take(new List<int> { 5, 6, 0, 11, 1, 2, 0, 0, 0 }, out var ident, out var serial));
                Assert.Equal(("EL-300001", null), (ident, serial));
                Assert.Empty(ui.Messages);

                // An empty list fails without any message.
                Assert.False(Take(new List<int>(), out ident, out serial));
                Assert.Empty(ui.Messages);

                // Index 4 is 0, so the ident field is not predefined; index 5 names field 7, which
                // is missing, so the serial is not found. Both are reported and neither ref value
                // changes.
                Assert.False(Take(new List<int> { 5, 6, 0, 11, 0, 7, 0, 0, 0 }, out ident, out serial));
                Assert.Equal(("old", "old"), (ident, serial));
                Assert.Equal(new[]
                {
                    Properties.Resources.The_field_number_of_the_ident_number_is_not_predefined_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_,
                    Properties.Resources.The_field_number_of_the_serial_number_cannot_be_found_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_,
                }, ui.Messages);
            }
        }

        [Fact]
        public void ImplausibleIdentOrSerialNumberAsksAndNoStops()
        {
            using (var api = new WebApiStandIn())
            using (var ui = new UiThread())
            {
                var form = Open(ui, api, 3);
                bool Check(State state, object ident, object serial)
                {
                    var values = new Dictionary<int, ToolMemoryField> { [1] = new ToolMemoryField(ident, "Ident"), [2] = new ToolMemoryField(serial, "Serial") };
                    return ui.Invoke(() =>
                    {
                        Set(form, "m_State", state);
                        return form.CheckPlausibilityOfIdentAndSerialNrToBreak(values);
                    });
                }

                // A plausible ident and serial pass without any question.
                Assert.False(Check(State.Source, "EL-300001", "SN-0003"));
                Assert.Empty(ui.Messages);

                ui.Answer = text => DialogResult.Yes;
                // A null ident and serial ask whether to continue; Yes lets the caller go on.
                Assert.False(Check(State.Source, null, null));
                Assert.Contains(Properties.Resources.Are_you_sure_to_continue_, ui.Messages.Last());

                ui.Answer = text => DialogResult.No;
                // The ident "*" is reported as a factory default; answering No stops the caller
                // and resets the state to Source.
                Assert.True(Check(State.DestFirst, "*", "SN-0003"));
                Assert.StartsWith(string.Format(Properties.Resources.Device_not_recognized__0_The_identification_number_is_a_factory_default_value_, "\r\n\r\n"), ui.Messages.Last());
                Assert.Contains(Properties.Resources.Are_you_sure_to_go_next_in_order_to_copy_the_source_memory_to_the_target_memory_, ui.Messages.Last());
                Assert.Equal(State.Source, ui.Invoke(() => Get<State>(form, "m_State")));

                // After reading the target no question is asked.
                Assert.False(Check(State.DestSecond, null, null));
                Assert.Equal(2, ui.Messages.Count);

                // Without the ident field the caller stops and the form is reset.
                var noIdent = new Dictionary<int, ToolMemoryField> { [2] = new ToolMemoryField("SN-0003", "Serial") };
                Assert.True(ui.Invoke(() => form.CheckPlausibilityOfIdentAndSerialNrToBreak(noIdent)));
                Assert.Equal(Properties.Resources.The_field_number_of_the_ident_number_cannot_be_found_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_, ui.Messages.Last());
                Assert.Equal(State.Source, ui.Invoke(() => Get<State>(form, "m_State")));
            }
        }
    }
}
