using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TransducerLib.Models;
using ToolServiceInterface.Properties;
using ToolServiceInterface.Tests.Forms;
using ZALLENIX.MelnoFen;
using Xunit;

namespace ToolServiceInterface.Tests
{
    public class SpecialSettingsTests
    {
        private static Dictionary<int, ToolMemoryField> Fields(params (int Id, object Value)[] fields) =>
            fields.ToDictionary(f => f.Id, f => new ToolMemoryField(f.Value, "field " + f.Id));

        /// <summary>
        /// Group 15 as the Web API sends it: ten low counters 21-30, high counter 31 (weight
        /// 2551), last-service counter 32, LDRC counter 33, service stamp fields 5, 6, 7, 11.
        /// The service reset as FormMain does it, then the service flag of a write and the
        /// overall counter set of FormEdit.
        /// </summary>
        [Fact]
        public async Task ServiceResetOnAGroupFromTheWebApi()
        {
            ICollection<MaterialGroup> groups;
            using (var api = new WebApiStandIn())
            {
                groups = await new ZallenixPdClient(api.Url, new HttpClient()).MaterialGroupAsync(Environment.UserName);
            }
            using (var ui = new UiThread())
            {
                var log = new LogBuch();
                var settings = new SpecialSettings(groups, log);
                var service = new TeldeviaService(groups, log);
                var resource = Fields((5, (byte)3), (6, new DateTime(2020, 1, 1)), (7, "someone"), (11, "0120"),
                    (21, (byte)2), (22, (byte)2), (23, (byte)2), (24, (byte)2), (25, (byte)2),
                    (26, (byte)1), (27, (byte)1), (28, (byte)1), (29, (byte)1), (30, (byte)1),
                    (31, (ushort)2), (32, 0u), (33, (byte)9));

                ui.Invoke(() =>
                {
                    Assert.Equal(("TeGen1", "TeGen1 transducers (service data)", "Teldevia-TeGen1"),
                        (settings.GetCommunicationProtocol(15), settings.GetGroupName(15), settings.GetRequiredLicense(15)));
                    Assert.Equal(new[] { 1, 2, 3, 40, 12, 5, 11, 14, 33 }, settings.GetOverviewTableFieldList(15));
                    Assert.Equal(new[] { 50, 62, 79, 188 }, settings.GetCrcList(15));
                    Assert.Equal(new[] { 2, 3, 4, 33 }, settings.GetSetDefaultOnlyIfEmptyFieldList(15));
                    Assert.Equal(new[] { 6, 3, 4 }, service.GetManufacturingDateConfigList(15));

                    service.ResetTighteningCounterSinceLastService(ref resource, 15);
                    var stamp = service.GetServiceStampConfigList(15);
                    service.StampService(stamp, ref resource, true);
                    service.SetServiceFlag(stamp, ref resource);

                    Assert.Equal(new[] { 5, 6, 7, 11 }, stamp);
                    Assert.Equal((byte)0, resource[33].Value);
                    Assert.Equal(15u + 2 * 2551, resource[32].Value);
                    Assert.Equal(service.GetTotalCounterSum(resource, 15), service.GetLastServiceCounter(resource, 15));
                    Assert.Equal((byte)4, resource[5].Value);
                    Assert.InRange((DateTime)resource[6].Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
                    Assert.Equal(Environment.UserName, resource[7].Value);
                    Assert.Matches("^[0-5][0-9]" + DateTime.Now.ToString("yy") + "$", (string)resource[11].Value);

                    service.SetTotalRundownCounter(ref resource, 15, false, 5103);
                    Assert.Equal(5103u, service.GetTotalCounterSum(resource, 15));
                    service.SetTotalRundownCounter(ref resource, 15, true, 0);
                    Assert.Equal(0u, service.GetTotalCounterSum(resource, 15));
                });
                Assert.Empty(ui.Messages);
            }
        }

        /// <summary>
        /// 9000 in the LDRC list: its counters are cleared, each keeping its type, only while one
        /// of fields 501-506 holds a value; a type the reset doesn't know is reported and kept.
        /// A two-entry overall list holds the total in one field (and field 127).
        /// </summary>
        [Fact]
        public void DependentCountersAndTheTwoFieldTotal()
        {
            var groups = new List<MaterialGroup> { new MaterialGroup { Id = 1, LdrcResetFieldList = "9000, 33,34,,35", OverallCounterResetFieldList = "40,41" } };
            var resource = Fields((33, (byte)5), (34, (ushort)6), (35, 7), (40, 100u), (41, 0u), (127, 100u), (501, null));
            using (var ui = new UiThread())
            {
                var service = new TeldeviaService(groups, new LogBuch());
                ui.Invoke(() => service.ResetTighteningCounterSinceLastService(ref resource, 1));
                Assert.Equal(new object[] { (byte)5, (ushort)6, 100u }, new[] { resource[33].Value, resource[34].Value, resource[41].Value });
                Assert.Empty(ui.Messages);

                resource[501].Value = (byte)1;
                ui.Invoke(() => service.ResetTighteningCounterSinceLastService(ref resource, 1));
                Assert.Equal(new object[] { (byte)0, (ushort)0, 7 }, new[] { resource[33].Value, resource[34].Value, resource[35].Value });
                Assert.Equal(new[] { string.Format(Resources.The_type_of_the_parameter_with_field_nr___0__which_is_defined_in_the_LdrcResetFieldList_is_not_implemented_in_the_software_, 35) }, ui.Messages);

                ui.Invoke(() => service.SetTotalRundownCounter(ref resource, 1, false, 5103));
                Assert.Equal(new object[] { 5103u, 5103u }, new[] { resource[40].Value, resource[127].Value });
                Assert.Equal(5103u, service.GetTotalCounterSum(resource, 1));
            }
        }

        /// <summary>
        /// The service flag counts a byte or ushort field up to 255 and then to 0; a field
        /// without a value starts at 1, as ushort above field 100; another list length changes
        /// nothing.
        /// </summary>
        [Fact]
        public void ServiceFlagWrapsAndStarts()
        {
            var service = new TeldeviaService(new List<MaterialGroup>(), new LogBuch());
            var resource = Fields((5, (ushort)255), (6, null), (105, null));

            service.SetServiceFlag(new List<int> { 5, 0, 0, 0 }, ref resource);
            service.SetServiceFlag(new List<int> { 6, 0, 0, 0 }, ref resource);
            service.SetServiceFlag(new List<int> { 105, 0, 0, 0 }, ref resource);
            service.SetServiceFlag(new List<int> { 6, 0, 0 }, ref resource);

            Assert.Equal(new object[] { (ushort)0, (byte)1, (ushort)1 }, new[] { resource[5].Value, resource[6].Value, resource[105].Value });
        }

        /// <summary>
        /// A missing, short or malformed list is reported in a message box: the special function
        /// list shorter than nine gives no service stamp, a bad entry ends the parse with the
        /// numbers before it, a one-entry overall list counts as none.
        /// </summary>
        [Fact]
        public void MissingShortAndBadListsAreReported()
        {
            var groups = new List<MaterialGroup>
            {
                new MaterialGroup { Id = 1, SpecialFunctionFieldList = "5,6,7,11", IgnoreVerificationFieldList = "50,x,62", OverallCounterResetFieldList = "40" }
            };
            var resource = Fields((6, "old"), (40, 100u));
            using (var ui = new UiThread())
            {
                var settings = new SpecialSettings(groups, new LogBuch());
                var service = new TeldeviaService(groups, new LogBuch());
                ui.Invoke(() =>
                {
                    service.StampService(service.GetServiceStampConfigList(1), ref resource, true);
                    Assert.Equal("old", resource[6].Value);
                    Assert.Equal(new[] { 50 }, settings.GetIgnoreVerificationFieldList(1));
                    Assert.Empty(settings.GetOverviewTableFieldList(1));
                    Assert.Equal(0u, service.GetTotalCounterSum(resource, 1));
                });

                Assert.Equal(4, ui.Messages.Count);
                Assert.Equal(Resources.SpecialFunctionFieldList_is_incompletely_defined_in_the_DB_for_this_group_, ui.Messages[0]);
                Assert.StartsWith(Resources.IgnoreVerificationFieldList_is_incorrectly_defined_in_the_DB_for_this_group_, ui.Messages[1]);
                Assert.Equal(Resources.OverviewTableFieldList_is_not_predefined_in_the_DB_for_this_group_, ui.Messages[2]);
                Assert.Equal(Resources.OverallCounterResetFieldList_is_incompletely_defined_in_the_DB_for_this_group_, ui.Messages[3]);
            }
        }
    }
}
