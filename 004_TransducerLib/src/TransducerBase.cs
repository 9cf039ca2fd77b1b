/*
 * Provides the serial-port handling and tool-memory logic shared by transducer types. The raw
 * read/write, CRC and device-command members throw NotImplementedException until a subclass
 * overrides them. ReadMemory and WriteMemory share m_RawDataBuffer as a cached image of tool
 * memory. A read fills the image; a later write encodes only the given fields into it, restamps
 * the CRCs and sends the whole range back, so unchanged bytes keep their last-read contents. The
 * Async variants run the synchronous methods on the thread pool.
 */
using System.IO.Ports;
using Microsoft.Extensions.Logging;
using TransducerLib.Exceptions;
using TransducerLib.Models;

namespace TransducerLib;

public abstract class TransducerBase : ITransducerInterface, IToolMemoryInterface
{
    public delegate void MeasurementDataReceivedEventHandler(object sender, MeasurementDataReceivedEventArgs e);

    protected TransducerBase(ILogger log, bool logHexDumps)
    {
        m_Logger = log;

        LogCommunicationAsHexDump = logHexDumps;

        // The port is created unopened; CloseConnection checks IsOpen to decide whether it needs
        // closing.
        m_SerialPort = new SerialPort();
    }

    public virtual event MeasurementDataReceivedEventHandler? MeasurementDataReceived;

    public bool LogCommunicationAsHexDump { get; set; }

    public virtual byte[] ReadMemoryRaw(int offset, int length, CancellationToken cancellationToken, IProgress<int> progress) => throw new NotImplementedException();

    /// <summary>
    /// The token only stops a task that has not started yet. Once it runs, cancelling is up to the
    /// overridden ReadMemoryRaw, which receives the same token.
    /// </summary>
    public async Task<byte[]> ReadMemoryRawAsync(int offset, int length, CancellationToken cancellationToken, IProgress<int> percentDone) => 
        await Task.Run(() => ReadMemoryRaw(offset, length, cancellationToken, percentDone), cancellationToken);

    public virtual int WriteMemoryRaw(byte[] buffer, int sourceOffset, int destinationOffset, int length, CancellationToken cancellationToken, IProgress<int> progress) =>
        throw new NotImplementedException();

    public async Task<int> WriteMemoryRawAsync(byte[] buffer, int sourceOffset, int destinationOffset, int length, CancellationToken cancellationToken,
        IProgress<int> percentDone) =>
            await Task.Run(() => WriteMemoryRaw(buffer, sourceOffset, destinationOffset, length, cancellationToken, percentDone), cancellationToken);

    public async Task<Dictionary<int, ToolMemoryField>> ReadMemoryAsync(List<DataFieldDefinition> definitions, CancellationToken cancellationToken, IProgress<int> percentDone, bool throwExceptionOnCrcError) =>
        await Task.Run(() => ReadMemory(definitions, cancellationToken, percentDone, throwExceptionOnCrcError), cancellationToken);

    public async Task<int> WriteMemoryAsync(List<DataFieldDefinition> definitions, Dictionary<int, ToolMemoryField> writeValues, CancellationToken cancellationToken, IProgress<int> percentDone) =>
        await Task.Run(() => WriteMemory(definitions, writeValues, cancellationToken, percentDone), cancellationToken);

    /// <summary>
    /// Reads from address 0 up to the highest end address (MemoryAddress + DataLength), skipping
    /// definitions without a length. For example, fields at 0 with length 4 and at 10 with length
    /// 20 read 30 bytes. The bytes are cached before the CRC check, so even an image that fails the
    /// check becomes the base for WriteMemory.
    /// </summary>
    public virtual Dictionary<int, ToolMemoryField> ReadMemory(List<DataFieldDefinition> definitions, CancellationToken cancellationToken, IProgress<int> percentDone, bool throwExceptionOnCrcError)
    {
        int maxMemAddress = 0;
        
        foreach (var definition in definitions)
            if (definition.MemoryAddress + definition.DataLength > maxMemAddress && definition.DataLength != null)
                maxMemAddress = definition.MemoryAddress + (int)definition.DataLength;

        var buffer = ReadMemoryRaw(0, maxMemAddress, cancellationToken, percentDone);

        //Save to memory field:
        if (m_RawDataBuffer.Length < maxMemAddress)
            Array.Resize(ref m_RawDataBuffer, maxMemAddress);

        Array.Copy(buffer, m_RawDataBuffer, maxMemAddress);

        // On a CRC failure the data is still decoded and attached to the exception as
        // RecoveredData, so a caller that catches it keeps the values. Without
        // throwExceptionOnCrcError the warning is only logged and decoding goes ahead as usual.
        try
        {
            CheckCRCs(buffer);
        }
        catch (TransducerMemoryChecksumException e)
        {
            m_Logger.Log(LogLevel.Warning, e.ToString());

            e.RecoveredData = ToolMemoryByteArraySerializer.Deserialize(definitions, buffer);
            
            if (throwExceptionOnCrcError)
                throw; //throw after loading memory
        }

        return ToolMemoryByteArraySerializer.Deserialize(definitions, buffer);
    }

    /// <summary>
    /// Sizes the cache to the highest end address like ReadMemory, encodes writeValues into it,
    /// restamps the CRCs, then sends bytes 0 to bufferLen. CRCs must be set after serializing, or
    /// they would not cover the new values. Without a prior ReadMemory, the untouched bytes are
    /// whatever the cache holds, zeros at first. Returns the count of encoded fields.
    /// </summary>
    public virtual int WriteMemory(List<DataFieldDefinition> definitions, Dictionary<int, ToolMemoryField> writeValues, CancellationToken cancellationToken, IProgress<int> percentDone)
    {
        var bufferLen = 0;
        foreach (var definition in definitions)
            if (definition.MemoryAddress + definition.DataLength > bufferLen && definition.DataLength != null)
                bufferLen = definition.MemoryAddress + (int)definition.DataLength;

        if (m_RawDataBuffer.Length < bufferLen)
            Array.Resize(ref m_RawDataBuffer, bufferLen);

        var ret = ToolMemoryByteArraySerializer.Serialize(definitions, writeValues, ref m_RawDataBuffer);

        //set CRCs here
        SetCRCs(ref m_RawDataBuffer);

        WriteMemoryRaw(m_RawDataBuffer, 0, 0, bufferLen, cancellationToken, percentDone);

        return ret;
    }

    internal virtual void SetCRCs(ref byte[] buffer) => throw new NotImplementedException();

    internal virtual void CheckCRCs(byte[] buffer) => throw new NotImplementedException();

    /// <summary>
    /// Ranges and defaults for device settings; each is 0, and MeasureMode false, unless a subclass
    /// overrides it.
    /// </summary>
    public virtual int RawAmplificationMin { get; } = 0;
    public virtual int RawAmplificationMax { get; } = 0;
    public virtual int RawAmplificationDefault { get; } = 0;
    public virtual int OffsetMin { get; } = 0;
    public virtual int OffsetMax { get; } = 0;
    public virtual int OffsetDefault { get; } = 0;
    public virtual int GainMin { get; } = 0;
    public virtual int GainMax { get; } = 0;
    public virtual int GainDefault { get; } = 0;
    public virtual int ShuntMin { get; } = 0;
    public virtual int ShuntMax { get; } = 0;
    public virtual int ShuntDefault { get; } = 0;
    public virtual bool MeasureMode { get; } = false;

    protected const int READ_TIMEOUT = 3; //seconds
    protected const int RESPONSE_WAIT_TIME = 10; //ms
    /// <summary>
    /// Cached tool-memory image shared by ReadMemory and WriteMemory; it starts at 4096 bytes and
    /// only grows.
    /// </summary>
    protected byte[] m_RawDataBuffer = new byte[4096];
    protected ILogger m_Logger;
    protected SerialPort m_SerialPort;

    /// <summary>
    /// For each byte, XOR it into the running value, then rotate the 16 bits left by one. The shift
    /// pushes bit 15 into bit 16, and tmp++ puts it back into bit 0. Example: start 0x8001 with
    /// byte 0x01 gives 0x8000, shifted to 0x10000, then 0x0001. startVal lets a caller chain
    /// ranges; length 0 returns startVal.
    /// </summary>
    protected ushort CalculateCRC(ushort startVal, int offset, int length, byte[] buffer)
    {
        for (int i = offset; i < offset + length; i++)
        {
            var tmp = (startVal ^ buffer[i]) << 1;
            if (tmp > 0xFFFF)
                tmp++;

            startVal = (ushort)(tmp & 0xFFFF);
        }

        return startVal;
    }

    /// <summary>
    /// send picks the direction marker: &gt;&gt; for outgoing data, &lt;&lt; for incoming.
    /// </summary>
    protected void LogCommunicationData(byte[] data, int offset, int length, bool send)
    {
        // ReSharper disable once ConvertToConstant.Local
        var prefix = send ? ">>" : "<<";

        // Nothing is logged unless LogCommunicationAsHexDump is set. The dump shows length bytes
        // from offset.
        if (LogCommunicationAsHexDump)
        {
            m_Logger.Log(LogLevel.Debug, $"{prefix} {length} bytes:");
            m_Logger.Log(LogLevel.Debug, HexStringConverter.Dump(data.Skip(offset).ToArray(), length, 16, false, true, true));
        }
    }

    /// <summary>
    /// Logs text with the same direction marker; like the byte form, it writes only when
    /// LogCommunicationAsHexDump is set.
    /// </summary>
    protected void LogCommunicationData(string data, bool send)
    {
        // ReSharper disable once ConvertToConstant.Local
        var prefix = send ? ">>" : "<<";

        if (LogCommunicationAsHexDump)
            m_Logger.Log(LogLevel.Debug, prefix + " " + data);
    }

    /// <summary>
    /// Each device command throws NotImplementedException here, so a subclass that supports a
    /// command must override it.
    /// </summary>
    public virtual void SetShuntSignal(bool enable) => throw new NotImplementedException();
    public virtual void SetMeasureMode(bool enable) => throw new NotImplementedException();
    public virtual void SetMeasureMode(bool enable, bool rawDataMode) => throw new NotImplementedException();
    public virtual void WriteRawAmplificationValue(int value) => throw new NotImplementedException();
    public virtual void WriteOffsetValue(int value) => throw new NotImplementedException();
    public virtual void WriteGainValue(int value) => throw new NotImplementedException();
    public virtual void WriteShuntValue(int value) => throw new NotImplementedException();

    /// <summary>
    /// Closes only an open port, so a second call, or a call before opening, does nothing.
    /// </summary>
    public virtual void CloseConnection()
    {
        if (m_SerialPort.IsOpen)
        {
            m_SerialPort.Close();
            m_Logger.Log(LogLevel.Debug, m_SerialPort.PortName + " closed.");
        }
    }
}
