using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Timers;
using TransducerLib.Exceptions;
using TransducerLib.Models;

namespace TransducerLib.Transducers
{
    /// <summary>
    /// Class for communication with TeGen2 Torque control module via the PC1 / PC2 PC interface
    /// </summary>
    /// <remarks>
    /// The class tries to initialize the communication in the constructor.
    /// </remarks>
    public class TeGen2Transducer : TeGen1Transducer
    {
        /// <summary>
        /// Multiplier for the discard limit; no shown code uses it, so changing it has no effect
        /// here.
        /// </summary>
        private const int DISCARD_BUFFER_FACTOR = 15;

        #region constructors, destructor, singleton

        /// <summary>
        /// Class for communication with TeGen2 Torque control module via the PC1 / PC2 PC interface
        /// </summary>
        /// <param name="log">ILogger instance for logging messages</param>
        /// <param name="portName">Serial port name, e.g. "COM6"</param>
        /// <param name="logHexDumps">Enable the logging of HEX dumps in debug level log messages</param>
        /// <param name="ccw">Expect mounting in counter clockwise orientation (default: false)</param>
        public TeGen2Transducer(ILogger log, string portName, bool logHexDumps, bool ccw = false)
            : base(log, portName, logHexDumps)
        {
            // Set before SetMaxBaudRate so the orientation-dependent limits are in place from the
            // first call on.
            CounterClockwise = ccw;

            // try to switch to higher communication speed: 921600 baud
            SetMaxBaudRate();

            // prepare measurement timer
            m_MeasureTimer.Elapsed += OnMeasureTimerElapsed;
        }

        #endregion constructors, destructor, singleton

        /// <summary>
        /// Raised when measurement data has been received
        /// </summary>
        public override event TransducerBase.MeasurementDataReceivedEventHandler MeasurementDataReceived;

        /// <summary>
        /// Defines the min offset value that can be written to the transducer memory in clockwise orientation (positive torque = positive voltage)
        /// </summary>
        public override int OffsetMin => CounterClockwise ? 5000 : -5000;

        /// <summary>
        /// Defines the max offset value that can be written to the transducer memory on clockwise orientation (positive torque = positive voltage)
        /// </summary>
        public override int OffsetMax => CounterClockwise ? -5000 : 5000;

        /// <summary>
        /// Defines the default offset value of this type of transducer
        /// </summary>
        public override int OffsetDefault { get; } = 0;

        /// <summary>
        /// Defines the min gain value that can be written to the transducer memory in clockwise orientation (positive torque = positive voltage)
        /// </summary>
        public override int GainMin => CounterClockwise ? -81053 : 81053;

        /// <summary>
        /// Defines the max gain value that can be written to the transducer memory in clockwise orientation (positive torque = positive voltage)
        /// </summary>
        public override int GainMax => CounterClockwise ? -405264 : 405264;

        /// <summary>
        /// Defines the default gain value of this type of transducer when written the first time
        /// </summary>
        public override int GainDefault => CounterClockwise ? -202632 : 202632;

        /// <summary>
        /// Defines the min shunt value that can be written to the transducer memory in clockwise orientation (positive torque = positive voltage)
        /// </summary>
        public override int ShuntMin => CounterClockwise ? -13107 : 13107;

        /// <summary>
        /// Defines the max shunt value that can be written to the transducer memory in clockwise orientation (positive torque = positive voltage)
        /// </summary>
        public override int ShuntMax => CounterClockwise ? -65536 : 65536;

        /// <summary>
        /// Defines the default shunt value of this type of transducer when written the first time
        /// </summary>
        public override int ShuntDefault => CounterClockwise ? -26214 : 26214;

        /// <summary>
        /// Gets the current measurement mode
        /// </summary>
        public override bool MeasureMode => m_MeasureMode;

        // Enable measurement mode
        private bool m_MeasureMode;

        // timer for polling measurement data
        private readonly System.Timers.Timer m_MeasureTimer = new(200);

        /// <summary>
        /// Gets or sets whether the raw measurement data is logged
        /// </summary>
        public bool LogMeasurementRawData { get; set; } = false;

        /// <summary>
        /// Gets or sets the measurement data interval in Milliseconds
        /// </summary>
        public int MeasurementIntervalMs { get => System.Convert.ToInt32(m_MeasureTimer.Interval); set => m_MeasureTimer.Interval = value; }

        /// <summary>
        /// Gets or sets the orientation of the transducer/rotor (default: clockwise)
        /// </summary>
        public bool CounterClockwise { get; set; }

        /// <summary>
        /// Sends the shunt on or off frame without waiting for a reply. The two frames differ only
        /// in the value byte and the byte before the end marker (0x22 against 0x20), so both change
        /// together.
        /// </summary>
        public override void SetShuntSignal(bool enable)
        {
            // Opens the port lazily, the same way the other command methods do, so the call works
            // after CloseConnection.
            if (!m_SerialPort.IsOpen)
            {
                m_SerialPort.Open();
                m_Logger.Log(LogLevel.Debug, m_SerialPort.PortName + " opened by SetShuntSignal().");
            }

            // Byte 6 carries the switch value. Byte 8 must match it, so a hand-edited frame has to
            // change both bytes.
            byte[] setShunt;
            if (enable) setShunt = new byte[] { 0x02, 0x70, 0x01, 0x00, 0x00, 0x00, 0x01, 0x0E, 0x22, 0x03 };
            else setShunt = new byte[] { 0x02, 0x70, 0x01, 0x00, 0x00, 0x00, 0x00, 0x0E, 0x20, 0x03 };
            m_SerialPort.Write(setShunt, 0, setShunt.Length);
            LogCommunicationData(setShunt, 0, setShunt.Length, true);
        }

        /// <summary>
        /// Enable or disable Torque and Angle Measurement mode (continuous data output every 200ms)
        /// </summary>
        /// <param name="enable">Enable = 1, disable = 0</param>
        /// <remarks>Do not send or accept any other command or response within measurement mode</remarks>
        public override void SetMeasureMode(bool enable)
        {
            // The plain overload always passes rawDataMode = false.
            SetMeasureMode(enable, false);
        }

        /// <summary>
        /// Switching off sends the command and empties the input buffer without expecting a reply.
        /// Switching on sends only while the mode is off, then waits up to about 3 seconds for a
        /// 3-byte header followed by 3 more bytes. Throws on NAK, on any other unexpected header
        /// byte and on timeout.
        /// </summary>
        public override void SetMeasureMode(bool enable, bool rawDataMode)
        {
            // The on and off frames differ only in this byte and byte 8, which is 2 × byteValue:
            // 0x00 when off and 0x02 when on.
            byte byteValue = enable ? (byte)1 : (byte)0;

            m_Logger.Log(LogLevel.Debug, $"{nameof(SetMeasureMode)}: {nameof(enable)}: {enable}, {nameof(rawDataMode)}: {rawDataMode}");

            if (!m_SerialPort.IsOpen)
            {
                m_SerialPort.Open();
                m_Logger.Log(LogLevel.Debug, m_SerialPort.PortName + " opened by SetMeasureMode().");
            }

            byte[] setMeasureMode = new byte[10] { 0x02, 0x70, 0x00, 0x00, 0x00, 0x00, byteValue, 0x0E, (byte)(2 * byteValue), 0x03 };

            // The flag and timer are cleared before writing, so the timer handler stops consuming
            // bytes. Otherwise it could race with the discard below.
            if (!enable)
            {
                // Do not wait for response: measurement mode is just switched off.
                // Old response data may arrive from just in time, or a NAK response, if measurement mode was not running
                m_MeasureMode = enable;
                m_MeasureTimer.Enabled = MeasureMode;
                m_SerialPort.Write(setMeasureMode, 0, setMeasureMode.Length);
                LogCommunicationData(setMeasureMode, 0, setMeasureMode.Length, true);
            }

            // When already on, nothing is sent. A second enable would otherwise push another
            // command into the running data stream.
            if (enable)
            {
                // ensure that measurement mode was not already enabled
                if (!MeasureMode)
                {
                    m_SerialPort.Write(setMeasureMode, 0, setMeasureMode.Length);
                    LogCommunicationData(setMeasureMode, 0, setMeasureMode.Length, true);

                    // check for response
                    DateTime start = DateTime.Now;
                    // The check uses TimeSpan.Seconds rather than TotalSeconds, so it only fires
                    // after the elapsed time passes 4 whole seconds. A wait of about 60 s or more
                    // would wrap this value.
                    do
                    {
                        Thread.Sleep(RESPONSE_WAIT_TIME);
                        if (DateTime.Now.Subtract(start).Seconds > READ_TIMEOUT)
                        {
                            throw new TimeoutException($"Waiting for response took more than {READ_TIMEOUT} seconds!");
                        }
                    }
                    while (m_SerialPort.BytesToRead < 3);

                    // read response
                    byte[] responseBuffer = new byte[3];
                    // Only the 3-byte header is read here. Byte 1 holds the reply type: 0x15 for
                    // NAK, or the echoed command 0x70.
                    m_SerialPort.Read(responseBuffer, 0, 3);
                    LogCommunicationData(responseBuffer, 0, 3, false);

                    // check response
                    if (responseBuffer[1] == 0x15)
                    {
                        // NAK response
                        throw new TransducerCommunicationException($"Error setting Measure Mode to {enable}: NAK");
                    }
                    else if (responseBuffer[1] == 0x70)
                    {
                        // command data response
                        int dataLength = 3;
                        // The short sleep gives the remaining 3 reply bytes time to arrive. Read
                        // may return fewer bytes than asked for, and the count is not checked.
                        Thread.Sleep(RESPONSE_WAIT_TIME);
                        responseBuffer = new byte[dataLength];
                        m_SerialPort.Read(responseBuffer, 0, dataLength);
                        LogCommunicationData(responseBuffer, 0, responseBuffer.Length, false);

                        // The flag and timer are only set after an accepted reply, so a NAK or a
                        // timeout leaves measurement mode off.
                        m_MeasureMode = enable;
                        m_MeasureTimer.Enabled = MeasureMode;
                    }
                    else
                    {
                        throw new TransducerCommunicationException($"{nameof(SetMeasureMode)}: Unexpected response data in ResponseBuffer[1]: 0x{responseBuffer[1]:X2}");
                    }
                }
                else m_Logger.Log(LogLevel.Debug, $"SetMeasureMode: already enabled... ");
            }
            else
            {
                // discard all remaining bytes in buffer
                int discarded = DiscardInputBuffer(15000);
                // Discarding up to 15000 bytes clears any frames still in flight after the off
                // command, including a possible NAK.
                m_Logger.Log(LogLevel.Debug, $"Measurement mode disabled after discarding {discarded} bytes.");
            }
        }

        /// <summary>
        /// Write zero offset value (at memory address 2237)
        /// The range from -5000 to +5000 digits corresponds approximately to -2.5 mV/V to +2.5 mV/V for zero offset.
        /// </summary>
        /// <param name="value">16 bit integer value (zero offset)</param>
        public override void WriteOffsetValue(int value)
        {
            // Measurement mode must be off during memory access, because the continuous stream
            // would mix with command replies. The same pause-and-resume pattern is used by every
            // memory method below.
            bool resume = MeasureMode;
            // If the write throws, measurement mode is not switched back on.
            if (resume) SetMeasureMode(false);

            m_Logger.Log(LogLevel.Debug, $"{nameof(WriteOffsetValue)}: {value}");
            // The range is checked on the full value, before it is stored in 16 bits.
            WriteInt16Value(2237, value, OffsetMin, OffsetMax);

            // Resumes only if the mode was running on entry.
            if (resume) SetMeasureMode(true);
        }

        /// <summary>
        /// Write gain factor value to EEPROM (at memory address 2234)
        /// </summary>
        /// <param name="value">24 bit integer value (gain factor)</param>
        /// <remarks>
        /// Min and Max values have changed between TeGen1 and TeGen2, Default factor is not 95968, but 202632.<br/>
        /// This counteracts the higher resolution of the torque measurement compared with TeGen1 and enables all 
        /// 20 bit digits of torque information.
        /// </remarks>
        public override void WriteGainValue(int value)
        {
            // Pauses measurement mode, as in WriteOffsetValue.
            bool resume = MeasureMode;
            if (resume) SetMeasureMode(false);

            // The logged mV/V figure is relative to the clockwise default 202632. A value of 0
            // would log Infinity here, but the range check that follows rejects it.
            m_Logger.Log(LogLevel.Debug, $"{nameof(WriteGainValue)}: {value} ({202632.0 / value} mV/V)");
            // The gain is stored as 3 bytes at 2234..2236.
            WriteInt24Value(2234, value, GainMin, GainMax);

            if (resume) SetMeasureMode(true);
        }

        /// <summary>
        /// Write shunt value to EEPROM (at memory address 2239)
        /// </summary>
        /// <param name="value">24 bit integer value (shunt calibration value)</param>
        /// <remarks>
        /// Min and Max values have changed between TeGen1 and TeGen2. Default value has not changed. Values have doubled
        /// to Min= 13107 (+-0.5mV/V) and Max= 65536 (+-2.5mV/V).
        /// </remarks>
        public override void WriteShuntValue(int value)
        {
            // Pauses measurement mode, as in WriteOffsetValue.
            bool resume = MeasureMode;
            if (resume) SetMeasureMode(false);

            // 26214.4 is 65536 / 2.5, so the clockwise maximum of 65536 logs as 2.5 mV/V and the
            // default 26214 as about 1.0 mV/V.
            m_Logger.Log(LogLevel.Debug, $"{nameof(WriteShuntValue)}: {value} ({value / 26214.4} mV/V)");
            // The shunt is stored as 3 bytes at 2239..2241.
            WriteInt24Value(2239, value, ShuntMin, ShuntMax);

            if (resume) SetMeasureMode(true);
        }

        /// <summary>
        /// Read binary data from EEPROM
        /// </summary>
        /// <param name="offset">Address of the first wanted byte inside the EEPROM</param>
        /// <param name="length">Number of bytes to be read</param>
        /// <returns>Byte array containing the read EEPROM data</returns>
        public override byte[] ReadMemoryRaw(int offset, int length, CancellationToken cancellationToken, IProgress<int> progress)
        {
            // Same pause and resume as the value writers. If the base read throws, the mode stays
            // off.
            bool resume = MeasureMode;
            if (resume) SetMeasureMode(false);

            // call base implementation       
            byte[] result = base.ReadMemoryRaw(offset, length, cancellationToken, progress);

            // Resumes only if the mode was running on entry.
            if (resume) SetMeasureMode(true);

            return result;
        }

        /// <summary>
        /// Write given buffer to transducer memory
        /// </summary>
        /// <param name="buffer">Source data buffer</param>
        /// <param name="sourceOffset">Byte position in source data buffer</param>
        /// <param name="destinationOffset">Memory address in transducer</param>
        /// <param name="length">Number of bytes to write</param>
        /// <returns>Byte offset in buffer after sending the command bytes</returns>
        public override int WriteMemoryRaw(byte[] buffer, int sourceOffset, int destinationOffset, int length, CancellationToken cancellationToken, IProgress<int> progress)
        {
            // WriteInt16Value and WriteInt24Value also come through here. Because their callers
            // already paused the mode, resume is false for them and there is no nested toggle.
            bool resume = MeasureMode;
            if (resume) SetMeasureMode(false);

            // call base implemenation
            int pos = base.WriteMemoryRaw(buffer, sourceOffset, destinationOffset, length, cancellationToken, progress);

            // Resumes only if the mode was running on entry.
            if (resume) SetMeasureMode(true);

            return pos;
        }

        /// <summary>
        /// Closes the serial port
        /// </summary>
        public override void CloseConnection()
        {
            // The flag is cleared before the timer is disabled and the port closed, so the timer's
            // finally block does not re-arm it.
            m_MeasureMode = false;
            m_MeasureTimer.Enabled = MeasureMode;
            base.CloseConnection();
        }

        #region TeGen2 specific functions

        /// <summary>
        /// Read error code of torque sensor
        /// </summary>
        /// <remarks>IN PM:7.PC Interface - 7.7.READ ERROR (0x67)</remarks>
        /// <returns>Enum of type TeGen2Errors, representing the transducers internal error code</returns>
        public TeGen2Errors ReadErrorCode()
        {
            // pause measurement updates?
            bool resume = MeasureMode;
            // Pauses the continuous stream so the 3-byte reply header is not mixed with
            // measurement frames.
            if (resume) SetMeasureMode(false);

            // 0x67 is the read-error command. The remaining bytes are sent exactly as listed.
            byte[] cmdErrorRead = { 0x02, 0x67, 0x20, 0x00, 0x8E, 0x03 };   // PC7.C-67 Read Error Code
            m_Logger.Log(LogLevel.Debug, "Reading error Code...");
            m_SerialPort.Write(cmdErrorRead, 0, cmdErrorRead.Length);
            LogCommunicationData(cmdErrorRead, 0, cmdErrorRead.Length, true);

            // check for response
            DateTime start = DateTime.Now;
            // Same wait as in SetMeasureMode, with the same Seconds-versus-TotalSeconds behaviour.
            do
            {
                Thread.Sleep(RESPONSE_WAIT_TIME);

                if (DateTime.Now.Subtract(start).Seconds > READ_TIMEOUT)
                {
                    throw new TimeoutException($"Waiting for response took more than {READ_TIMEOUT} seconds!");
                }
            }
            while (m_SerialPort.BytesToRead < 3);
            // read response
            byte[] responseBuffer = new byte[3];
            m_SerialPort.Read(responseBuffer, 0, 3);
            LogCommunicationData(responseBuffer, 0, 3, false);

            // check response
            TeGen2Errors errorCode = TeGen2Errors.Reserved_00;
            // On NAK or an unexpected reply this throws, and measurement mode is not resumed.
            if (responseBuffer[1] == 0x15)
            {
                // NAK response
                throw new TransducerCommunicationException("Error in ReadErrorCode: NAK");
            }
            else if (responseBuffer[1] == 0x67)
            {
                // command data response
                int dataLength = 7;
                // The short sleep gives the 7 data bytes time to arrive. A short read is not
                // detected.
                Thread.Sleep(RESPONSE_WAIT_TIME);
                responseBuffer = new byte[dataLength];
                m_SerialPort.Read(responseBuffer, 0, dataLength);
                LogCommunicationData(responseBuffer,
                    0, responseBuffer.Length, false);

                // get uint32 error code
                // PC1/PC2 Interface - 7.7.READ ERROR
                byte[] be = new byte[4]{
                        responseBuffer[3],      // bits 31 - 24
					    responseBuffer[2],	    // bits 23 - 16
					    responseBuffer[1],	    // bits 15 -  8
					    responseBuffer[0]	    // bits  7 -  0
                     };
                // The device sends the code low byte first. The bytes are in big-endian order
                // here, so they are reversed again for BitConverter on a little-endian host.
                // Unknown bits are kept as numeric flag values.
                if (BitConverter.IsLittleEndian) Array.Reverse(be);
                errorCode = (TeGen2Errors)BitConverter.ToUInt32(be, 0);
            }
            else
            {
                throw new TransducerCommunicationException($"{nameof(ReadErrorCode)}: Unexpected response data in ResponseBuffer[1]: 0x{responseBuffer[1]:X2}");
            }

            // resume measurement updates?
            if (resume) SetMeasureMode(true);

            // Reserved_00 is the initial value, but every path that reaches this line has
            // overwritten it.
            return errorCode;
        }

        #endregion TeGen2 specific functions

        /// <summary>
        /// Calculate checksums required for the memory content
        /// </summary>
        /// <param name="buffer">EEPROM data buffer</param>
        internal override void SetCRCs(ref byte[] buffer)
        {
            // Base implementation sets CRCs for
            // - Serial number field (91)
            // - ParameterCRC field (128)
            // - Application memory CRC (158)
            base.SetCRCs(ref buffer);

            // Calculate CRC for Analog Factors
            ushort crc = CalculateCRC(buffer[2242], 2243, 4, buffer);
            // The Analog Factors CRC covers 2242..2246 and is stored big-endian at 2247. It must
            // be computed after offset, gain and shunt are in place.
            ToolMemoryByteArraySerializer.SetUInt16(2247, crc, ref buffer, true);

            // calculate CRC for CFG Block 4
            crc = CalculateCRC(buffer[2048], 2049, 765, buffer);
            // The CFG Block 4 CRC runs from 2048 to 2813 and therefore includes the Analog CRC at
            // 2247. The Analog CRC has to be set first, or this CRC is stale.
            ToolMemoryByteArraySerializer.SetUInt16(2814, crc, ref buffer, true);
        }

        /// <summary>
        /// Checks the Serial Number CRC field, Analog Factors CRC Field and CFG Block 4 CRC Field of the EEPROM data buffer
        /// </summary>
        /// <param name="buffer"></param>
        internal override void CheckCRCs(byte[] buffer)
        {
            // The base CRCs are checked first, so their exception is the one seen when several
            // CRCs are bad.
            base.CheckCRCs(buffer);

            // Check CRC of Analog Factors
            ushort crc = CalculateCRC(buffer[2242], 2243, 4, buffer);
            // Uses the same ranges as SetCRCs. If either one changes, the other must change with
            // it.
            ushort actualCRC = ToolMemoryByteArraySerializer.GetUInt16(2247, buffer, true);
            // The message field numbers are labels only. The addresses used are 2247 and 2814.
            if (actualCRC != crc) throw new TransducerMemoryChecksumException($"Analog CRC (Field 124) expected: {crc}, actual: {actualCRC}");

            // Check CRC of CFG Block 4
            crc = CalculateCRC(buffer[2048], 2049, 765, buffer);
            // Reads the stored CFG Block 4 CRC, big-endian at 2814.
            actualCRC = ToolMemoryByteArraySerializer.GetUInt16(2814, buffer, true);
            // A mismatch throws without recovered data.
            if (actualCRC != crc) throw new TransducerMemoryChecksumException($"CRC (Field 149) expected: {crc}, actual: {actualCRC}");
        }

        /// <summary>
        /// Write a signed 16 bit integer value to a specific address inside the transducer memory
        /// </summary>
        /// <param name="address">Effective memory address in transducer memory</param>
        /// <param name="value">Value to write</param>
        private void WriteInt16Value(int address, int value, int min, int max)
        {
            // validate value
            if ((!CounterClockwise && (value < min || value > max)) || (CounterClockwise && (value < max || value > min)))
            {
                // For counter-clockwise mounting, min and max are swapped in sign (Min = 5000, Max
                // = -5000), and the check above accepts the value only when max <= value <= min.
                string errorMessage = $"Value {value} at address {address} is out of range! (Min = {min}, Max = {max})";
                throw new ArgumentOutOfRangeException(errorMessage);
            }

            // Updates the shared buffer at the same address it will be sent from, so sourceOffset
            // and destination are equal. The memory CRC fields are not recomputed for this write.
            ToolMemoryByteArraySerializer.SetInt16(address, System.Convert.ToInt16(value), ref m_RawDataBuffer);

            // dummy progress event handler
            Progress<int> progress = new(_ => { });

            // Goes through the override, so the pause-and-resume logic applies there.
            WriteMemoryRaw(m_RawDataBuffer, address, address, 2, new CancellationToken(), progress);
        }

        /// <summary>
        /// Write a signed 24 bit integer value to a specific address inside the transducer memory
        /// </summary>
        /// <param name="address">Effective memory address in transducer memory</param>
        /// <param name="value">Value to write</param>
        private void WriteInt24Value(int address, int value, int min, int max)
        {
            // validate value
            if ((!CounterClockwise && (value < min || value > max)) || (CounterClockwise && (value < max || value > min)))
            {
                // Uses the same orientation-aware range check as WriteInt16Value. Clockwise gain,
                // for example, must lie in 81053..405264.
                string errorMessage = $"Value {value} at address {address} is out of range! (Min = {min}, Max = {max})";
                throw new ArgumentOutOfRangeException(errorMessage);
            }

            // Writes 3 bytes of the shared buffer, with the same address for source and
            // destination.
            ToolMemoryByteArraySerializer.SetInt24(address, value, ref m_RawDataBuffer);

            // dummy progress event handler
            Progress<int> progress = new(_ => { });

            // Goes through the override, so the pause-and-resume logic applies there.
            WriteMemoryRaw(m_RawDataBuffer, address, address, 3, new CancellationToken(), progress);
        }

        /// <summary>
        /// Set the communication baud rate to the maximum supported by the Interface (921600)
        /// </summary>
        public void SetMaxBaudRate()
        {
            // Run from the constructor, so it can throw from there.
            m_Logger.Log(LogLevel.Debug, "Trying to set Baud rate to 921600...");
            if (!m_SerialPort.IsOpen)
            {
                // Opens the port lazily so the method can run before any other command.
                m_SerialPort.Open();
                m_Logger.Log(LogLevel.Debug, m_SerialPort.PortName + " opened by SetMaxBaudRate().");
            }

            // If 250 or more bytes arrive within the discard window, a stream is already running
            // at the high rate. The port is switched to 921600 without sending anything.
            int discarded = DiscardInputBuffer(250);

            if (discarded >= 250)
            {
                // we probably still have measurement mode running from the last session or reset.
                m_Logger.Log(LogLevel.Warning, "Measurement mode seems to be still active from previous session.");
                // Adopts the running stream: the flag and timer are set as if this session had
                // enabled the mode.
                m_SerialPort.BaudRate = 921600;

                m_MeasureMode = true;
                m_MeasureTimer.Enabled = MeasureMode;
            }
            else
            {
                // The 2-byte array is grown to 10 bytes. Index 1 is then overwritten, so the
                // initial 0 has no effect.
                byte[] setBaudRate = new byte[2] { 0x02, 0 };

                // prepare command bytes in buffer
                Array.Resize(ref setBaudRate, 10);
                setBaudRate[1] = 0x70;      // command
                setBaudRate[2] = 0x10;      // memory address
                setBaudRate[3] = 0x00;      // memory address
                setBaudRate[4] = 0x0e;      // TeGen2
                setBaudRate[5] = 0x10;      // memory address
                setBaudRate[6] = 0x00;      // memory address
                setBaudRate[7] = 0x0c;      // TeGen2
                setBaudRate[8] = 0x30;
                setBaudRate[9] = 0x03;      // Transmission end

                // The request is always sent at 9600. A device already at the higher rate would
                // not understand it.
                m_SerialPort.BaudRate = 9600;   // we are sure that we are using 9600. no matter if COM port supports higher speed
                
                m_SerialPort.Write(setBaudRate, 0, setBaudRate.Length);
                LogCommunicationData(setBaudRate, 0, setBaudRate.Length, true);

                int dataLength = 3;
                // A silent device after 100 ms is taken to be running at 921600 already.
                Thread.Sleep(100);
                if (0 == m_SerialPort.BytesToRead)
                {
                    m_Logger.Log(LogLevel.Debug, "SetMaxBaudRate: No Response");
                    // This switches the rate only on the assumption above, with no reply to
                    // confirm it.
                    m_SerialPort.BaudRate = 921600;
                }
                else
                {
                    byte[] responseBuffer = new byte[dataLength];
                    m_SerialPort.Read(responseBuffer, 0, dataLength);
                    LogCommunicationData(responseBuffer,
                        0, responseBuffer.Length, false);

                    // On NAK the port stays at 9600 and any trailing bytes are drained, so the
                    // next command starts clean.
                    if (responseBuffer[1] == 0x15)
                    {
                        // NAK response
                        if (m_SerialPort.BytesToRead > 0)
                        {
                            dataLength = m_SerialPort.BytesToRead;
                            responseBuffer = new byte[dataLength];
                            m_Logger.Log(LogLevel.Debug, $"{nameof(SetMaxBaudRate)}: remaining bytes: {dataLength}");
                            m_SerialPort.Read(responseBuffer, 0, dataLength);
                            LogCommunicationData(responseBuffer, 0, responseBuffer.Length, false);
                        }
                        m_Logger.Log(LogLevel.Warning, "SetMaxBaudRate: NAK");
                    }
                    else if (responseBuffer[1] == 0x70)
                    {
                        // command data response
                        dataLength = 3;
                        Thread.Sleep(RESPONSE_WAIT_TIME);
                        responseBuffer = new byte[dataLength];
                        m_SerialPort.Read(responseBuffer, 0, dataLength);
                        LogCommunicationData(responseBuffer, 0, responseBuffer.Length, false);

                        // The switch to 921600 happens only after the full 6-byte acknowledge has
                        // been read at the old rate.
                        m_SerialPort.BaudRate = 921600;
                    }
                    else
                    {
                        // Any other header byte throws, leaving the port at 9600.
                        throw new TransducerCommunicationException($"{nameof(SetMaxBaudRate)}: Unexpected response data in ReceiveBuffer[1]: 0x{responseBuffer[1]:X2}");
                    }
                }
            }
        }

        /// <summary>
        /// Reads all data in the serial port buffer
        /// </summary>
        /// <param name="maxBytes">Max number of bytes to discard</param>
        /// <remarks>
        /// If this method read the max number of bytes this means that probably measurement mode is still running.
        /// </remarks>
        /// <returns>The number of discarded bytes.</returns>
        private int DiscardInputBuffer(int maxBytes)
        {
            // Waits 150 ms after each read for more data, and stops at the first quiet gap or once
            // maxBytes is reached. One read can push the count past maxBytes.
            int discarded = 0;
            // The first sleep lets bytes still in flight reach the buffer before the first check.
            Thread.Sleep(150);
            while (m_SerialPort.BytesToRead > 0 && discarded < maxBytes)
            {
                int newBytes = m_SerialPort.BytesToRead;
                byte[] newData = new byte[newBytes];

                // discard data
                m_SerialPort.Read(newData, 0, newBytes);
                discarded += newBytes;

                // wait for potential new data that comes in a short time
                Thread.Sleep(150);
            }
            // Logs only when something was actually discarded.
            if (discarded != 0) m_Logger.Log(LogLevel.Debug, $"{nameof(DiscardInputBuffer)}: Discarded {discarded} bytes from input buffer.");

            return discarded;
        }

        /// <summary>
        /// Runs on a timer thread. It decodes only whole 8-byte frames and leaves any remainder for
        /// the next tick.
        /// </summary>
        private void OnMeasureTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stops the timer so ticks do not overlap while the port is being read. The
                // finally block re-arms it only while MeasureMode is true.
                m_MeasureTimer.Enabled = false;

                if (m_SerialPort.BytesToRead >= 8)
                {
                    // 20 waiting bytes give 2 frames (16 bytes). The other 4 stay buffered.
                    int numCompleteFrames = m_SerialPort.BytesToRead / 8;

                    if (numCompleteFrames > 0)
                    {
                        // read all available data from serial port buffer
                        byte[] inputBuffer = new byte[numCompleteFrames * 8];
                        // Reads only a multiple of 8, so that frames after the first sync point
                        // stay aligned.
                        m_SerialPort.Read(inputBuffer, 0, numCompleteFrames * 8);
                        if (LogMeasurementRawData) LogCommunicationData(inputBuffer, 0, inputBuffer.Length, false);

                        // search for start byte of measurement signal
                        int i = 0; string message = "";
                        while (i < inputBuffer.Length && inputBuffer[i] != 0x01) i++;

                        // back to sync?
                        if (i <= inputBuffer.Length - 8 && inputBuffer[i] == 0x01 && MeasurementCrcOk(inputBuffer, i, ref message))
                        {
                            // Frames are decoded from offset i. A trailing partial frame of 8 - i
                            // bytes remains in the local buffer and is dropped.
                            if (i != 0) m_Logger.Log(LogLevel.Debug, $"Synced input stream starting at byte {i}");

                            // process measurement values
                            DecodeMeasurementFrames(inputBuffer, i);

                            // get back to sync if necessary
                            if (i < 8 && i > 0)
                            {
                                // Reads the i bytes still missing from that split frame so that
                                // the next tick starts at a frame boundary. For example, i = 3
                                // reads 3 bytes.
                                byte[] junk = new byte[i];
                                m_SerialPort.Read(junk, 0, i);
                                m_Logger.LogDebug($"Discarded {i} bytes from input buffer after syncing");
                            }
                        }
                        else
                        {
                            // Resync path: this reads single bytes into inputBuffer[0] until a
                            // 0x01 start byte appears, then drops the 7 bytes after it.
                            int skipped = 0;
                            byte initialByte = inputBuffer[0];
                            while (inputBuffer[0] != 0x01 && m_SerialPort.BytesToRead > 0)
                            {
                                m_SerialPort.Read(inputBuffer, 0, 1);
                                skipped++;
                            }

                            if (m_SerialPort.BytesToRead >= 7)
                            {
                                m_SerialPort.Read(inputBuffer, 0, 7);
                                skipped += 7;
                            }

                            // If nothing could be skipped, the whole driver buffer is flushed as a
                            // last resort.
                            if (skipped == 0)
                            {
                                m_SerialPort.DiscardInBuffer();
                                m_Logger.Log(LogLevel.Debug, $"{nameof(OnMeasureTimerElapsed)}(): Discarded complete input buffer due to start byte = 0x{initialByte:X2}, m_MeasurementMode: {m_MeasureTimer.Enabled})");
                            }
                            else
                            {
                                m_Logger.Log(LogLevel.Debug, $"{nameof(OnMeasureTimerElapsed)}(): Discarded {skipped} Bytes due to start byte = 0x{initialByte:X2} (Remaining m_SerialPort.BytesToRead: {m_SerialPort.BytesToRead}, m_MeasurementMode: {m_MeasureTimer.Enabled})");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, because an unhandled exception on the timer thread
                // would otherwise be swallowed or end the process.
                m_Logger.LogWarning(ex.ToString());
            }
            finally
            {
                // Re-arms only while the mode is on, so CloseConnection and mode-off stay in
                // effect.
                if (MeasureMode) m_MeasureTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Frame layout: [0]=0x01 start, [1]=status bits, [2..3]=torque big-endian, [4..5]=angle
        /// big-endian, [6..7]=CRC big-endian.
        /// </summary>
        private void DecodeMeasurementFrames(byte[] inputBuffer, int startOffset)
        {
            // The event is raised once for the whole block. Frames that fail CRC are left out.
            List<MeasurementDataReceivedEventArgs.Measurement> measurementList = new();
            // errorReport only holds the message of the most recent failure.
            string errorReport = "";
            int errorCount = 0;

            // Interpret TeGen2 Communication Report format

            for (int j = 0; j < (inputBuffer.Length - startOffset) / 8; j++)
            {
                // Frames are assumed back to back from the sync offset. Only the first frame's
                // start byte was checked.
                int pos = startOffset + j * 8;

                // Torque is offset binary around 32768, and 25000 digits equal full scale. For
                // example, 57768 gives +100 % and +5 V, and 7768 gives -100 % and -5 V. Angle uses
                // 1440 digits per turn, so 360 digits equal 90°.
                if (MeasurementCrcOk(inputBuffer, pos, ref errorReport))
                {
                    // 2 byte torque value
                    ushort torqueDigits = (ushort)(inputBuffer[pos + 3] + 256 * inputBuffer[pos + 2]);

                    // 2 byte angle value
                    ushort angleDigits = (ushort)(inputBuffer[pos + 5] + 256 * inputBuffer[pos + 4]);

                    // Status bits are read from byte 1: bit 0 is failure, bit 1 is warning, bit 2
                    // is shunt on.
                    MeasurementDataReceivedEventArgs.Measurement measurement = new()
                    {
                        TorqueDigits = torqueDigits,
                        AngleDigits = angleDigits,

                        TorquePercent = ((torqueDigits - 32768) / 25000f) * 100f,
                        TorqueVolt = ((torqueDigits - 32768) / 25000f) * 5f,

                        AngleDegrees = (angleDigits / 1440f) * 360f,

                        Failure = (inputBuffer[pos + 1] & 0x1) > 0,
                        Warning = (inputBuffer[pos + 1] & 0x2) > 0,
                        ShuntSignalEnabled = (inputBuffer[pos + 1] & 0x4) > 0
                    };

                    // Only frames that passed the CRC check are added.
                    measurementList.Add(measurement);
                }
                else
                {
                    // From the fourth bad frame onwards, the rest of the block is dropped, because
                    // the stream has probably lost alignment.
                    errorCount++;
                    m_Logger.Log(LogLevel.Warning, errorReport);

                    // With more than 3 errors, the remaining measurements in this block are
                    // skipped.
                    if (errorCount > 3)
                    {
                        m_Logger.Log(LogLevel.Warning, $"{errorCount} CRC errors in this block -> Skipping remaining {((inputBuffer.Length - startOffset) / 8) - j - 1} measurements.");
                        break;
                    }
                }
            }

            // No event is raised for a block in which every frame failed.
            if (measurementList.Count > 0)
            {
                // raise event for retrieved measurement data
                MeasurementDataReceived?.Invoke(this, new MeasurementDataReceivedEventArgs(measurementList));
            }
        }

        /// <summary>
        /// The CRC starts from byte 1 and folds in bytes 2..5. It is compared with bytes 6..7 read
        /// big-endian. errorMessage is set only on a mismatch.
        /// </summary>
        private bool MeasurementCrcOk(byte[] buffer, int offset, ref string errorMessage)
        {
            bool success = false;

            // Byte 0, the start marker, is not part of the CRC.
            ushort crcCalculated = buffer[1 + offset];
            for (int i = 2; i < 6; i++)
            {
                crcCalculated = CrcByte(crcCalculated, buffer[offset + i]);
            }
            // The stored CRC is read big-endian from bytes 6 and 7.
            ushort crcRead = Convert.ToUInt16(buffer[offset + 7] + (256 * buffer[offset + 6]));
            if (crcRead != crcCalculated)
            {
                // The labels are swapped: "Expected" shows the stored value and "Actual" shows the
                // computed one.
                errorMessage = $"CRC error in Measurement value at offset {offset} - Expected: 0x{crcRead:X4} Actual: 0x{crcCalculated:X4}";
            }
            else success = true;

            return success;
        }

        /// <summary>
        /// XORs the byte into the low 8 bits, then rotates the 16-bit value left by one. Bit 15 of
        /// the value before the XOR wraps into bit 0.
        /// </summary>
        private ushort CrcByte(ushort startValue, byte nextByte)
        {
            // The top bit is captured before the shift, because the shift drops it.
            ushort carry = (ushort)(startValue & 0x8000);
            ushort value = (ushort)((startValue ^ nextByte) << 1);

            if ((carry & 0x8000) != 0)
            {
                // The saved top bit wraps into bit 0, completing the rotate.
                value |= 1;
            }

            return value;
        }

        /// <summary>
        /// Represents the error code returned by ReadErrorCode()
        /// </summary>
        /// <remarks>documentation of error codes page 7.38</remarks>
        [Flags]
        public enum TeGen2Errors : uint
        {
            #region 0x00000000xx
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_00 = 0x00000001,
            /// <summary>
            /// Shunt calibration function is disturbed. Return unit to PC1 PC2 for repair
            /// </summary>
            ShuntCalFunctionDisturbed = 0x00000002,
            /// <summary>
            /// Memory Crc error. Return unit to PC1 PC2 for repair
            /// </summary>
            MemoryCrcError = 0x00000004,
            /// <summary>
            /// Voltage supply is disturbed in the unit. Return unit to PC1 PC2 for repair
            /// </summary>
            SupplyVoltageDisturbed = 0x00000008,
            /// <summary>
            /// The upper limit of the ADC's measurement rage has been exceeded
            /// </summary>
            UpperLimitAdcExceeded = 0x00000010,
            /// <summary>
            /// The lower limit of the ADC's measurement rage has been exceeded
            /// </summary>
            LowerLimitAdcExceeded = 0x00000020,
            /// <summary>
            /// Communication disturbance between the rotor and stator. Return unit to PC1 PC2 for repair
            /// </summary>
            RotorStatorCommunicationError = 0x00000040,
            /// <summary>
            /// The angle signal has reached the warning threshold. This warning bit is reset when the fault disappears
            /// </summary>
            AngleSignalWarning = 0x00000080,
            /// <summary>
            /// Angle signal error. Return unit to PC1 PC2 for repair
            /// </summary>
            AngleSignalError = 0x00000100,
            /// <summary>
            /// Crc error in the analog factors. Return unit to PC1 PC2 for repair
            /// </summary>
            CrcErrorAnalogFactors = 0x00000200,
            #endregion 0x00000000xx

            #region 0x00000000 xx
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_10 = 0x00000400,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_11 = 0x00000800,
            /// <summary>
            /// Communication disturbance between the rotor and stator. Return unit to PC1 PC2 for repair
            /// </summary>
            TransmissionToRotorDisturbed = 0x00001000,
            /// <summary>
            /// The supply voltage to the unit is below 10.0 VDC. Warning bit reset when the fault disappears
            /// </summary>
            SupplyVoltageBelow10_0V = 0x00002000,
            /// <summary>
            /// The supply voltage to the unit is above 12.6 VDC. Warning bit reset when the fault disappears
            /// </summary>
            SupplyVoltageAbove12_6V = 0x00004000,
            /// <summary>
            /// Error in service memory access. Return unit to PC1 PC2 for repair
            /// </summary>
            ServiceMemoryAccessDisturbed = 0x00008000,
            #endregion 0x00000000 xx

            #region 0x0000 xx 0000
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_16 = 0x00010000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_17 = 0x00020000,
            /// <summary>
            /// Reading fault in the NULLUEbodypotenzial measurement. Return unit to PC1 PC2 for repair
            /// </summary>
            NullVoltAnalogReadError = 0x00040000,
            #endregion  0x0000 xx 0000

            #region 0xxx00000000
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_19 = 0x00080000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_20 = 0x00100000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_21 = 0x00200000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_22 = 0x00400000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_23 = 0x00800000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_24 = 0x01000000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_25 = 0x02000000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_26 = 0x04000000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_27 = 0x08000000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_28 = 0x10000000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_29 = 0x20000000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_30 = 0x40000000,
            /// <summary>
            /// This error bit should always be zero
            /// </summary>
            Reserved_31 = 0x80000000
            #endregion 0xxx00000000

        }
    }
}
