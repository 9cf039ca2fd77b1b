/*
 * Simulates a transducer without hardware. Reads return a generated byte pattern and writes ignore
 * the data, but both loops log, pause and report progress the way a slow transfer would. The
 * shunt, measure-mode and CRC methods do nothing, and the serial port is created but never opened
 * here.
 */
using Microsoft.Extensions.Logging;
using System.IO.Ports;

namespace TransducerLib.Transducers
{
    public class DummyTransducer : TransducerBase
    {
        public DummyTransducer(ILogger log, bool logHexDumps) : base(log, logHexDumps)
        {
            m_SerialPort = new SerialPort();
        }

        public override void SetShuntSignal(bool value)
        {
        }

        public override void SetMeasureMode(bool value)
        {
        }

        public override void SetMeasureMode(bool value, bool rawDataMode)
        {
        }


        public override byte[] ReadMemoryRaw(int offset, int length, CancellationToken cancellationToken, IProgress<int> progress)
        {
            // Bytes not reached before a cancellation stay zero.
            byte[] buffer = new byte[length];

            m_Logger.Log(LogLevel.Debug, "Simulating to read data...");

            int lastProgress = 0;

            for (int i = 0; i < length; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    m_Logger.Log(LogLevel.Warning, "Read operation cancelled.");
                    break;
                }

                // The percentage is truncated. With length 1000, i = 10 gives 1 and i = 100 gives
                // 10. Each value is reported once, when it first differs from the last one.
                int currentProgress = (int)((float)i / (float)length * 100.0f);

                if (currentProgress != lastProgress)
                {
                    lastProgress = currentProgress;

                    // Only multiples of 10 sleep for 70 ms and log. A full run with length of at
                    // least 100 therefore pauses nine times (10 to 90). With length 3, the values
                    // 33 and 66 skip every multiple, so no pause happens.
                    if ((lastProgress % 10) == 0)
                    {
                        System.Threading.Thread.Sleep(70);
                        m_Logger.Log(LogLevel.Debug, $"{lastProgress} % done...");
                    }
                    progress.Report(lastProgress);
                }

                // Each byte holds its own index truncated to 8 bits, so the pattern repeats 0 to
                // 255, and offset has no effect on it.
                buffer[i] = (byte)i;
            }
            // 100 is reported even after a cancel. A zero length returns an empty array.
            progress.Report(100);
            m_Logger.Log(LogLevel.Debug, "Read complete...");

            return buffer;
        }

        public override int WriteMemoryRaw(byte[] buffer, int sourceOffset, int destinationOffset, int length, CancellationToken cancellationToken, IProgress<int> progress)
        {
            m_Logger.Log(LogLevel.Debug, "Simulating to write data...");
            int lastProgress = 0;
            int lastIndex = 0;
            for (int i = 0; i < length; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    m_Logger.Log(LogLevel.Warning, "Write operation cancelled.");
                    break;
                }

                int currentProgress = (int)((float)i / (float)length * 100.0f);

                if (currentProgress != lastProgress)
                {
                    lastProgress = currentProgress;

                    if ((lastProgress % 10) == 0)
                    {
                        System.Threading.Thread.Sleep(70);
                        m_Logger.Log(LogLevel.Debug, $"{lastProgress} % done...");
                    }
                    progress.Report(lastProgress);
                }

                lastIndex = i;
            }
            progress.Report(100);
            m_Logger.Log(LogLevel.Debug, "Write complete...");

            // Returns the last loop index reached. A full run gives length - 1, length 0 or 1
            // gives 0, and a cancel gives the index before the cancelled one. The buffer is never
            // read.
            return lastIndex;
        }

        internal override void SetCRCs(ref byte[] buffer)
        {
        }

        internal override void CheckCRCs(byte[] buffer)
        {
        }


    }
}
