/*
 * Drives a transducer over a serial link that exchanges ASCII command lines, each answered by one
 * line that starts either with an ACK (0x06) or with an error code. ExecuteCommand performs every
 * exchange under a lock. InitializeCommunication opens the port and runs a setup sequence before
 * reads, writes or measuring begin. ReadMemoryRaw and WriteMemoryRaw move a 40-byte memory one
 * two-byte word per command, and WriteValue stores single settings. While measure mode is on, a
 * 200 ms timer polls one value and raises MeasurementDataReceived; each memory or setting
 * operation switches measuring off first and restores it afterwards.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Microsoft.Extensions.Logging;
using TransducerLib.Exceptions;
using Timer = System.Timers.Timer;

namespace TransducerLib.Transducers
{
    public class EldaTorTransducer : TransducerBase
    {
        //offset addresses of memory
        private const int EEPROM_READ_OFFSET = 304;
        /// <summary>
        /// Word address that byte offset 0 maps to when writing, so byte offset 30 lands on word
        /// 943, which WriteMemoryRaw handles separately. Reads use the other base, 304, so byte
        /// offset 10 is read from word 309.
        /// </summary>
        private const int EEPROM_WRITE_OFFSET = 928;

        /// <summary>
        /// Set only at the end of a completed InitializeCommunication and cleared by
        /// CloseConnection. While it is false, reads, writes and enabling measure mode run
        /// initialization first.
        /// </summary>
        public bool Initialized { get; set; }

        public override event MeasurementDataReceivedEventHandler MeasurementDataReceived;

        /// <summary>
        /// WriteValue sends offset and gain as the low 16 bits of the int, so -16383 goes out as
        /// C001 and 16384 as 4000.
        /// </summary>
        public override int OffsetMin => -16383;
        public override int OffsetMax => 16384;

        public override int GainMin => -16383;
        public override int GainMax => 16384;

        /// <summary>
        /// The sign picks the polarity bit and the magnitude 1 to 3 picks the amplification bits in
        /// WriteRawAmplificationValue.
        /// </summary>
        public override int RawAmplificationMin => -3;
        public override int RawAmplificationMax => 3;

        /// <summary>
        /// Kept so that SetMeasureMode(bool) reuses the last chosen conversion and
        /// MeasureTimer_Elapsed knows which formula to apply.
        /// </summary>
        private bool m_RawDataMeasureMode;
        private bool m_MeasureMode;
        public override bool MeasureMode => m_MeasureMode;

        /// <summary>
        /// Fires every 200 ms while measure mode is on. The handler stops it during each poll and
        /// restarts it afterwards, so polls never overlap.
        /// </summary>
        private readonly Timer m_MeasureTimer = new Timer(200);

        /// <summary>
        /// Only the port name and baud rate are set here; encoding, timeout and line ending are
        /// applied when InitializeCommunication first opens the port.
        /// </summary>
        public EldaTorTransducer(Microsoft.Extensions.Logging.ILogger log, string portName, bool logHexDumps) : base(log, logHexDumps)
        {
            m_SerialPort = new SerialPort(portName);
            m_SerialPort.BaudRate = 19200;
            m_MeasureTimer.Elapsed += MeasureTimer_Elapsed;
        }

        /// <summary>
        /// Reads whole words from word offset / 2 up to offset + length and stores each word's two
        /// bytes high byte first at buffer index 2 * word - offset; offset is a word boundary.
        /// </summary>
        public override byte[] ReadMemoryRaw(int offset, int length, CancellationToken cancellationToken, IProgress<int> progress)
        {
            var buffer = new byte[length];
            // Checked before anything is sent: for example, offset 36 with length 6 throws.
            if (offset + length > 40) throw new OverflowException("EldaTor Transducer Memory has only 40 Bytes!");
            if (!Initialized)
            {
                InitializeCommunication(cancellationToken, progress);
            }

            var measureMode = MeasureMode;
            if (measureMode) SetMeasureMode(false);

            try
            {
                string resultText = "";
                // Initialization reports 0 to 30, and the loop spreads the remaining 70 over
                // (offset + length) / 2 words, e.g. 3.5 per word for offset 0 and length 40.
                float progressIncrements = 70f / ((offset + length) / 2f);

                // Example: offset 4 and length 6 walk words 306 to 308 and fill buffer indices
                // 0–1, 2–3 and 4–5.
                for (int i = EEPROM_READ_OFFSET + offset / 2; i < EEPROM_READ_OFFSET + (offset + length) / 2; i++)
                {
                    // Each word takes two exchanges: the first names the word as three hex digits,
                    // and the second returns four hex digits, taken as high byte then low byte.
                    ExecuteCommand("IW_7800" + i.ToString("X3"), ref resultText, 0);
                    ExecuteCommand("IR_78002", ref resultText, 4);
                    // The buffer is sized to length and starts at byte offset.
                    buffer[(i - EEPROM_READ_OFFSET) * 2 - offset] = byte.Parse(resultText.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    buffer[(i - EEPROM_READ_OFFSET) * 2 + 1 - offset] = byte.Parse(resultText.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);

                    // Cancelling stops after the current word; the buffer is still returned with
                    // unread bytes left zero, and progress still reports 100.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    progress.Report(30 + (int)((i - EEPROM_READ_OFFSET) * progressIncrements));
                }
            }
            finally
            {
                // Restored also when a read fails, so measuring does not silently stay off.
                if (measureMode) SetMeasureMode(true);
            }

            progress.Report(100);
            m_Logger.Log(LogLevel.Debug, "Read complete...");
            return buffer;
        }

        /// <summary>
        /// Writes whole words from word destinationOffset / 2 up to destinationOffset + length,
        /// taking data from buffer starting at sourceOffset.
        /// </summary>
        public override int WriteMemoryRaw(byte[] buffer, int sourceOffset, int destinationOffset, int length, CancellationToken cancellationToken, IProgress<int> progress)
        {
            int written = 0;
            
            // Both checks run before the port is touched. Only even destination offsets are
            // accepted, so writes always start on a word.
            if (destinationOffset + length > 40) throw new OverflowException("EldaTor Transducer Memory has only 40 Bytes!");
            if (destinationOffset % 2 != 0) throw new ArgumentException("EldaTor Transducer cannot write to odd addresses!");

            if (!Initialized)
            {
                InitializeCommunication(cancellationToken, progress);
            }

            string resultText = "";
            float progressIncrements = 70f / ((destinationOffset + length) / 2f);
            var measureMode = MeasureMode;
            if (measureMode) SetMeasureMode(false);

            try
            {
                // Sent once before the word writes; WriteValue sends the same string before its
                // own write.
                ExecuteCommand("IW_780036CF742", ref resultText, 0);
                for (int i = EEPROM_WRITE_OFFSET + destinationOffset / 2; i < EEPROM_WRITE_OFFSET + (destinationOffset + length) / 2; i++)
                {
                    // Word 943 (byte offset 30) is never taken from buffer. Instead the same
                    // select-and-read pair that WriteValue sends after its write is issued, and
                    // the reply is logged.
                    if (i != 943)
                    {
                        var arr = new byte[2];
                        // Source index for word i: with sourceOffset 0 and destinationOffset 4,
                        // word 930 takes buffer[0..1] and word 931 takes buffer[2..3].
                        Array.Copy(buffer, sourceOffset + 2 * (i - EEPROM_WRITE_OFFSET) - destinationOffset, arr, 0, arr.Length);
                        // BitConverter.ToString gives e.g. 12-AB for {0x12, 0xAB}, so the command
                        // carries the buffer bytes in order, matching the high-byte-first layout
                        // that ReadMemoryRaw produces.
                        string hexString = BitConverter.ToString(arr).Replace("-", "");
                        ExecuteCommand($"IW_7800{i:X3}{hexString}", ref resultText, 0);
                    }
                    else
                    {
                        ExecuteCommand("IW_78001C9", ref resultText, 0);
                        ExecuteCommand("IR_78002", ref resultText, 4);
                        m_Logger.Log(LogLevel.Debug, "CRC set to " + resultText);
                    }

                    // Word 943 counts too, so the result is two bytes per word handled, including
                    // the word after which cancellation stops the loop.
                    written += 2;
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    progress.Report(30 + (int)((i - EEPROM_WRITE_OFFSET) * progressIncrements));
                }
            }
            finally
            {
                // Restored also when a write fails, so measuring does not silently stay off.
                if (measureMode) SetMeasureMode(true);
            }
            progress.Report(100);
            m_Logger.Log(LogLevel.Debug, "Write complete...");
            return written;
        }

        /// <summary>
        /// No checksum is computed or checked in the memory image for this transducer; both calls
        /// return at once.
        /// </summary>
        internal override void CheckCRCs(byte[] buffer)
        {
        }
        internal override void SetCRCs(ref byte[] buffer)
        {
        }

        /// <summary>
        /// Reuses the raw-data choice made by the last call that passed one.
        /// </summary>
        public override void SetMeasureMode(bool enable)
        {
            SetMeasureMode(enable, m_RawDataMeasureMode);
        }

        /// <summary>
        /// Disabling only stops the timer and sends nothing. Enabling initializes if needed, sends
        /// one of two fixed commands chosen by rawDataMode, and only then starts the timer.
        /// </summary>
        public override void SetMeasureMode(bool enable, bool rawDataMode)
        {
            var text = "";
            m_Logger.Log(LogLevel.Debug, $"{nameof(SetMeasureMode)}: {nameof(enable)}: {enable}, {nameof(rawDataMode)}: {rawDataMode}");
            if (!enable)
            {
                m_MeasureMode = enable;
                m_MeasureTimer.Enabled = m_MeasureMode;
            }
            else
            {
                if (!Initialized)
                {
                    // A fresh token and a progress that discards its reports mean this
                    // initialization cannot be cancelled or observed.
                    InitializeCommunication(new CancellationToken(), new Progress<int>(_ => { }));
                }
                m_RawDataMeasureMode = rawDataMode;
                if (m_RawDataMeasureMode)
                {
                    ExecuteCommand("IW_78001D8", ref text, 0);
                }
                else
                {
                    ExecuteCommand("IW_7800102", ref text, 0);
                }
                m_MeasureMode = enable;
                m_MeasureTimer.Enabled = m_MeasureMode;
            }
        }

        /// <summary>
        /// The shunt calls return without sending anything.
        /// </summary>
        public override void SetShuntSignal(bool enable)
        {
        }
        public override void WriteShuntValue(int value)
        {
        }
        public override void WriteOffsetValue(int value)
        {
            WriteValue(value, "A0");
        }
        public override void WriteGainValue(int value)
        {
            WriteValue(value, "A1");
        }
        /// <summary>
        /// Values outside -3..3 are rejected before any communication.
        /// </summary>
        public override void WriteRawAmplificationValue(int value)
        {
            if (Math.Abs(value) > 3)
            {
                throw new ArgumentOutOfRangeException();
            }

            var text = "";
            var measureMode = MeasureMode;
            if (!Initialized)
            {
                InitializeCommunication(new CancellationToken(), new Progress<int>(_ => { }));
            }
            if (measureMode) SetMeasureMode(false);

            // Reads the current word first so the bits this method does not set are kept; the four
            // returned hex digits are combined high byte first into read.
            ExecuteCommand("IW_780013B", ref text, 0);
            ExecuteCommand("IR_78002", ref text, 4);
            int read = byte.Parse(text.Substring(0, 2), System.Globalization.NumberStyles.HexNumber) * 256;
            read += byte.Parse(text.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);

            // The mask keeps bits 0–7 and 12–14 and clears bits 8–11 and 15. Example: read 0xFFFF
            // with value -2 gives 0x70FF, then bit 11 makes 0x78FF; value 3 gives 0x70FF | 0x8000
            // | 0x0C00 = 0xFCFF.
            int newValue = (read & 0b111000011111111); //ignore bits for polarity and amplification

            // Zero is not positive, so value 0 clears the polarity bit and sets no amplification
            // bits.
            if (value > 0) newValue |= 0b1000000000000000; //set polarity
            else newValue &= 0b0111111111111111;

            if (Math.Abs(value) == 1) newValue |= 0b0000010000000000; //set amplification
            if (Math.Abs(value) == 2) newValue |= 0b0000100000000000;
            if (Math.Abs(value) == 3) newValue |= 0b0000110000000000;

            // Measure mode is already off here, so WriteValue leaves it alone and only the line
            // below turns it back on.
            WriteValue(newValue, "AB");

            if (measureMode) SetMeasureMode(true);
        }

        private void WriteValue(int value, string command)
        {
            var text = "";
            string hexString = BitConverter.ToString(BitConverter.GetBytes(value)).Replace("-", "");
            // On a little-endian machine GetBytes puts the low byte first, so swapping the first
            // two hex pairs gives the low 16 bits most significant first, and the upper 16 bits
            // are dropped. Example: 0x1234 becomes 34120000 and is sent as 1234.
            string lowHighEndianHex = hexString.Substring(2,2) + hexString.Substring(0, 2); //is stored as low-high-endian!

            var measureMode = MeasureMode;
            if (measureMode) SetMeasureMode(false);

            // Fixed sequence: a prefix command, then the value under the given setting code, then
            // a select-and-read pair whose reply is logged, then the same command that
            // InitializeCommunication sends after reporting 25.
            ExecuteCommand("IW_780036CF742", ref text, 0);
            ExecuteCommand("IW_78003" + command + lowHighEndianHex, ref text, 0);
            ExecuteCommand("IW_78001C9", ref text, 0);
            ExecuteCommand("IR_78002", ref text, 4);
            m_Logger.Log(LogLevel.Debug, "CRC set to " + text);
            ExecuteCommand("IWT7800272D1", ref text, 0);

            if (measureMode) SetMeasureMode(true);
        }

        /// <summary>
        /// Closes the serial port; the next operation opens it and initializes again.
        /// </summary>
        public override void CloseConnection()
        {
            Initialized = false;
            base.CloseConnection();
        }

        /// <summary>
        /// Runs on a thread-pool thread of System.Timers.Timer. The lock in ExecuteCommand keeps
        /// its exchange apart from other callers, and every exception is logged here instead of
        /// leaving the handler.
        /// </summary>
        private void MeasureTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Stopped during the poll so a slow reply, which can take up to the 500 ms read
                // timeout, cannot start another poll. The finally block restarts it only if
                // measure mode is still on, so a SetMeasureMode(false) made during the poll takes
                // effect.
                m_MeasureTimer.Enabled = false;
                var text = "";
                ExecuteCommand("IR_78002", ref text, 4);
                if (text.Length == 4)
                {
                    // Four hex digits parse as a signed 16-bit value, so FFFF gives -1.
                    var rawValue = Int16.Parse(text.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
                    float signalPercent;
                    if (m_RawDataMeasureMode)
                    {
                        // Raw mode: 200 digits is 0 % and each further 20 digits adds 1 %, so 2200
                        // gives 100 %.
                        signalPercent = ((rawValue - 200) / 20f);
                    }
                    else
                    {
                        // Normal mode: 16384 (0x4000) is 0 % and 9830 digits away is ±100 %, so
                        // 26214 gives 100 % and 6554 gives -100 %.
                        Int32 calcValue = (rawValue - 16384);
                        signalPercent = ((calcValue / 9830f) * 100);
                    }
                    // Volts are percent divided by 20, so 100 % reports 5.
                    var output = new MeasurementDataReceivedEventArgs.Measurement()
                    {
                        TorqueDigits = rawValue,
                        TorquePercent = signalPercent,
                        TorqueVolt = signalPercent / 20f
                    };
                    MeasurementDataReceived?.Invoke(this, new MeasurementDataReceivedEventArgs(new System.Collections.Generic.List<MeasurementDataReceivedEventArgs.Measurement>() { output }));
                }
                else
                {
                    m_Logger.Log(LogLevel.Warning, $"Could not read measurement value: ResultText.Length {text.Length} != 4!");
                }
            }
            catch (Exception ex)
            {
                m_Logger.Log(LogLevel.Warning, ex.ToString());
            }
            finally
            {
                if (m_MeasureMode) m_MeasureTimer.Enabled = true;
            }
        }

        private void InitializeCommunication(CancellationToken cancellationToken, IProgress<int> progress)
        {
            string text = "";
            // Encoding, the 500 ms read timeout and the line ending are applied only when the port
            // is opened here.
            if (!m_SerialPort.IsOpen)
            {
                m_SerialPort.Encoding = System.Text.Encoding.ASCII;
                m_SerialPort.ReadTimeout = 500;
                m_SerialPort.NewLine = "\r\n"; //for EldaTor transducers we need to use \r\n because resetting wil result in an additional empty response line
                m_SerialPort.Open();
                m_Logger.Log(LogLevel.Debug, m_SerialPort.PortName + " opened.");
            }

            //send r and ignore possible error
            try
            {
                ExecuteCommand("r", ref text, 0);
            }
            catch (TransducerCommunicationException ex)
            {
                // Only one retry is made: a second failure propagates out of initialization with
                // Initialized still false.
                m_Logger.Log(LogLevel.Debug, $"Communication board reset failed with error '{ex.Message}' Trying again...");
                Thread.Sleep(500);
                ExecuteCommand("r", ref text, 0);
            }

            Thread.Sleep(500); //wait for reset (needs to be done after ExecuteCommand, else next ExecuteCommand will fail with "no answer from USB/serial")

            // Waits a further 2.5 s in five steps, reporting progress 0, 5, 10, 15 and 20.
            // Cancelling ends the wait early, but the three setup commands below are still sent.
            for (var i = 0; i < 5; i++)
            {
                progress.Report(5 * i);
                Thread.Sleep(500);
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
            }
            
            ExecuteCommand("tso31150", ref text, 0);
            ExecuteCommand("is_10", ref text, 0);
            ExecuteCommand("t11005", ref text, 0);

            // Returning here leaves Initialized false, so the next operation repeats the whole
            // sequence.
            if (cancellationToken.IsCancellationRequested)
                return;

            progress.Report(25);
            ExecuteCommand("IWT7800272D1", ref text, 0);
            // Expected length 0: only the acknowledge is checked and no returned digits are kept.
            ExecuteCommand("IR_78002", ref text, 0);

            progress.Report(30);
            Initialized = true;
        }

        private void ExecuteCommand(string command, ref string resultText, int expectedResponseStringLength)
        {
            // Locks on the instance so that timer polls and caller threads never interleave one
            // command with another command's reply.
            lock (this)
            {
                //send
                m_SerialPort.WriteLine(command);
                LogCommunicationData(command, true);
                // Short pause before the blocking ReadLine, which throws TimeoutException once the
                // 500 ms read timeout set at initialization passes.
                Thread.Sleep(50);

                //wait for reply
                string result = m_SerialPort.ReadLine();
                LogCommunicationData(result, false);
                if (result.Length > 0)
                {
                    // Leading NUL characters are stripped one at a time; a reply made only of NULs
                    // throws TransducerCommunicationException.
                    while (result[0] == 0)
                    {
                        m_Logger.Log(LogLevel.Debug, "Removed leading \\0 from response.");
                        result = result.Substring(1);
                        if (result.Length == 0)
                            throw new TransducerCommunicationException($"Response for command {command} held only \\0 characters!");
                    }

                    // Any first character other than ACK marks an error reply whose characters 1–3
                    // are parsed as a decimal code. Code 0 throws nothing and leaves those three
                    // digits in resultText.
                    if (result[0] != 0x06)
                    {
                        resultText = result.Substring(1, 3);
                        short errorCode = Int16.Parse(resultText);
                        ThrowCommExceptionIfError(errorCode);
                    }
                    else
                    {
                        // With expected length n the reply needs at least n + 1 characters, and
                        // resultText gets the n characters after the ACK, so n = 0 gives an empty
                        // string.
                        if (result.Length >= expectedResponseStringLength + 1)
                            resultText = result.Substring(1, expectedResponseStringLength);
                        else
                            throw new TransducerCommunicationException($"Response too short! Expected length: {expectedResponseStringLength}, Response: '{result}'");
                    }
                }
                else
                {
                    // An empty reply only logs a warning, and resultText keeps whatever it held
                    // before.
                    m_Logger.Log(LogLevel.Warning, $"Response for command {command} was empty!");
                }
            }
        }

        /// <summary>
        /// Known codes map to fixed text; any other code, such as 3, gets a generic message
        /// carrying the number.
        /// </summary>
        private string GetErrorMessage(short errorCode)
        {
            string errorMessage;
            switch (errorCode)
            {
                case 1:
                    errorMessage = "no answer from USB/serial";
                    break;
                case 2:
                    errorMessage = "interface not supported by this version";
                    break;
                case 10:
                    errorMessage = "buffer overflow: transferred string to long";
                    break;
                case 11:
                    errorMessage = "selected mode is not allowed";
                    break;
                case 12:
                    errorMessage = "invalid input: number of bytes {0 .. 128/256/512}  d  --> check on selected interface";
                    break;
                case 13:
                    errorMessage = "invalid input: trigger - time { 1..999 }";
                    break;
                case 14:
                    errorMessage = "action not available; another interface is opened";
                    break;
                case 15:
                    errorMessage = "power supply ASIC = OFF! Wait for switching on";
                    break;
                case 16:
                    errorMessage = "wrong selection action on selected interface";
                    break;
                case 17:
                    errorMessage = "wrong selection speed of interface";
                    break;
                case 18:
                    errorMessage = "OWI - wrong selection of open port parameter";
                    break;
                case 19:
                    errorMessage = "invalid input: twait {0 .. 65535}d";
                    break;
                case 20:
                    errorMessage = "port command - wrong selection of read or write option(2nd character)";
                    break;
                case 21:
                    errorMessage = "port command - invalid input for ‚pin’ or ‚port’ (3rd character)";
                    break;
                case 22:
                    errorMessage = "port command - invalid input: port selection { A ... D }";
                    break;
                case 23:
                    errorMessage = "port command - invalid input: port state {00 .. FF}h";
                    break;
                case 24:
                    errorMessage = "port command - invalid input: pin selection {0 .. 7}d";
                    break;
                case 25:
                    errorMessage = "port command - invalid input: pin state {0/1/2]d";
                    break;
                case 26:
                    errorMessage = "port command - tried setting a pin (Port B, E, and G) that is shortened externally to GND";
                    break;
                case 27:
                    errorMessage = "pin command - tried setting a pin (Pins B.4 to B.7, C.7, E.2 to E.7, and G.0 to G.2) that is shortened ext. to GND";
                    break;
                case 30:
                    errorMessage = "I2C - Timeout! Master (CB) wasn’t able to drive bus line";
                    break;
                case 31:
                    errorMessage = "I2C - start condition not sent";
                    break;
                case 32:
                    errorMessage = "I2C - read: no address-ack from slave --> try other I2C device address";
                    break;
                case 33:
                    errorMessage = "I2C - read: data not received à no ack from master";
                    break;
                case 34:
                    errorMessage = "I2C - read: last byte not correct à wrong ack from master";
                    break;
                case 35:
                    errorMessage = "I2C - read: communication error during data byte transmission";
                    break;
                case 36:
                    errorMessage = "I2C - SDA or SCL shorted to GND - no high level on I2C bus --> check KS5V ";
                    break;
                case 37:
                    errorMessage = "I2C - write: no ack from slave after transmitting byte";
                    break;
                case 38:
                    errorMessage = "I2C - write: no address-ack from slave --> try other I2C device address";
                    break;
                case 39:
                    errorMessage = "I2C - Length of string from PC doesn't fit to specified lenght. (Check e.g. 'ByteCount' parameter in I2C spreadsheet)";
                    break;
                case 40:
                    errorMessage = "LIN - header incorrect";
                    break;
                case 41:
                    errorMessage = "OWI/Zacwire - Timeout! ASIC doesn’t answer";
                    break;
                case 42:
                    errorMessage = "LIN - CRC incorrect:  received <=> calculated";
                    break;
                case 43:
                    errorMessage = "ZACwire - read: data channel not high";
                    break;
                case 44:
                    errorMessage = "LIN - wrong selection of action (2nd character)";
                    break;
                case 45:
                    errorMessage = "LIN - wrong selection of action (3rd character)";
                    break;
                case 46:
                    errorMessage = "LIN - Interface needs to be open before it can be used (--> use 'LO' command)";
                    break;
                default:
                    errorMessage = $"Error {errorCode} - see SSC_CB_Command_Syntax_Version_4_14.xlsx for details.";
                    break;
            }

            return errorMessage;
        }

        /// <summary>
        /// Code 0 returns without effect; any other code throws with its mapped message.
        /// </summary>
        private void ThrowCommExceptionIfError(short errorCode)
        {
            if (errorCode != 0)
            {
                string errorMessage = GetErrorMessage(errorCode);
                throw new TransducerCommunicationException($"ZMDI Communication Error {errorCode}: {errorMessage}!");
            }
        }
    }
}
