/*
 * Drives a tool through the native TMASvc.dll over a COM port. The code reads values with GetByte,
 * GetShort or GetFloat after ReadToolMemory, and stages changes with SetByte, SetShort or SetFloat
 * before WriteToolMemory sends them. Every native call runs while holding the monitor on this
 * instance, because in measure mode a System.Timers.Timer runs MeasureTimer_Elapsed on another
 * thread. That handler polls the raw value, scales it with calibration values read by offset and
 * raises MeasurementDataReceived. Methods that change settings first switch measure mode off and
 * restore its earlier state afterwards. Negative native results become a
 * TransducerCommunicationException.
 */
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using TransducerLib.Exceptions;
using TransducerLib.Transducers;
using System.Runtime.InteropServices;
using System.Timers;

namespace TransducerLib.Transducers
{
    public class LiveWireTransducer : TransducerBase
    {
        /// <summary>
        /// Imports marked SetLastError = true let ThrowCommExceptionIfError fetch the Win32 error
        /// of a failed call through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern short SetComPort(short comPort);

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern short ReadToolMemory();

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern short WriteToolMemory();

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern short GetShort(short nOfs);

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern void SetShort(short nOfs, short val);

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern float GetFloat(short nOfs);

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern void SetFloat(short nOfs, float val);

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern byte GetByte(short nOfs);

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern void SetByte(short nOfs, byte val);

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern ushort TMA_GetMw();

        [DllImport("TMASvc.dll")]
        static extern short TMA_GetLastError();

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern short TMA_SetPWM(ushort pwm);

        [DllImport("TMASvc.dll", SetLastError = true)]
        static extern short TMA_SetCal(byte on);

        [DllImport("TMASvc.dll")]
        static extern short TMA_SetCounter(Int32 value);

        /// <summary>
        /// These properties expose the bounds and defaults for raw amplification, offset and shunt
        /// to callers.
        /// </summary>
        public override int RawAmplificationMin { get => 352; }
        public override int RawAmplificationMax { get => 3999; }
        public override int RawAmplificationDefault { get => 1400; }

        public override int OffsetMin { get; } = 510;
        public override int OffsetMax { get; } = 514;
        public override int OffsetDefault { get => 512; }

        public override int ShuntMin { get => 82; }
        public override int ShuntMax { get => 246; }
        public override int ShuntDefault { get => 160; }

        public override bool MeasureMode
        {
            get { return m_MeasureMode; }
        }

        /// <summary>
        /// Wraps the timer interval in milliseconds, and the getter rounds the timer's double
        /// value. System.Timers.Timer rejects zero or negative values with ArgumentException.
        /// </summary>
        public int MeasurementIntervalMs
        {
            get => Convert.ToInt32(m_MeasureTimer.Interval);
            set => m_MeasureTimer.Interval = value;
        }


        /// <summary>
        /// Created with a 500 ms interval and switched off, and SetMeasureMode turns it on and off.
        /// </summary>
        private readonly System.Timers.Timer m_MeasureTimer = new(500.0);
        private bool m_MeasureMode;
        /// <summary>
        /// Holds the last shunt state the device accepted, which is copied into each measurement.
        /// </summary>
        private bool m_ShuntEnabled;
        /// <summary>
        /// This flag is kept across SetMeasureMode(bool) calls. When it is true, the handler uses
        /// fixed defaults instead of values from memory.
        /// </summary>
        private bool m_RawDataMeasureMode;

        /// <summary>
        /// Only stores the logger. No port is selected and no timer handler is attached, so an
        /// instance built this way never raises MeasurementDataReceived.
        /// </summary>
        public LiveWireTransducer(ILogger log, bool logHexDumps) : base(log, logHexDumps)
        {
            m_Logger = log;
        }

        public LiveWireTransducer(ILogger log, string comPort, bool logHexDumps) : this(log, logHexDumps)
        {
            // Takes the port number from the trailing digits of the name, so "COM7" gives 7 and
            // "/dev/ttyUSB0" gives 0; a name without trailing digits throws.
            short comPortNumber = Convert.ToInt16(System.Text.RegularExpressions.Regex.Match(comPort, @"\d+$").Value);

            m_Logger.Log(LogLevel.Debug, $"Set COM port to {comPortNumber}...");

            // The handler is attached once per instance here, and the timer stays off until
            // SetMeasureMode(true) is called.
            m_MeasureTimer.Elapsed += MeasureTimer_Elapsed;
            ThrowCommExceptionIfError(SetComPort(comPortNumber));

            // Turns the calibration signal off and reads tool memory once at start-up, both within
            // a single hold of the lock.
            Monitor.Enter(this);
            //BybassCalib
            short Result = TMA_SetCal(0);
            ThrowCommExceptionIfError(Result);
            //Read softoffset und fine gain
            Result = ReadToolMemory();
            Monitor.Exit(this);
            ThrowCommExceptionIfError(Result);
        }

        public override void SetMeasureMode(bool enable)
        {
            // Keeps the current raw-data choice and changes only whether measuring runs.
            SetMeasureMode(enable, m_RawDataMeasureMode);
        }

        public override void SetMeasureMode(bool enable, bool rawDataMode)
        {
            Monitor.Enter(this);
            m_MeasureMode = enable;
            m_RawDataMeasureMode = rawDataMode;
            // Enabling starts the timer's countdown, so the first event arrives one interval
            // later, not immediately.
            m_MeasureTimer.Enabled = m_MeasureMode;

            m_Logger.Log(LogLevel.Debug, $"{nameof(SetMeasureMode)}: {enable}, rawDataMode: {rawDataMode}");

            if (!enable)
                m_MeasureTimer.Stop();

            Monitor.Exit(this);
        }

        public override void SetShuntSignal(bool enable)
        {
            // Follows the same pattern as the memory and calibration writes. Measuring pauses
            // during the native call and is switched back on only if it was on before.
            bool measureModeOrg = MeasureMode; // save current state

            if (measureModeOrg)
                SetMeasureMode(false); //disable measurement to set calibration

            DateTime t0 = System.DateTime.Now;

            //Write TMA_SetCal
            Monitor.Enter(this);
            short Result = TMA_SetCal(enable ? (byte)1 : (byte)0);
            Monitor.Exit(this);

            ThrowCommExceptionIfError(Result);

            // Updated only after the native call succeeds. A failure throws first and leaves the
            // old state in place.
            m_ShuntEnabled = enable;

            m_Logger.Log(LogLevel.Debug, $"{nameof(SetShuntSignal)}(): {enable} done. (Duration: {(DateTime.Now.Subtract(t0)).TotalMilliseconds} ms)");

            if (measureModeOrg)
                SetMeasureMode(true);// reset measurement mode to previous state
        }

        public override byte[] ReadMemoryRaw(int offset, int length, CancellationToken cancellationToken, IProgress<int> progress)
        {
            bool measureModeOrg = MeasureMode; // save current state

            if (measureModeOrg)
                SetMeasureMode(false); //disable measurement to set calibration

            DateTime t0 = System.DateTime.Now;

            Monitor.Enter(this);
            short result = ReadToolMemory();
            Monitor.Exit(this);

            ThrowCommExceptionIfError(result);

            // Copy tool memory to new array
            byte[] toolmemory = new byte[result];

            Monitor.Enter(this);
            for (int i = 0; i < result; i++)
            {
                toolmemory[i] = GetByte((short)i);
            }
            Monitor.Exit(this);

            LogCommunicationData(toolmemory, 0, result, false);

            m_Logger.Log(LogLevel.Debug, $"{result} bytes read. (Duration: {(DateTime.Now.Subtract(t0)).TotalMilliseconds} ms)");

            byte[] buffer = new byte[length];
            // Array.Copy throws ArgumentException when offset + length exceeds that count. For
            // example, with 200 bytes read, offset 150 and length 60 fails.
            Array.Copy(toolmemory, offset, buffer, 0, length);


            if (measureModeOrg)
                SetMeasureMode(true);// reset measurement mode to previous state
            return buffer;
        }

        public override int WriteMemoryRaw(byte[] buffer, int sourceOffset, int destinationOffset, int length, CancellationToken cancellationToken, IProgress<int> progress)
        {
            bool measureModeOrg = MeasureMode; // save current state

            if (measureModeOrg)
                SetMeasureMode(false); //disable measurement to set calibration

            DateTime t0 = System.DateTime.Now;

            //write toolmemory that has been stored
            Monitor.Enter(this);
            // Stages length bytes from buffer, starting at sourceOffset, at device offsets
            // starting at destinationOffset. For example, sourceOffset 10, destinationOffset 0 and
            // length 4 copy buffer[10..13] to offsets 0..3. Offsets are cast to short, so they
            // must stay below 32768.
            for (int i = destinationOffset; i < (destinationOffset + length); i++)
            {
                SetByte((short)i, buffer[sourceOffset + i - destinationOffset]);
            }
            Monitor.Exit(this);

            byte[] counterbuffer = new byte[4];
            // The counter comes from bytes 152 to 155 of buffer itself, whatever sourceOffset is,
            // so buffer needs at least 156 bytes. The bytes are reversed before BitConverter, so
            // on a little-endian host they are read big-endian: 00 00 01 02 gives 258.
            Buffer.BlockCopy(buffer, 152, counterbuffer, 0, 4);
            Array.Reverse(counterbuffer);
            var counter_int32 = BitConverter.ToInt32(counterbuffer, 0);
            Monitor.Enter(this);
            // The counter is sent with its own call before WriteToolMemory sends the staged bytes.
            short counterResult = TMA_SetCounter(counter_int32);
            Monitor.Exit(this);

            ThrowCommExceptionIfError(counterResult);

            //Write tool memory
            Monitor.Enter(this);
            short Result = WriteToolMemory();
            Monitor.Exit(this);

            ThrowCommExceptionIfError(Result);

            LogCommunicationData(buffer, sourceOffset, Result, true);

            m_Logger.Log(LogLevel.Debug, $"{Result} bytes written. (Duration: {(DateTime.Now.Subtract(t0)).TotalMilliseconds} ms)");

            if (measureModeOrg)
                SetMeasureMode(true);// reset measurement mode to previous state
            // Returns the native write result, which is also logged as the number of bytes
            // written.
            return Result;

        }

        internal override void CheckCRCs(byte[] buffer)
        {
        }

        internal override void SetCRCs(ref byte[] buffer)
        {
        }

        /// <summary>
        /// Applies the value immediately with TMA_SetPWM, and also stores it as a short at offset
        /// 140, which WriteToolMemory then writes to the tool.
        /// </summary>
        public override void WriteRawAmplificationValue(int value)
        {
            bool measureModeOrg = MeasureMode; // save current state

            if (measureModeOrg)
                SetMeasureMode(false); //disable measurement to set calibration

            DateTime t0 = System.DateTime.Now;

            //Write TMA_SetPWM
            Monitor.Enter(this);
            short Result = TMA_SetPWM((ushort)(value));
            Monitor.Exit(this);

            ThrowCommExceptionIfError(Result);

            //Set FineGain in ToolMemory
            Monitor.Enter(this);
            SetShort(140, (short)(value));
            Result = WriteToolMemory();
            Monitor.Exit(this);

            ThrowCommExceptionIfError(Result);

            m_Logger.Log(LogLevel.Debug, $"{nameof(WriteRawAmplificationValue)}(): New Value {value} set. (Duration: {(DateTime.Now.Subtract(t0)).TotalMilliseconds} ms)");

            if (measureModeOrg)
                SetMeasureMode(true);// reset measurement mode to previous state
        }

        /// <summary>
        /// Stores a float at offset 148, which is the gain adjustment the measurement handler
        /// multiplies into its scale.
        /// </summary>
        public void WriteGainAdjustmentValue(float value)
        {
            bool measureModeOrg = MeasureMode; // save current state

            if (measureModeOrg)
                SetMeasureMode(false); //disable measurement to set calibration

            DateTime t0 = DateTime.Now;

            //Set fGain adjustment value
            Monitor.Enter(this);
            SetFloat(148, value);
            short Result = WriteToolMemory();
            Monitor.Exit(this);

            ThrowCommExceptionIfError(Result);

            m_Logger.Log(LogLevel.Debug, $"{nameof(WriteGainAdjustmentValue)}(): New Value {value} set. (Duration: {(DateTime.Now.Subtract(t0)).TotalMilliseconds} ms)");

            if (measureModeOrg)
                SetMeasureMode(true);// reset measurement mode to previous state
        }




        public override void WriteOffsetValue(int value)
        {
            bool measureModeOrg = MeasureMode; // save current state

            if (measureModeOrg)
                SetMeasureMode(false); //disable measurement to set calibration

            DateTime t0 = System.DateTime.Now;

            //Write Offset
            Monitor.Enter(this);
            // Offset 138 holds the value the handler reads as SoftOffset.
            SetShort(138, (short)value);
            short Result = WriteToolMemory();
            Monitor.Exit(this);

            ThrowCommExceptionIfError(Result);

            m_Logger.Log(LogLevel.Debug, $"{nameof(WriteOffsetValue)}(): New Value {value} set. (Duration: {(DateTime.Now.Subtract(t0)).TotalMilliseconds} ms)");

            if (measureModeOrg)
                SetMeasureMode(true);// reset measurement mode to previous state
        }



        public override void WriteShuntValue(int value)
        {
            bool measureModeOrg = MeasureMode; // save current state

            if (measureModeOrg)
                SetMeasureMode(false); //disable measurement to set calibration

            DateTime t0 = System.DateTime.Now;

            //Write Shunt
            Monitor.Enter(this);
            // Offset 136 holds the value the handler reads as FineGain.
            SetShort(136, (short)value);
            short Result = WriteToolMemory();
            Monitor.Exit(this);

            ThrowCommExceptionIfError(Result);

            m_Logger.Log(LogLevel.Debug, $"{nameof(WriteShuntValue)}(): New Value {value} set. (Duration: {(DateTime.Now.Subtract(t0)).TotalMilliseconds} ms)");

            if (measureModeOrg)
                SetMeasureMode(true);// reset measurement mode to previous state
        }




        /// <summary>
        /// Negative results count as errors, while zero and positive values pass. The message
        /// includes both the native error code and the Win32 error saved by the failed SetLastError
        /// import. For example, Win32 error 5 shows as 0x00000005 followed by its system text.
        /// TMA_GetLastError is imported without SetLastError, so calling it first leaves that saved
        /// value intact.
        /// </summary>
        private void ThrowCommExceptionIfError(short result)
        {
            if (result < 0)
            {
                short tmaError = TMA_GetLastError();
                int win32Error = Marshal.GetLastWin32Error();
                string win32Message = win32Error == 0 ? "" : Environment.NewLine + new Win32Exception(win32Error).Message;

                throw new TransducerCommunicationException($"LiveWire Communication Error {result}!{Environment.NewLine}WinError = 0x{win32Error:X8}, TmaError = {tmaError}{win32Message}");
            }
        }

        /// <summary>
        /// Raised on the timer's thread-pool thread, not on the caller's thread, so handlers that
        /// touch a UI must marshal to it themselves.
        /// </summary>
        public override event MeasurementDataReceivedEventHandler MeasurementDataReceived;

        private void MeasureTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The timer is switched off first so a slow native call cannot overlap the next
                // tick. Re-enabling it later restarts the countdown, so the real period is the
                // interval plus the handler time.
                m_MeasureTimer.Enabled = false;

                DateTime t0 = System.DateTime.Now;

                // Get Measurement Value and report it
                Monitor.Enter(this);
                UInt16 measurement = TMA_GetMw();
                // Read within the same hold of the lock as TMA_GetMw, so the code belongs to that
                // call. Only a negative code throws, and the catch below logs it as a warning.
                short result = TMA_GetLastError();
                Monitor.Exit(this);

                m_Logger.Log(LogLevel.Debug, $"New Measure Value: {measurement} (Measurement took {(DateTime.Now.Subtract(t0)).TotalMilliseconds} ms)");
                ThrowCommExceptionIfError(result);


                float measuredPercent = 0;
                short SoftOffset = 512;                         //default value sw_offset
                short FineGain = 130;                           //default value min_stiffness
                float GainAdjustement = 1;                   //default value fine_gain_adjustment 

                // Raw mode skips the memory reads and scales with the defaults above.
                if (!m_RawDataMeasureMode)
                {
                    Monitor.Enter(this);
                    SoftOffset = GetShort(138);        // read sw_offset
                    FineGain = GetShort(136);          // read min_stiffness
                    GainAdjustement = GetFloat(148);   // read fine gain
                    Monitor.Exit(this);
                }

                // With the defaults, GainFactor = -(512 - 130) * 1 = -382 and StiffnessFactor =
                // 100 / -382. A raw 512 then gives 0 %, 130 gives 100 % and 321 gives 50 %.
                float GainFactor = (-1) * (SoftOffset - FineGain) * GainAdjustement;

                float StiffnessFactor = 1 / GainFactor * 100;

                measuredPercent = (measurement - SoftOffset) * StiffnessFactor;

                // If SoftOffset equals FineGain, or the adjustment is 0, the factor is infinite
                // and the result is infinite or NaN. In that case it is replaced by 166.
                if (float.IsPositiveInfinity(measuredPercent) || float.IsNegativeInfinity(measuredPercent) || float.IsNaN(measuredPercent))
                {
                    measuredPercent = 166.0f; //Set to maximum if signal value is out of range    
                }

                    List<MeasurementDataReceivedEventArgs.Measurement> endResult = new ();

                // Each tick produces one measurement. TorqueVolt is the percentage divided by 20,
                // so 100 % gives 5.
                MeasurementDataReceivedEventArgs.Measurement elem = new()
                {
                    TorqueDigits = measurement,
                    TorquePercent = measuredPercent,
                    TorqueVolt = measuredPercent / 20f,
                    ShuntSignalEnabled = m_ShuntEnabled
                };

                endResult.Add(elem);

                // Calculate and fire event
                MeasurementDataReceived?.Invoke(this, new MeasurementDataReceivedEventArgs(endResult));
            }
            catch (Exception ex)
            {
                m_Logger.Log(LogLevel.Warning, ex.ToString());
            }
            finally
            {
                // Re-enabled only if measure mode is still on, so a SetMeasureMode(false) during a
                // tick is respected. This runs after an exception as well.
                if (m_MeasureMode) m_MeasureTimer.Enabled = true;
            }
        }
    }
}
