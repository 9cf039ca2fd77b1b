/*
 * Drives a transducer over a serial link with binary telegrams. A request holds STX (0x02), a
 * command byte ('l' to read, 's' to write), a two-byte address high byte first, a length, any
 * data, a 16-bit checksum and ETX (0x03). ReadMemoryRaw and WriteMemoryRaw split transfers into
 * chunks of at most 24 bytes, build each request with CreateReadRequestMessage or
 * CreateWriteRequestMessage, and poll BytesToRead until the reply arrives. SetCRCs and CheckCRCs
 * maintain checksum fields inside a memory image. The offset, gain and shunt setters patch
 * m_RawDataBuffer and write just the two changed bytes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Threading;
using Microsoft.Extensions.Logging;
using TransducerLib.Exceptions;
using Timer = System.Timers.Timer;

namespace TransducerLib.Transducers
{
    public class TeGen1Transducer : TransducerBase
    {
        /// <summary>
        /// Ranges for the 16-bit settings; WriteUInt16Value rejects values outside them before
        /// anything is sent.
        /// </summary>
        public override int OffsetMin { get; } = 0;
        public override int OffsetMax { get; } = 4094;
        public override int OffsetDefault { get; } = 2047;
        public override int GainMin { get; } = 1637;
        public override int GainMax { get; } = 4094;
        public override int GainDefault { get; } = 2866;
        public override int ShuntMin { get; } = 2047;
        public override int ShuntMax { get; } = 4094;
        public override int ShuntDefault { get; } = 3070;


        /// <summary>
        /// Only the read buffer size is set; the port is opened on the first read or write with
        /// SerialPort defaults for everything else.
        /// </summary>
        public TeGen1Transducer(Microsoft.Extensions.Logging.ILogger log, string portName, bool logHexDumps) : base(log, logHexDumps)
        {
            // Set up serial transport
            m_SerialPort = new SerialPort(portName);
            m_SerialPort.ReadBufferSize = 128000; //set large read buffer size to avoid errors "the last pattern in a pattern match was terminated because the maximum buffer was exceeded." during auto-detection
        }

        public override byte[] ReadMemoryRaw(int offset, int length, CancellationToken cancellationToken, IProgress<int> progress)
        {
            var buffer = new byte[length];
            int remainingReadLength = length;

            if (!m_SerialPort.IsOpen)
            {
                m_SerialPort.Open();
                m_Logger.Log(LogLevel.Debug, m_SerialPort.PortName + " opened by ReadMemoryRaw().");
            }

            while (remainingReadLength > 0)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Example: length 50 from offset 100 sends requests for 24 bytes at 100, 24 at 124
                // and 2 at 148, reporting progress 0, 48 and 96 before the final 100.
                int size = remainingReadLength > 24 ? 24 : remainingReadLength;
                byte[] requestMessage = CreateReadRequestMessage(offset + length - remainingReadLength, size);
                m_SerialPort.Write(requestMessage, 0, requestMessage.Length);
                LogCommunicationData(requestMessage, 0, requestMessage.Length, true);

                // The reply is STX, 'l', a length byte, the data, two checksum bytes and ETX, so
                // it is six bytes longer than the count requested.
                int requiredReadLength = requestMessage[4] + 6;
                DateTime started = DateTime.Now;
                do //wait until sufficient bytes (including footer) are available in read buffer
                {
                    Thread.Sleep(RESPONSE_WAIT_TIME);
                    // Polls every RESPONSE_WAIT_TIME until the whole reply is buffered; past
                    // READ_TIMEOUT it throws TimeoutException, stating how many bytes were read so
                    // far.
                    if (DateTime.Now.Subtract(started).Seconds > READ_TIMEOUT)
                    {
                        throw new TimeoutException($"Waiting for read response took more than {READ_TIMEOUT} seconds! ({length - remainingReadLength} of {length} bytes read)");
                    }

                } while (m_SerialPort.BytesToRead < requiredReadLength);

                byte[] readBytes = new byte[requiredReadLength];
                int actualReadLength = m_SerialPort.Read(readBytes, 0, requiredReadLength);
                LogCommunicationData(readBytes, 0, requiredReadLength, false);

                if (actualReadLength != requiredReadLength)
                {
                    throw new TransducerCommunicationException($"ActualReadLength ({actualReadLength}) != RequiredReadLength ({requiredReadLength})");
                }
                else
                {
                    progress.Report((int)(((float)length - (float)remainingReadLength) / (float)length * 100f));
                }

                string errorMessage = "";
                // A bad reply throws at once; reads are not retried.
                if (ReadResponseOk(readBytes, ref errorMessage))
                {
                    // Data starts at index 3, after the STX, command and length bytes; cancelling
                    // between chunks returns the buffer with unread bytes left zero.
                    Array.Copy(readBytes, 3, buffer, length - remainingReadLength, size);
                    remainingReadLength -= size;
                }
                else
                {
                    throw new TransducerCommunicationException(errorMessage);
                }
            }

            progress.Report(100);
            m_Logger.Log(LogLevel.Debug, "Read complete...");
            return buffer;
        }

        public override int WriteMemoryRaw(byte[] buffer, int sourceOffset, int destinationOffset, int length, CancellationToken cancellationToken, IProgress<int> progress)
        {
            int remainingWriteLength = length;
            int writeErrorCount = 0;

            if (!m_SerialPort.IsOpen)
            {
                m_SerialPort.Open();
                m_Logger.Log(LogLevel.Debug, m_SerialPort.PortName + " opened by WriteMemoryRaw().");
            }

            while (remainingWriteLength > 0)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                int size = remainingWriteLength > 24 ? 24 : remainingWriteLength;
                // Both offsets advance by the bytes already written, so length 30 sends 24 bytes
                // and then 6.
                int bufferSourceOffset = sourceOffset + length - remainingWriteLength;
                int bufferDestinationOffset = destinationOffset + length - remainingWriteLength;
                byte[] requestMessage = CreateWriteRequestMessage(bufferSourceOffset, bufferDestinationOffset, size, ref buffer);
                m_SerialPort.Write(requestMessage, 0, requestMessage.Length);
                LogCommunicationData(requestMessage, 0, requestMessage.Length, true);

                int requiredWriteLength = 3;
                DateTime started = DateTime.Now;
                do
                {
                    Thread.Sleep(RESPONSE_WAIT_TIME);
                    if (DateTime.Now.Subtract(started).Seconds > READ_TIMEOUT)
                    {
                        throw new TimeoutException($"Waiting for write response took more than {READ_TIMEOUT} seconds! ({length - remainingWriteLength} of {length} bytes written)");
                    }
                } while (m_SerialPort.BytesToRead < requiredWriteLength);

                byte[] readBytes = new byte[4];
                int actualWriteLength = m_SerialPort.Read(readBytes, 0, requiredWriteLength);
                if (actualWriteLength != requiredWriteLength)
                {
                    throw new TransducerCommunicationException($"ActualWriteLength ({actualWriteLength}) != RequiredWriteLength ({requiredWriteLength})");
                }

                // Only three reply bytes are awaited. When byte 1 is 's', a fourth byte is read
                // and the chunk counts as written; otherwise the same chunk is sent again.
                if (readBytes[1] == (byte)'s')
                {
                    m_SerialPort.Read(readBytes, 3, 1); //read ETX after ACK
                    LogCommunicationData(readBytes, 0, 4, false);

                    progress.Report((int)(((float)length - (float)remainingWriteLength) / (float)length * 100f));
                    remainingWriteLength -= size;
                }
                else
                {
                    LogCommunicationData(readBytes, 0, requiredWriteLength, false);
                    writeErrorCount++;
                    m_Logger.Log(LogLevel.Warning, $"Write Response returned {readBytes[1]} as error! (Error Counter = {writeErrorCount})");
                }

                // writeErrorCount is never reset, so three failed chunks in total, not only in a
                // row, end the write, and the return value counts only confirmed bytes.
                if (writeErrorCount >= 3)
                {
                    m_Logger.Log(LogLevel.Warning, $"Error Counter = {writeErrorCount} -> Aborting write attempt!");
                    break;
                }
            }

            progress.Report(100);
            return length - remainingWriteLength;
        }



        /// <summary>
        /// Recomputes the checksum fields in place, storing each as UInt16 through
        /// ToolMemoryByteArraySerializer. One value is chained over four CalculateCRC calls seeded
        /// with buffer[0] and goes to 254. Values seeded with buffer[362], buffer[858] and
        /// buffer[509] go to 442, 940 and 523, and 507 is always set to 0.
        /// </summary>
        internal override void SetCRCs(ref byte[] buffer)
        {
            var crc = CalculateCRC(buffer[0], 1, 15, buffer);
            crc = CalculateCRC(crc, 18, 45, buffer);
            crc = CalculateCRC(crc, 65, 139, buffer);
            crc = CalculateCRC(crc, 221, 33, buffer);
            ToolMemoryByteArraySerializer.SetUInt16(254, crc, ref buffer, true);
            crc = CalculateCRC(buffer[362], 363, 79, buffer);
            ToolMemoryByteArraySerializer.SetUInt16(442, crc, ref buffer, true);
            crc = CalculateCRC(buffer[858], 859, 81, buffer);
            ToolMemoryByteArraySerializer.SetUInt16(940, crc, ref buffer, true);
            crc = 0;
            ToolMemoryByteArraySerializer.SetUInt16(507, crc, ref buffer, true);
            crc = CalculateCRC(buffer[509], 510, 13, buffer);
            ToolMemoryByteArraySerializer.SetUInt16(523, crc, ref buffer, true);
        }
        /// <summary>
        /// Recomputes the same values as SetCRCs and throws TransducerMemoryChecksumException at
        /// the first field that differs; the zeroed field at 507 is not checked.
        /// </summary>
        internal override void CheckCRCs(byte[] buffer)
        {
            var crc = CalculateCRC(buffer[0], 1, 15, buffer);
            crc = CalculateCRC(crc, 18, 45, buffer);
            crc = CalculateCRC(crc, 65, 139, buffer);
            crc = CalculateCRC(crc, 221, 33, buffer);
            var readCrc = ToolMemoryByteArraySerializer.GetUInt16(254, buffer, true);
            if (readCrc != crc) throw new TransducerMemoryChecksumException($"CRC 1 (Field 50) expected: {crc}, actual: {readCrc}");
            crc = CalculateCRC(buffer[362], 363, 79, buffer);
            readCrc = ToolMemoryByteArraySerializer.GetUInt16(442, buffer, true);
            if (readCrc != crc) throw new TransducerMemoryChecksumException($"CRC 2 (Field 62) expected: {crc}, actual: {readCrc}");
            crc = CalculateCRC(buffer[858], 859, 81, buffer);
            readCrc = ToolMemoryByteArraySerializer.GetUInt16(940, buffer, true);
            if (readCrc != crc) throw new TransducerMemoryChecksumException($"CRC 3 (Field 79) expected: {crc}, actual: {readCrc}");
            crc = CalculateCRC(buffer[509], 510, 13, buffer);
            readCrc = ToolMemoryByteArraySerializer.GetUInt16(523, buffer, true);
            if (readCrc != crc) throw new TransducerMemoryChecksumException($"CRC 5 (Field 188) expected: {crc}, actual: {readCrc}");
        }

        /// <summary>
        /// Shunt signal and both measure mode calls return without sending anything.
        /// </summary>
        public override void SetShuntSignal(bool enable)
        {
        }
        public override void SetMeasureMode(bool enable)
        {
        }
        public override void SetMeasureMode(bool enable, bool rawDataMode)
        {
        }


        public override void WriteOffsetValue(int value)
        {
            m_Logger.Log(LogLevel.Debug, $"{nameof(WriteOffsetValue)}: {value}");
            // The range is checked on the full value, before it is stored in 16 bits.
            WriteUInt16Value(57, value, OffsetMin, OffsetMax);
        }
        public override void WriteGainValue(int value)
        {
            m_Logger.Log(LogLevel.Debug, $"{nameof(WriteGainValue)}: {value}");
            WriteUInt16Value(59, value, GainMin, GainMax);
        }
        public override void WriteShuntValue(int value)
        {
            m_Logger.Log(LogLevel.Debug, $"{nameof(WriteShuntValue)}: {value}");
            WriteUInt16Value(61, value, ShuntMin, ShuntMax);
        }

        /// <summary>
        /// Updates the cached image m_RawDataBuffer at address, then writes exactly those two bytes
        /// from it to the same address; for example, WriteOffsetValue(2047) changes bytes 57–58.
        /// Every allowed range lies within 0..4094, so Convert.ToUInt16 cannot overflow after the
        /// check.
        /// </summary>
        private void WriteUInt16Value(int address, int value, int min, int max)
        {
            if (value < min || value > max) throw new ArgumentOutOfRangeException(nameof(value));
            ToolMemoryByteArraySerializer.SetUInt16(address, Convert.ToUInt16(value), ref m_RawDataBuffer, true);
            var progress = new Progress<int>(_ => { });
            WriteMemoryRaw(m_RawDataBuffer, address, address, 2, new CancellationToken(), progress);
        }

        private byte[] CreateReadRequestMessage(int offset, int length)
        {
            if (length > 24)
            {
                throw new ArgumentException("Requested read length > 24!");
            }

            // Layout: index 0 STX, 1 'l', 2–3 address high then low, 4 length, 5–6 checksum, 7
            // ETX.
            byte[] message = new byte[8];

            message[0] = 0x02;
            message[1] = (byte)'l';

            // ReadBufferAddr
            message[2] = (byte)(offset >> 8);
            message[3] = (byte)(255 & offset);
            // ReadByteLen
            message[4] = (byte)length;
            // Checksum16, start with command
            int crc = message[1];
            // Covers indices 2 to 4 only, seeded with the command byte. Each step XORs in a byte,
            // shifts left, and adds 1 if bit 15 was set before the step. Example: address 0x0039
            // with length 2 gives 0xD8, 0x1C2 and then 0x380, sent as 0x03 0x80.
            for (int i = 2; i <= message.Length - 4; i++)
            {
                if (Convert.ToBoolean(crc & 0x8000))
                {
                    crc = ((crc ^ message[i]) << 1) + 1;
                }
                else
                {
                    crc = (crc ^ message[i]) << 1;
                }
            }

            // The int grows past 16 bits, but higher bits never shift back down, so masking to 16
            // bits gives the same result as a 16-bit register.
            message[5] = (byte)((crc & 0xFFFF) >> 8);
            message[6] = (byte)(255 & crc);
            message[7] = 0x03;
            return message;
        }

        private static bool ReadResponseOk(byte[] readAckTelegram, ref string errorMessage)
        {
            bool result = true;
            // The length byte comes from the reply, so the length check below must pass before it
            // is used as an index.
            int readByteLength = readAckTelegram[2];
            // Header check
            if (readAckTelegram[0] != 0x02 | readAckTelegram[1] != (byte)'l')
            {
                result = false;
                errorMessage = $"Telegram header wrong: readAckTelegram[0] STX: 0x{readAckTelegram[0]:X2} - readAckTelegram[1] command 'l': 0x{readAckTelegram[1]:X2}";
            }
            // Length check
            else if (readAckTelegram.Length < readByteLength + 6)
            {
                result = false;
                errorMessage = $"Read ack telegram is too small: readAckTelegram.Length = {readAckTelegram.Length}, ReadByteLength = {readByteLength}";
            }
            // Length wrong
            else if (readByteLength > 24)
            {
                result = false;
                errorMessage = $"Read ack telegram wrong: ReadByteLength = {readByteLength} (> 24)";
            }
            // Telegram has no trailing ETX 
            else if (readAckTelegram[readByteLength + 5] != 0x03)
            {
                result = false;
                errorMessage = $"Telegram does not contain 'ETX'. Last Byte: 0x{readAckTelegram[readByteLength + 5]:X2}";
            }

            // CRC
            if (result)
            {
                // Same checksum as the requests, taken over the length byte and the data (indices
                // 2 to readByteLength + 2) and compared with the two bytes right after the data,
                // high byte first.
                int crc = readAckTelegram[1];
                for (int i = 2; i <= readByteLength + 2; i++)
                {
                    if (Convert.ToBoolean(crc & 0x8000))
                    {
                        crc = ((crc ^ readAckTelegram[i]) << 1) + 1;
                    }
                    else
                    {
                        crc = (crc ^ readAckTelegram[i]) << 1;
                    }
                }

                int crcExpected1 = readAckTelegram[3 + readByteLength];
                int crcExpected2 = readAckTelegram[3 + readByteLength + 1];
                int crcCalculated1 = (crc >> 8) & 0xFF;
                int crcCalculated2 = (crc & 0xFF);
                if (crcExpected1 != crcCalculated1 | crcExpected2 != crcCalculated2)
                {
                    result = false;
                    errorMessage = $"CRC error: CrcExpected1 != CrcCalculated1 | CrcExpected2 != CrcCalculated2 --> 0x{crcExpected1:X} != 0x{crcCalculated1:X} | 0x{crcExpected2:X} != 0x{crcCalculated2:X}";
                }
            }

            return result;
        }

        private byte[] CreateWriteRequestMessage(int sourceOffset, int destinationOffset, int length, ref byte[] data)
        {
            byte[] message = new byte[] { 0x02 }; //Header;
            // Five bytes precede the data: STX, 's', address high, address low and length; the
            // data follows at index 5.
            Array.Resize(ref message, length + 5); //"LengthWithoutHeaderFooter"

            // Command
            message[1] = (byte)'s';
            // Address
            message[2] = (byte)(destinationOffset >> 8);
            message[3] = (byte)(0xFF & destinationOffset);
            // Length
            message[4] = (byte)length;
            //Content to write:
            Array.Copy(data, sourceOffset, message, 5, length);

            // Checksum16, start with write command
            int crc = message[1];
            // Unlike a read request, the checksum here covers the address, the length and every
            // data byte.
            for (int i = 2; i <= message.Length - 1; i++)
            {
                if ((crc & 0x8000) > 0)
                {
                    crc = ((crc ^ message[i]) << 1) + 1;
                }
                else
                {
                    crc = (crc ^ message[i]) << 1;
                }
            }

            // Checksum
            Array.Resize(ref message, message.Length + 1);
            // The telegram grows one byte at a time to length + 8 bytes: checksum high, checksum
            // low, then ETX, so 2 data bytes give 10.
            message[message.Length - 1] = ((byte)((crc & 0xFFFF) >> 8));
            Array.Resize(ref message, message.Length + 1);
            message[message.Length - 1] = ((byte)(0xFF & crc));
            // Eot
            Array.Resize(ref message, message.Length + 1);
            message[message.Length - 1] = (byte)0x03;

            return message;
        }
    }
}
