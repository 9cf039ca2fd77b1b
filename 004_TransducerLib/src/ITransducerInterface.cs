using System;
using System.Threading;
using System.Threading.Tasks;

namespace TransducerLib
{
    /// <summary>
    /// Bundles the functions that are necessary to read and write data from and to an production transducer
    /// </summary>
    public interface ITransducerInterface
    {
        /// <summary>
        /// On Torque EndMeasurement Data Received handler
        /// </summary>
        /// <remarks>
        /// Handle this event in your implementation to create and add these event handlers
        /// </remarks>
        event TransducerBase.MeasurementDataReceivedEventHandler MeasurementDataReceived;

        /// <summary>
        /// Gets memory content
        /// </summary>
        /// <param name="sourceOffset">Start address within the transducer </param>
        /// <param name="length">Number of bytes to read</param>
        /// <returns>Byte array conatining the read data</returns>
        byte[] ReadMemoryRaw(int sourceOffset, int length, CancellationToken cancellationToken, IProgress<int> progress);

        /// <summary>
        /// Gets memory content asynchronously
        /// </summary>
        /// <param name="sourceOffset">Start address within the transducer </param>
        /// <param name="length">Number of bytes to read</param>
        /// <returns>Byte array conatining the read data</returns>
        Task<byte[]> ReadMemoryRawAsync(int sourceOffset, int length, CancellationToken cancellationToken, IProgress<int> percentDone);

        /// <summary>
        /// Writes a byte array to the transducer
        /// </summary>
        /// <param name="buffer">Byte array containing the data to be written</param>
        /// <param name="length">Number of bytes to write</param>
        /// <param name="destinationOffset">Transducer address to start writing the data</param>
        /// <returns>Number of bytes written</returns>
        int WriteMemoryRaw(byte[] buffer, int sourceOffset, int destinationOffset, int length, CancellationToken cancellationToken, IProgress<int> progress);

        /// <summary>
        /// Writes a byte array to the transducer asynchronously
        /// </summary>
        /// <param name="buffer">Byte array containing the data to be written</param>
        /// <param name="length">Number of bytes to write</param>
        /// <param name="destinationOffset">Transducer address to start writing the data</param>
        /// <returns>Number of bytes written</returns>
        Task<int> WriteMemoryRawAsync(byte[] buffer, int sourceOffset, int destinationOffset, int length, CancellationToken cancellationToken, IProgress<int> percentDone);

        /// <summary>
        /// Closes the serialport or other communication interfaces 
        /// </summary>
        /// <remarks>Remember to call this function before exiting application</remarks>
        void CloseConnection();

        /// <summary>
        /// Writes raw amplification value to memory
        /// </summary>
        /// <param name="value">Amplification value to write</param>
        void WriteRawAmplificationValue(int value);

        /// <summary>
        /// Writes torque zero point to memory
        /// </summary>
        /// <param name="value">Offset value</param>
        void WriteOffsetValue(int value);

        /// <summary>
        /// Writes gain Factor to memory
        /// </summary>
        /// <param name="value">Gain value to write</param>
        void WriteGainValue(int value);

        /// <summary>
        /// Writes device specific shunt calibration value
        /// </summary>
        /// <param name="value">Shunt calibration value</param>
        void WriteShuntValue(int value);

        /// <summary>
        /// Controls transducer internal shunt signal generation
        /// </summary>
        /// <param name="enable">Enable/Disable</param>
        void SetShuntSignal(bool enable);

        /// <summary>
        /// Controls continous transmission of measurement values
        /// </summary>
        /// <param name="enable">Enable/Disable</param>
        void SetMeasureMode(bool enable, bool rawDataMode);
    }
}
