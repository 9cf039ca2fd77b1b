using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using ToolServiceInterface.Properties;
using ToolServiceInterface.Tests.Devices;
using Xunit;

namespace ToolServiceInterface.Tests.Forms
{
    /// <summary>
    /// Encoder calibration (group 16) as FormMain opens it: read the tool, btnMotorCalibration,
    /// Start; against the TELDEVIA and Web API stand-ins.
    /// </summary>
    public class EncoderCalibrationTests
    {
        // Servo EELIB fields 401, 804-806, 1104; tim 6101 serial "SN-0001", 6102 date, 6103 ident
        // "EN-1600001"; SDO KO 50 with the MotID busy bit, KO 163 the calibration value.
        private const string IMAGE = @"{""eelib"": {
            ""servo"": {""4.1"": {""type"": ""long"", ""data"": ""0""}, ""8.4"": {""type"": ""long"", ""data"": ""0""}, ""8.5"": {""type"": ""long"", ""data"": ""0""},
                        ""8.6"": {""type"": ""long"", ""data"": ""0""}, ""11.4"": {""type"": ""long"", ""data"": ""0""}},
            ""tim"": {""61.1"": {""type"": ""string"", ""data"": ""534E2D30303031""}, ""61.2"": {""type"": ""long"", ""data"": ""1700000000""},
                      ""61.3"": {""type"": ""string"", ""data"": ""454E2D31363030303031""}}},
            ""sdo"": {""26"": 0, ""48"": 0, ""50"": 134217729, ""115"": 0, ""116"": 0, ""117"": 0, ""163"": 4711},
            ""eeprom"": {""encoder"": ""00112233""}";

        private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void CalibrationRunsToItsEndAndIsRecorded()
        {
            using var api = new WebApiStandIn();
            // Appending only "}" closes the image with no extra keys.
            using var device = DeviceStandIn.Teldevia(IMAGE + "}");
            using var ui = new UiThread();
            var form = OpenCalibration(ui, api, device);

            // The serial typed here is the one written to tim 61.1 and posted as serialNo.
            ui.Invoke(() => form.txtSerialNoMotorCali.Text = "SN-0002");
            Click(form, "btnStart");
            // The form closing on its own marks the end of a successful run.
            ui.WaitFor(() => !form.Visible);

            Assert.Equal(new[] { Resources.Close_calibration_ }, ui.Messages);
            Assert.Equal("4711", form.txtNewCalibrationValue.Text);
            Assert.Equal("100%", form.txtProcent.Text);
            var image = JObject.Parse(File.ReadAllText(device.Image));
            // 8192 hex characters are 4096 bytes of 0xFF, so the whole encoder EEPROM is erased,
            // not just its first bytes.
            Assert.Equal(new string('F', 8192), (string)image["eeprom"]["encoder"]);
            // SDO objects 115 to 117 receive 1200, 800 and 100.
            Assert.Equal(new[] { 1200, 800, 100 }, new[] { "115", "116", "117" }.Select(ko => (int)image["sdo"][ko]));
            // Servo 11.4 receives the calibration value 4711 read from SDO 163, and 8.4 to 8.6
            // receive the same three numbers written to SDO 115 to 117.
            Assert.Equal(new[] { "4711", "1200", "800", "100" }, new[] { "11.4", "8.4", "8.5", "8.6" }.Select(i => (string)image["eelib"]["servo"][i]["data"]));
            Assert.Equal("534E2D30303032", (string)image["eelib"]["tim"]["61.1"]["data"]);
            // The date item keeps its value while the serial changes.
            Assert.Equal("1700000000", (string)image["eelib"]["tim"]["61.2"]["data"]);
            // the source read, then the calibrated tool
            ui.WaitFor(() => File.Exists(api.AssignedFile) && JArray.Parse(File.ReadAllText(api.AssignedFile)).Count == 2);
            var revision = JArray.Parse(File.ReadAllText(api.AssignedFile))[1];
            // The revision's matNo is the ident read from tim 61.3, and serialNo is the newly
            // typed serial.
            Assert.Equal(new[] { "EN-1600001", "SN-0002" }, new[] { (string)revision["matNo"], (string)revision["serialNo"] });
            Assert.Contains(revision["assignedDataValues"], v => (int)v["valueId"] == 1104 && (string)v["value"] == "4711");
        }

        [Fact]
        public void ServoErrorStopsTheRunWithItsText()
        {
            // The image for this test adds a servoFault entry, which makes the run stop with a
            // servo error.
            using var api = new WebApiStandIn();
            // "Angle not plausible" stays after clearing
            using var device = DeviceStandIn.Teldevia(IMAGE + @", ""servoFault"": {""112"": 32}}");
            using var ui = new UiThread();
            var form = OpenCalibration(ui, api, device);

            Click(form, "btnStart");
            // The material combo becomes enabled again once the run has stopped.
            ui.WaitFor(() => form.CmbDefaultValueMaterialNo.Enabled);

            Assert.Equal(string.Format(Resources.Servo_has_errors___0_, "0x4010 - Angle not plausible"), form.txtCalibrationState.Text);
            Assert.Equal(6, form.prgProgressbarCalibration.Value);
            // Servo 11.4 is still "0", so the calibration value is not stored when the run fails.
            Assert.Equal("0", (string)JObject.Parse(File.ReadAllText(device.Image))["eelib"]["servo"]["11.4"]["data"]);
            Click(form, "btnCancel");
            ui.WaitFor(() => !form.Visible);
            // Cancel after a stopped run closes the form without asking first.
            Assert.Empty(ui.Messages);
        }

        [Fact]
        public void CancelDuringTheRunAsksFirst()
        {
            using var api = new WebApiStandIn();
            using var device = DeviceStandIn.Teldevia(IMAGE + "}");
            using var ui = new UiThread();
            // Every question is answered Yes, so the stop request is accepted.
            ui.Answer = text => DialogResult.Yes;
            var form = OpenCalibration(ui, api, device);

            // The Cancel click waits in the queue for the run's first step to end.
            Click(form, "btnStart");
            Click(form, "btnCancel");
            ui.WaitFor(() => !form.Visible);

            Assert.Equal(new[] { Resources.Calibration_is_still_in_process__are_you_sure_to_stop_the_following_procedures_ }, ui.Messages);
            // The progress bar at 1 shows the run ended after its first step.
            Assert.Equal(1, form.prgProgressbarCalibration.Value);
            // The encoder EEPROM keeps its original bytes, so the erase never ran.
            Assert.Equal("00112233", (string)JObject.Parse(File.ReadAllText(device.Image))["eeprom"]["encoder"]);
        }

        /// <summary>
        /// FormMain behind the licence check (level 2, group 16 licensed, FormMain_Load not run):
        /// group 16, host of the stand-in, read the tool, then btnMotorCalibration.
        /// </summary>
        private static FormEncoderCalibration OpenCalibration(UiThread ui, WebApiStandIn api, DeviceStandIn device)
        {
            Settings.Default.LastUsedHost = "127.0.0.1";
            Settings.Default.LastUsedPortNumber = ushort.Parse(device.Address);
            var main = ui.Invoke(() =>
            {
                var f = BehindLicence.OpenFormMain();
                ((TextBox)typeof(FormMain).GetField("txtHost", PRIVATE).GetValue(f)).Text = "127.0.0.1:" + device.Address;
                BehindLicence.SelectGroup(f, 16);
                f.btnRead.PerformClick();
                return f;
            });
            // The calibration button becomes enabled only after the read finishes.
            ui.WaitFor(() => main.btnMotorCalibration.Enabled);
            // The click is queued rather than invoked, so this thread is not held until the
            // handler returns and can go on to wait for the calibration form.
            main.BeginInvoke(new Action(main.btnMotorCalibration.PerformClick));
            return ui.WaitForForm<FormEncoderCalibration>();
        }

        private static void Click(Form form, string button)
        {
            // Buttons are private fields, so they are looked up by name through reflection.
            var b = (Button)form.GetType().GetField(button, PRIVATE).GetValue(form);
            // Returns at once; two calls in a row queue their clicks in order on the form's
            // thread.
            form.BeginInvoke(new Action(b.PerformClick));
        }
    }
}
