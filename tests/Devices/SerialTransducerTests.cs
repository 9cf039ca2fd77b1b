using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using TransducerLib.Exceptions;
using TransducerLib.Models;
using TransducerLib.Transducers;
using Xunit;

namespace ToolServiceInterface.Tests.Devices
{
    /// <summary>
    /// TeGen1, TeGen2 and EldaTor through serialdev.py on a pty, created as FormMain creates them.
    /// An all-zero image has valid TeGen CRCs; the transducers' WriteMemory sets them anew.
    /// </summary>
    public class SerialTransducerTests
    {
        /// <summary>
        /// Each field list ends exactly at the end of its image: 940+2 = 942 here, 2814+2 = 2816
        /// for TeGen2 and 38+2 = 40 for EldaTor.
        /// </summary>
        private static readonly List<DataFieldDefinition> s_TeGen1Fields = new() { Field(1, TrdMemoryDataType.String, 1, 15), Field(2, TrdMemoryDataType.UInt16, 940, 2) };
        private static readonly List<DataFieldDefinition> s_TeGen2Fields = new() { Field(1, TrdMemoryDataType.Int24, 2234, 3), Field(2, TrdMemoryDataType.UInt16, 2814, 2) };
        private static readonly List<DataFieldDefinition> s_EldaTorFields = new() { Field(1, TrdMemoryDataType.Int16, 0, 2), Field(2, TrdMemoryDataType.UInt16, 38, 2) };

        /// <summary>
        /// The ValueName "Field" + id matches the names that Values gives its fields.
        /// </summary>
        internal static DataFieldDefinition Field(int id, TrdMemoryDataType type, int address, int length) =>
            new() { ValueID = id, DataType = type, MemoryAddress = address, DataLength = length, ValueName = "Field" + id };

        /// <summary>
        /// Only value ID 1 gets a value, so every write in this class sets field 1 alone.
        /// </summary>
        private static Dictionary<int, ToolMemoryField> Values(object value) => new() { [1] = new ToolMemoryField(value, "Field1") };

        [Fact]
        public void TeGen1WritesTheSerialAndReadsItBack()
        {
            using var device = DeviceStandIn.Serial("tegen1", new byte[942]);
            var tool = new TeGen1Transducer(NullLogger.Instance, device.Address, true);

            // An all-zero string field reads as an empty string.
            Assert.Equal("", tool.ReadMemory(s_TeGen1Fields, CancellationToken.None, new Progress<int>(), true)[1].Value);
            tool.WriteMemory(s_TeGen1Fields, Values("TSI-0001"), CancellationToken.None, new Progress<int>());
            var read = tool.ReadMemory(s_TeGen1Fields, CancellationToken.None, new Progress<int>(), true);
            tool.CloseConnection();

            Assert.Equal("TSI-0001", read[1].Value);
            // The eight ASCII characters sit at image bytes 1 to 8, the start of the string field
            // at address 1.
            Assert.Equal("TSI-0001", Encoding.ASCII.GetString(File.ReadAllBytes(device.Image), 1, 8));
        }

        [Fact]
        public void TeGen1WriteStopsAfterThreeNaks()
        {
            using var device = DeviceStandIn.Serial("tegen1", new byte[942], "--nak");
            var tool = new TeGen1Transducer(NullLogger.Instance, device.Address, true);

            // No exception is expected: WriteMemory returns after the refused retries.
            tool.WriteMemory(s_TeGen1Fields, Values("TSI-0001"), CancellationToken.None, new Progress<int>());
            tool.CloseConnection();

            // Every byte is still zero, so none of the refused writes reached the image.
            Assert.All(File.ReadAllBytes(device.Image), b => Assert.Equal(0, b));
        }

        [Fact]
        public void TeGen1RejectsAReplyWithABadFrameChecksum()
        {
            // "--bad-checksum" corrupts the checksum of the reply frames, which the read rejects
            // with a message starting "CRC error".
            using var device = DeviceStandIn.Serial("tegen1", new byte[942], "--bad-checksum");
            var tool = new TeGen1Transducer(NullLogger.Instance, device.Address, true);

            var e = Assert.Throws<TransducerCommunicationException>(() => tool.ReadMemory(s_TeGen1Fields, CancellationToken.None, new Progress<int>(), true));
            tool.CloseConnection();
            Assert.StartsWith("CRC error", e.Message);
        }

        [Fact]
        public void TeGen2WritesTheGainAndReadsItBack()
        {
            using var device = DeviceStandIn.Serial("tegen2", new byte[2816]);
            // Created with the same arguments FormMain uses.
            var tool = new TeGen2Transducer(NullLogger.Instance, device.Address, true, false);

            // The Int24 field comes back as an int, so it is compared with the int 0.
            Assert.Equal(0, tool.ReadMemory(s_TeGen2Fields, CancellationToken.None, new Progress<int>(), true)[1].Value);
            // 202632 is 0x031788, which lands big-endian as 03 17 88 at address 2234.
            tool.WriteMemory(s_TeGen2Fields, Values(202632), CancellationToken.None, new Progress<int>());
            // Raising the baud rate between the write and the read-back means the second read runs
            // at the new rate.
            tool.SetMaxBaudRate();
            var read = tool.ReadMemory(s_TeGen2Fields, CancellationToken.None, new Progress<int>(), true);
            tool.CloseConnection();

            Assert.Equal(202632, read[1].Value);
            Assert.Equal(new byte[] { 0x03, 0x17, 0x88 }, File.ReadAllBytes(device.Image).Skip(2234).Take(3));
        }

        [Fact]
        public void TeGen2ReportsABadConfigurationBlockCrc()
        {
            var image = new byte[2816];
            // One non-zero byte at 2100 breaks the configuration-block CRC that an all-zero image
            // otherwise satisfies.
            image[2100] = 1;
            using var device = DeviceStandIn.Serial("tegen2", image);
            var tool = new TeGen2Transducer(NullLogger.Instance, device.Address, true, false);

            var e = Assert.Throws<TransducerMemoryChecksumException>(() => tool.ReadMemory(s_TeGen2Fields, CancellationToken.None, new Progress<int>(), true));
            tool.CloseConnection();
            // The checksum exception still carries both field values in RecoveredData, so the read
            // returns data despite the bad CRC.
            Assert.StartsWith("CRC (Field 149)", e.Message);
            Assert.Equal(2, e.RecoveredData.Count);
        }

        [Fact]
        public void TeGen2MeasureModeRefusedWithNak()
        {
            // With "--nak" the tool refuses the switch to measure mode.
            using var device = DeviceStandIn.Serial("tegen2", new byte[2816], "--nak");
            var tool = new TeGen2Transducer(NullLogger.Instance, device.Address, true, false);

            Assert.Throws<TransducerCommunicationException>(() => tool.SetMeasureMode(true));
            tool.CloseConnection();
            // After the refusal MeasureMode stays false rather than following the request.
            Assert.False(tool.MeasureMode);
        }

        [Fact]
        public void TeGen2ReadsTheErrorCode()
        {
            using var device = DeviceStandIn.Serial("tegen2", new byte[2816], "--error-code 0x24");
            var tool = new TeGen2Transducer(NullLogger.Instance, device.Address, true, false);

            var code = tool.ReadErrorCode();
            tool.CloseConnection();
            Assert.Equal(TeGen2Transducer.TeGen2Errors.MemoryCrcError | TeGen2Transducer.TeGen2Errors.LowerLimitAdcExceeded, code);
        }

        /// <summary>
        /// The stream starts 3 bytes off a frame boundary: only the frame split at the end of the
        /// first block is lost, after that the stream stays in step.
        /// </summary>
        [Fact]
        public void TeGen2MeasurementStreamStaysInStepAfterSyncing()
        {
            using var device = DeviceStandIn.Serial("tegen2", new byte[2816], "--skew 3");
            var tool = new TeGen2Transducer(NullLogger.Instance, device.Address, true, false);
            // The handler runs off the test thread, so the list is locked both when adding and
            // when asserting.
            var torque = new List<int>();
            // A subscriber that takes 10 ms lets the next frames arrive before the rest of the split frame is read.
            tool.MeasurementDataReceived += (s, e) => { lock (torque) torque.AddRange(e.Measurements.Select(m => m.TorqueDigits)); Thread.Sleep(10); };

            tool.SetMeasureMode(true);
            // 1.5 s of streaming must yield more than 50 frames.
            Thread.Sleep(1500);
            tool.SetMeasureMode(false);
            tool.CloseConnection();

            lock (torque)
            {
                Assert.True(torque.Count > 50, $"{torque.Count} frames");
                // The torque digits count up by one per frame, so last − first + 1 is the span;
                // for example first 10, last 70 and 60 values give 61 − 60 = 1, exactly one frame
                // lost.
                Assert.Equal(1, torque.Last() - torque.First() + 1 - torque.Count);
            }
        }

        [Fact]
        public void EldaTorReadsAndWritesWordsAtAnOffset()
        {
            var image = new byte[40];
            // Two known bytes at address 20 let the raw read show the address it starts from.
            image[20] = 0xAB;
            image[21] = 0xCD;
            using var device = DeviceStandIn.Serial("eldator", image);
            var tool = new EldaTorTransducer(NullLogger.Instance, device.Address, true);

            var read = tool.ReadMemoryRaw(20, 4, CancellationToken.None, new Progress<int>());
            // Arguments are source offset 2, destination address 36 and length 2, so only bytes 3
            // and 4 are written.
            tool.WriteMemoryRaw(new byte[] { 1, 2, 3, 4 }, 2, 36, 2, CancellationToken.None, new Progress<int>());
            tool.CloseConnection();

            Assert.Equal(new byte[] { 0xAB, 0xCD, 0, 0 }, read);
            var written = File.ReadAllBytes(device.Image);
            // Zero bytes at 0 and 1 show that nothing went to address 0, and 03 04 at 36 shows
            // that the source offset was applied.
            Assert.Equal(new byte[] { 0, 0, 3, 4 }, written.Take(2).Concat(written.Skip(36).Take(2)));
        }

        [Fact]
        public void EldaTorWritesTheOffsetWordAndReadsItBack()
        {
            using var device = DeviceStandIn.Serial("eldator", new byte[40]);
            var tool = new EldaTorTransducer(NullLogger.Instance, device.Address, true);

            Assert.Equal((short)0, tool.ReadMemory(s_EldaTorFields, CancellationToken.None, new Progress<int>(), true)[1].Value);
            // −200 as a 16-bit value is 0xFF38, stored big-endian at address 0.
            tool.WriteMemory(s_EldaTorFields, Values((short)-200), CancellationToken.None, new Progress<int>());
            var read = tool.ReadMemory(s_EldaTorFields, CancellationToken.None, new Progress<int>(), true);
            tool.CloseConnection();

            Assert.Equal((short)-200, read[1].Value);
            Assert.Equal(new byte[] { 0xFF, 0x38 }, File.ReadAllBytes(device.Image).Take(2));
        }

        [Fact]
        public void EldaTorBoardErrorIsThrown()
        {
            // Under "--nak" the EldaTor read fails with a board error, not with a timeout.
            using var device = DeviceStandIn.Serial("eldator", new byte[40], "--nak");
            var tool = new EldaTorTransducer(NullLogger.Instance, device.Address, true);

            var e = Assert.Throws<TransducerCommunicationException>(() => tool.ReadMemory(s_EldaTorFields, CancellationToken.None, new Progress<int>(), true));
            tool.CloseConnection();
            Assert.StartsWith("ZMDI Communication Error 41", e.Message);
        }
    }
}
