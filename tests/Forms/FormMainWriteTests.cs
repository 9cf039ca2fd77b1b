using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using ToolServiceInterface.Tests.Devices;
using TransducerLib.Models;
using Xunit;

namespace ToolServiceInterface.Tests.Forms
{
    /// <summary>
    /// FormMain's write (job 5) and service counter reset (job 6) through its own handlers on a
    /// TELDEVIA tool of group 6, started behind the licence check; then the checks the write rests
    /// on: CompareObject and the host:port parsing of SaveDefaultHostPort.
    /// </summary>
    public class FormMainWriteTests
    {
        /// <summary>
        /// Covers instance and static, public and private members, so one lookup finds both private
        /// handlers and static fields such as m_GroupId.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// UTF-8 bytes as uppercase hex with the dashes of BitConverter removed, e.g. "tech" gives
        /// "74-65-63-68" and then "74656368".
        /// </summary>
        private static string Hex(string text) => BitConverter.ToString(Encoding.UTF8.GetBytes(text)).Replace("-", "");

        /// <summary>
        /// A tool of group 6 as teldevia.py keeps it: every field of the group's definitions.
        /// </summary>
        private static string Tool(string serial, string ident, string torque, uint total = 1500, uint atLastService = 1000, uint sinceService = 500)
        {
            // Every entry is a type/data pair: string fields carry Hex text, and numeric fields
            // carry decimal text.
            JObject Item(string type, string data) => new JObject { ["type"] = type, ["data"] = data };
            var tim = new JObject
            {
                ["61.1"] = Item("string", Hex(serial)), ["61.2"] = Item("long", "1600000000"),
                ["61.3"] = Item("string", Hex(ident)), ["61.4"] = Item("string", Hex("3820")),
                ["62.1"] = Item("char", "2"), ["62.2"] = Item("long", "1650000000"),
                ["62.3"] = Item("string", Hex("tech")), ["62.4"] = Item("string", Hex("1522")),
                ["1.1"] = Item("float", torque), ["1.2"] = Item("short", "1500"),
            };
            // Range(0, 27) yields 0 to 26, and && binds tighter than ||, so the keys are 0, 3–10
            // and 15–26 (21 switches). Each switch's value is 100 plus its key, e.g. key 15 holds
            // 115.
            var switches = new JObject(Enumerable.Range(0, 27).Where(o => o == 0 || o >= 3 && o <= 10 || o >= 15).Select(o => new JProperty(o.ToString(), 100 + o)));
            // With the defaults, since-service 500 equals total 1500 minus at-last-service 1000,
            // the relation the reset test checks afterwards.
            return new JObject
            {
                ["eelib"] = new JObject { ["tim"] = tim },
                ["counter"] = new JObject { ["1"] = total, ["2"] = atLastService, ["3"] = sinceService },
                ["timko"] = new JObject { ["switch"] = switches },
            }.ToString();
        }

        /// <summary>
        /// Web API and TELDEVIA stand-ins and a FormMain in the state the licence check would
        /// leave (level and group list; FormMain_Load is taken off so the refusing check does not
        /// run), with group 6 chosen when a tool is given. Dispose restores the saved settings.
        /// </summary>
        private sealed class Bench : IDisposable
        {
            private readonly string m_Host = Properties.Settings.Default.LastUsedHost;
            private readonly ushort m_Port = Properties.Settings.Default.LastUsedPortNumber;
            private readonly int m_Com = Properties.Settings.Default.LastUsedCom;
            private readonly int m_Group = Properties.Settings.Default.LastMaterialNumber;

            public WebApiStandIn Api { get; }
            public DeviceStandIn Device { get; }
            public UiThread Ui { get; }
            public FormMain Form { get; }

            /// <summary>
            /// A null tool starts no device and leaves host, port and group alone; the
            /// SaveDefaultHostPort test uses this.
            /// </summary>
            public Bench(string tool, FormMain.EnumUserLevel level)
            {
                // If any step throws, Dispose tears down whatever was already built. It copes with
                // nulls through ?. and the Form check.
                try
                {
                    Api = new WebApiStandIn();
                    if (tool != null)
                    {
                        Device = DeviceStandIn.Teldevia(tool);
                        Properties.Settings.Default.LastUsedHost = "127.0.0.1";
                        Properties.Settings.Default.LastUsedPortNumber = ushort.Parse(Device.Address);
                    }
                    Ui = new UiThread();
                    // The form is built on the UI thread so its controls belong to that thread,
                    // and every later access goes through Ui.Invoke.
                    Form = Ui.Invoke(() => BehindLicence.OpenFormMain(level));
                    if (tool != null)
                        Ui.Invoke(() => BehindLicence.SelectGroup(Form, 6));
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            /// <summary>
            /// GetField returns null for an unknown name, so a misspelt name ends in
            /// NullReferenceException, and a wrong T in InvalidCastException.
            /// </summary>
            public T Get<T>(string name) => (T)typeof(FormMain).GetField(name, Any).GetValue(Form);

            /// <summary>
            /// Read afresh on each access, so WaitFor polls the form's current state from the test
            /// thread.
            /// </summary>
            public FormMain.EnumToolRead State => Get<FormMain.EnumToolRead>("m_State");

            /// <summary>
            /// Runs a private handler or method of the form on the UI thread.
            /// </summary>
            public object Call(string method, params object[] arguments) =>
                Ui.Invoke(() => typeof(FormMain).GetMethod(method, Any).Invoke(Form, arguments));

            /// <summary>
            /// Clicks Read and waits for the state the read leads to.
            /// </summary>
            public void Read(FormMain.EnumToolRead next)
            {
                // The button is passed as sender, as a real click would do.
                Call("btnRead_ClickAsync", Form.btnRead, EventArgs.Empty);
                // The wait, not the return of Call, marks the end of the read.
                Ui.WaitFor(() => State == next);
            }

            /// <summary>
            /// The revisions recorded through AssignedDataAsync, once there are at least count.
            /// </summary>
            public JArray Records(int count)
            {
                // Parses the file on every poll until it exists and holds at least count entries.
                // The file is then parsed again, so the result may hold more than count.
                Ui.WaitFor(() => File.Exists(Api.AssignedFile) && JArray.Parse(File.ReadAllText(Api.AssignedFile)).Count >= count);
                return JArray.Parse(File.ReadAllText(Api.AssignedFile));
            }

            public void Dispose()
            {
                // The form is closed on its own thread before that thread is disposed.
                if (Form != null)
                    Ui.Invoke(() => Form.Close());
                Ui?.Dispose();
                Device?.Dispose();
                Api?.Dispose();
                // All four saved values are restored and saved, so later tests and runs start from
                // the earlier settings.
                Properties.Settings.Default.LastUsedHost = m_Host;
                Properties.Settings.Default.LastUsedPortNumber = m_Port;
                Properties.Settings.Default.LastUsedCom = m_Com;
                Properties.Settings.Default.LastMaterialNumber = m_Group;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Value of the first entry with that valueId, or null when the record has none.
        /// </summary>
        private static string Value(JToken record, int valueId) =>
            (string)record["assignedDataValues"].FirstOrDefault(v => (int)v["valueId"] == valueId)?["value"];

        [Fact]
        public void WriteCopiesTheSourceIntoTheSecondToolRecordsAndVerifies()
        {
            using (var bench = new Bench(Tool("SN-A1", "61EA6001", "8.5"), FormMain.EnumUserLevel.UserLevel2))
            {
                bench.Read(FormMain.EnumToolRead.DestFirst);
                // Replacing the image between reads makes the one device act as the second tool.
                File.WriteAllText(bench.Device.Image, Tool("SN-B2", "61EA6001", "4"));
                bench.Read(FormMain.EnumToolRead.DestSecond);

                Color? verified = null;
                // Only the success box records the target grid's colour. Every box, that one
                // included, is answered with None.
                bench.Ui.Answer = text =>
                {
                    if (text == "Written successfully!")
                        verified = bench.Form.dgvTarget.BackgroundColor;
                    return DialogResult.None;
                };
                bench.Call("btnWrite_ClickAsync", bench.Form.btnWrite, EventArgs.Empty);
                // Both the success box and the return to Source must be seen, or the checks below
                // could run mid-write.
                bench.Ui.WaitFor(() => verified != null && bench.State == FormMain.EnumToolRead.Source);
                var records = bench.Records(3);

                Assert.Equal(Color.SeaGreen, verified);
                var tim = JObject.Parse(File.ReadAllText(bench.Device.Image))["eelib"]["tim"];
                // The target takes the source's 1.1 value but keeps its own serial; 62.1 becomes
                // "3" and 62.3 the hex of the current user name.
                Assert.Equal(new[] { "8.5", Hex("SN-B2"), "3", Hex(Environment.UserName) },
                    new[] { "1.1", "61.1", "62.1", "62.3" }.Select(k => (string)tim[k]["data"]));
                // The source reading, the second tool before writing and after writing.
                Assert.Equal(new[] { "SN-A1/8.5", "SN-B2/4", "SN-B2/8.5" },
                    records.Select(r => $"{r["serialNo"]}/{Value(r, 101)}").OrderBy(s => s));
                // Every record, including the target's own, carries the shared ident as matNo.
                Assert.All(records, r => Assert.Equal("61EA6001", (string)r["matNo"]));
            }
        }

        [Fact]
        public void WriteRefusesATargetIdentUnknownToTheDatabase()
        {
            // Kept as text so the image can be compared whole after the refused write.
            var target = Tool("SN-B2", "61XX0000", "4");
            using (var bench = new Bench(Tool("SN-A1", "61XX0000", "8.5"), FormMain.EnumUserLevel.UserLevel2))
            {
                // The source ident is not in the group either: go on when asked.
                bench.Ui.Answer = text => text.Contains("Are you sure") ? DialogResult.Yes : DialogResult.None;
                bench.Read(FormMain.EnumToolRead.DestFirst);
                File.WriteAllText(bench.Device.Image, target);
                bench.Read(FormMain.EnumToolRead.DestSecond);

                bench.Call("btnWrite_ClickAsync", bench.Form.btnWrite, EventArgs.Empty);
                bench.Ui.WaitFor(() => bench.State == FormMain.EnumToolRead.Source);

                // The refusal text also names the unknown target ident.
                Assert.Contains(bench.Ui.Messages, m => m.StartsWith("Writing is not allowed!") && m.Contains("Cannot find this target ident number 61XX0000 in the DB."));
                // Image unchanged to the byte, and no assigned file at all, so not even the source
                // reading was recorded.
                Assert.Equal(target, File.ReadAllText(bench.Device.Image));
                Assert.False(File.Exists(bench.Api.AssignedFile));
            }
        }

        [Fact]
        public void ServiceCounterResetAtLevel1IsStampedAndWritten()
        {
            // Counters start at total 1500, 1000 at the last service and 500 since.
            using (var bench = new Bench(Tool("SN-A1", "61EA6001", "8.5", 1500, 1000, 500), FormMain.EnumUserLevel.UserLevel1))
            {
                // Only the box asking before the reset gets Yes; every other box gets None.
                bench.Ui.Answer = text => text.StartsWith("Before resetting the service counter") ? DialogResult.Yes : DialogResult.None;
                bench.Read(FormMain.EnumToolRead.DestFirst);
                // After one read at level 1 the reset button is already enabled; no second read is
                // needed.
                Assert.True(bench.Ui.Invoke(() => bench.Form.btnSCReset.Enabled));

                bench.Call("btnSCReset_Click", bench.Form.btnSCReset, EventArgs.Empty);
                bench.Ui.WaitFor(() => bench.Ui.Messages.Contains("Written successfully!") && bench.State == FormMain.EnumToolRead.Source);
                var records = bench.Records(2);

                var image = JObject.Parse(File.ReadAllText(bench.Device.Image));
                // Since the last service 0, at the last service the total; stamped by the user.
                Assert.Equal(new[] { 1500, 1500, 0 }, new[] { "1", "2", "3" }.Select(k => (int)image["counter"][k]));
                Assert.Equal(Hex(Environment.UserName), (string)image["eelib"]["tim"]["62.3"]["data"]);
                // 62.4 only has to differ from its previous hex value; the new value is not
                // checked.
                Assert.NotEqual(Hex("1522"), (string)image["eelib"]["tim"]["62.4"]["data"]);
                Assert.Equal("3", (string)image["eelib"]["tim"]["62.1"]["data"]);
                // The source reading and the reading after writing; the target read before writing
                // equals the recorded source, so it is not recorded again.
                Assert.Equal(new[] { "500", "0" }, records.OrderBy(r => (int)r["id"]).Select(r => Value(r, 9003)));
            }
        }

        [Fact]
        public void CompareObjectPassesEqualRoundedAndIgnoredFieldsOnly()
        {
            // These fields are static, so group 2 and its ignore list stay set on FormMain after
            // this test.
            var groups = new List<MaterialGroup> { new MaterialGroup { Id = 2, IgnoreVerificationFieldList = "50,62" } };
            typeof(FormMain).GetField("m_SpecialSettings", Any).SetValue(null, new SpecialSettings(groups, new ZALLENIX.MelnoFen.LogBuch()));
            typeof(FormMain).GetField("m_GroupId", Any).SetValue(null, 2);
            // Keys start at 1 in argument order: Fields("SN-1", 7u) gives {1: "SN-1", 2: 7u}, all
            // named "Field".
            Dictionary<int, ToolMemoryField> Fields(params object[] values) =>
                values.Select((v, i) => (v, i)).ToDictionary(p => p.i + 1, p => new ToolMemoryField(p.v, "Field"));
            bool Compare(object a, object b) => FormMain.CompareObject(Fields("SN-1", a), Fields("SN-1", b), false);

            Assert.True(FormMain.CompareObject(Fields("SN-1", 7u, new byte[] { 1, 2 }), Fields("SN-1", 7u, new byte[] { 1, 2 }), false));
            Assert.False(Compare(7u, 8u));
            Assert.False(Compare(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
            Assert.False(Compare(null, 7u));
            // Equal numbers of different types count as a difference.
            Assert.False(Compare((ushort)7, 7u));
            // A gap of 0.0008 passes and a gap of 0.002 fails, so the tolerance lies between them.
            Assert.True(Compare(12.5f, 12.5008f));
            Assert.False(Compare(12.5f, 12.502f));
            // A field only on one side is not compared; one side empty is a difference.
            Assert.True(FormMain.CompareObject(Fields("SN-1"), Fields("SN-1", 7u), false));
            Assert.False(FormMain.CompareObject(Fields(), Fields("SN-1"), false));

            // Fields 50 and 62 (CRC words) are on the group's IgnoreVerificationFieldList.
            var ignored = new Dictionary<int, ToolMemoryField> { [50] = new ToolMemoryField((ushort)0x1234, "CRC 1"), [62] = new ToolMemoryField((ushort)1, "CRC 2") };
            var read = new Dictionary<int, ToolMemoryField> { [50] = new ToolMemoryField((ushort)0x4321, "CRC 1"), [62] = new ToolMemoryField((ushort)2, "CRC 2") };
            Assert.True(FormMain.CompareObject(ignored, read, false));
            ignored[63] = new ToolMemoryField((ushort)1, "Gain");
            read[63] = new ToolMemoryField((ushort)2, "Gain");
            // Field 63 is not on the list, so its difference fails the whole comparison.
            Assert.False(FormMain.CompareObject(ignored, read, false));

            // Verifying written data reports each difference in its own message.
            using (var ui = new UiThread())
            {
                // With true, the differences go to a message box, so the call runs on the UI
                // thread that captures it.
                Assert.False(ui.Invoke(() => FormMain.CompareObject(Fields("SN-1", 7u), Fields("SN-1", 8u), true)));
                Assert.Equal(new[] { "Difference: \r\nField 2: expected: 7, actual: 8" }, ui.Messages);
            }
        }

        [Fact]
        public void SaveDefaultHostPortParsesHostAndPort()
        {
            using (var bench = new Bench(null, FormMain.EnumUserLevel.UserLevel2))
            {
                (string, ushort) Save(string text)
                {
                    // The text box is private, so it is reached through Get, on the UI thread that
                    // owns it.
                    bench.Ui.Invoke(() => bench.Get<TextBox>("txtHost").Text = text);
                    bench.Call("SaveDefaultHostPort");
                    return (Properties.Settings.Default.LastUsedHost, Properties.Settings.Default.LastUsedPortNumber);
                }

                // Each Save starts from the settings the previous one left, so the order of these
                // calls matters.
                Assert.Equal(("tool-a", (ushort)9901), Save("tool-a:9901"));
                // No port after the colon keeps the previous one.
                Assert.Equal(("tool-b", (ushort)9901), Save("tool-b:"));
                // Without a colon the port becomes 9900 even though 9901 was saved before, unlike
                // the "tool-b:" case.
                Assert.Equal(("tool-c", (ushort)9900), Save("tool-c"));
                // Empty text gives an empty host and port 9900.
                Assert.Equal(("", (ushort)9900), Save(""));
            }
        }
    }
}
