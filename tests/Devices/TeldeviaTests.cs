using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using TransducerLib;
using TransducerLib.Models;
using Xunit;

namespace ToolServiceInterface.Tests.Devices
{
    /// <summary>
    /// TeldeviaToolMemoryAccess against teldevia.py: one field of each kind (EELIB float and
    /// string, counter, Timko, SDO, EEPROM) and an EELIB item the tool holds empty.
    /// </summary>
    public class TeldeviaTests
    {
        /// <summary>
        /// EELIB items are keyed "group.item" and hold hex text of the stored bytes; item 1.4 holds
        /// empty data.
        /// </summary>
        private const string IMAGE = @"{""eelib"": {""fxtr"": {""1.2"": {""type"": ""float"", ""data"": ""1.5""}, ""1.3"": {""type"": ""string"", ""data"": ""414200""}, ""1.4"": {""type"": ""long"", ""data"": """"}}},
            ""counter"": {""5"": 12}, ""timko"": {""adc"": {""0"": 100}}, ""sdo"": {""163"": 4711}, ""eeprom"": {""encoder"": ""00112233""}}";

        /// <summary>
        /// By the values read back: no Chip with ItemNr 5 hits counter 5, Chip "adc" hits Timko adc
        /// 0, MemoryAddress 163 hits SDO 163, and Chip "encoder" with address 1 and length 2 hits
        /// EEPROM bytes 1 and 2.
        /// </summary>
        private static readonly List<DataFieldDefinition> s_Fields = new()
        {
            new() { ValueID = 1, Chip = "fxtr", GroupNr = 1, ItemNr = 2, DataType = TrdMemoryDataType.Float },
            new() { ValueID = 2, Chip = "fxtr", GroupNr = 1, ItemNr = 3, DataType = TrdMemoryDataType.String, DataLength = 8 },
            new() { ValueID = 3, ItemNr = 5, DataType = TrdMemoryDataType.UInt32 },
            new() { ValueID = 4, Chip = "adc", ItemNr = 0, DataType = TrdMemoryDataType.Int32 },
            new() { ValueID = 5, MemoryAddress = 163, DataType = TrdMemoryDataType.UInt32 },
            new() { ValueID = 6, Chip = "encoder", MemoryAddress = 1, DataLength = 2, DataType = TrdMemoryDataType.Raw },
            new() { ValueID = 7, Chip = "fxtr", GroupNr = 1, ItemNr = 4, DataType = TrdMemoryDataType.UInt32 },
        };

        /// <summary>
        /// The write follows a closed connection, as after an earlier read, so it reconnects; with
        /// "--split" every reply comes in two TCP segments.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("--split")]
        public void WritesEveryKindAndReadsItBack(string options)
        {
            using var device = DeviceStandIn.Teldevia(IMAGE, options);
            var tool = new TeldeviaToolMemoryAccess(NullLogger.Instance, "127.0.0.1", ushort.Parse(device.Address));

            var read = tool.ReadMemory(s_Fields, CancellationToken.None, new Progress<int>(), true);
            tool.CloseConnection();
            // Hex "414200" reads as "AB", the zero byte ending the string; counter and Timko
            // values come back as uint; the empty EELIB item reads as null.
            Assert.Equal(new object[] { 1.5f, "AB", 12u, 100u, 4711u, new byte[] { 0x11, 0x22 }, null },
                new[] { read[1].Value, read[2].Value, read[3].Value, read[4].Value, read[5].Value, read[6].Value, read[7].Value });

            // Field 7 gets no value, so the write leaves the empty item alone and the second read
            // does not check it.
            var values = new Dictionary<int, ToolMemoryField>
            {
                [1] = new(2.25f, ""), [2] = new("TSI", ""), [3] = new(13u, ""), [4] = new(200u, ""), [5] = new(4712u, ""), [6] = new(new byte[] { 0xAA, 0xBB }, ""),
            };
            tool.WriteMemory(s_Fields, values, CancellationToken.None, new Progress<int>());
            read = tool.ReadMemory(s_Fields, CancellationToken.None, new Progress<int>(), true);
            tool.CloseConnection();

            Assert.Equal(new object[] { 2.25f, "TSI", 13u, 200u, 4712u, new byte[] { 0xAA, 0xBB } },
                new[] { read[1].Value, read[2].Value, read[3].Value, read[4].Value, read[5].Value, read[6].Value });
            var image = JObject.Parse(File.ReadAllText(device.Image));
            Assert.Equal("2.25", (string)image["eelib"]["fxtr"]["1.2"]["data"]);
            // "TSI" is stored as its three bytes, not padded out to the DataLength of 8.
            Assert.Equal("545349", (string)image["eelib"]["fxtr"]["1.3"]["data"]);
            Assert.Equal(13, (int)image["counter"]["5"]);
            Assert.Equal(200, (int)image["timko"]["adc"]["0"]);
            Assert.Equal(4712, (int)image["sdo"]["163"]);
            // Only bytes 1 and 2 of "00112233" change; bytes 0 and 3 keep 00 and 33.
            Assert.Equal("00AABB33", (string)image["eeprom"]["encoder"]);
        }

        [Fact]
        public void RefusedLogInStopsTheRead()
        {
            using var device = DeviceStandIn.Teldevia(IMAGE, "--refuse-login");
            var tool = new TeldeviaToolMemoryAccess(NullLogger.Instance, "127.0.0.1", ushort.Parse(device.Address));

            // The refusal surfaces as a FormatException from the read.
            Assert.Throws<FormatException>(() => tool.ReadMemory(s_Fields, CancellationToken.None, new Progress<int>(), true));
            tool.CloseConnection();
        }
    }
}
