using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using TransducerLib.Exceptions;
using TransducerLib.Models;
using TransducerLib.Transducers;
using Xunit;

namespace ToolServiceInterface.Tests.Devices
{
    /// <summary>
    /// LiveWire through libTMASvc.so (stubs/devices/tmasvc.c), whose tool memory is the file named
    /// by TMASVC_IMAGE. The port name is a Linux one: its trailing digits are the port number.
    /// </summary>
    public class LiveWireTests
    {
        /// <summary>
        /// The string covers bytes 0 to 9 and the UInt32 covers bytes 152 to 155, so both fit
        /// inside the 256-byte file the first test writes.
        /// </summary>
        private static readonly List<DataFieldDefinition> s_Fields = new()
        {
            SerialTransducerTests.Field(1, TrdMemoryDataType.String, 0, 10),
            SerialTransducerTests.Field(2, TrdMemoryDataType.UInt32, 152, 4),
        };

        [Fact]
        public void WritesSerialAndCounterAndReadsThemBackThenRawBytesAtAnOffset()
        {
            var image = Path.GetTempFileName();
            File.WriteAllBytes(image, new byte[256]);
            // Set before the constructor: the second test shows that the constructor itself
            // reaches the tool and fails when there is none.
            Environment.SetEnvironmentVariable("TMASVC_IMAGE", image);
            // The trailing digits make this port 7, the same number as "COM7" in the second test.
            var tool = new LiveWireTransducer(NullLogger.Instance, "/dev/ttyUSB_tsi7", true);

            // A fresh all-zero file reads the counter as 0.
            Assert.Equal(0u, tool.ReadMemory(s_Fields, CancellationToken.None, new Progress<int>(), true)[2].Value);
            var values = new Dictionary<int, ToolMemoryField> { [1] = new ToolMemoryField("LW-42", "Field1"), [2] = new ToolMemoryField(258u, "Field2") };
            tool.WriteMemory(s_Fields, values, CancellationToken.None, new Progress<int>());
            var read = tool.ReadMemory(s_Fields, CancellationToken.None, new Progress<int>(), true);

            Assert.Equal("LW-42", read[1].Value);
            Assert.Equal(258u, read[2].Value);
            // 258 is 0x0102, stored big-endian over four bytes as 00 00 01 02 at address 152.
            Assert.Equal(new byte[] { 0, 0, 1, 2 }, File.ReadAllBytes(image).Skip(152).Take(4));

            // A raw write at a destination offset takes the source from its start.
            var buffer = new byte[256];
            new byte[] { 1, 2, 3, 4 }.CopyTo(buffer, 0);

            tool.WriteMemoryRaw(buffer, 0, 10, 4, CancellationToken.None, new Progress<int>());

            // Bytes 9 and 14 stay zero, so exactly four bytes landed at addresses 10 to 13, taken
            // from buffer index 0 onward.
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 0 }, File.ReadAllBytes(image).Skip(9).Take(6));
            File.Delete(image);
        }

        [Fact]
        public void NoToolOnThePortFailsTheConstructor()
        {
            Environment.SetEnvironmentVariable("TMASVC_IMAGE", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

            // The failure comes from the constructor, so no transducer exists to close.
            var e = Assert.Throws<TransducerCommunicationException>(() => new LiveWireTransducer(NullLogger.Instance, "COM7", true));
            Assert.Contains("TmaError = 1", e.Message);
        }
    }
}
