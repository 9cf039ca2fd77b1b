/*
 * Converts between a byte image of tool memory and a dictionary of typed fields keyed by ValueID,
 * using each DataFieldDefinition's address, type and length. Deserialize decodes every definition
 * from the image. Serialize writes only the supplied values into an existing buffer in place and
 * leaves all other bytes as they were. Multi-byte numbers are big-endian unless the type name ends
 * in LE, and the private getters and setters do the byte ordering in both directions. A definition
 * that reaches past the buffer makes the indexer or Array.Copy throw.
 */
using System.Globalization;
using System.Text;
using TransducerLib.Models;

namespace TransducerLib;

internal static class ToolMemoryByteArraySerializer
{
    /// <summary>
    /// Any definition with a missing or zero DataLength stops the whole read with an
    /// ArgumentException. Fixed-width types read their natural width (Int24 three bytes, UInt32
    /// four) whatever the length says; only Raw and String use it. Two definitions with the same
    /// ValueID make Dictionary.Add throw.
    /// </summary>
    internal static Dictionary<int, ToolMemoryField> Deserialize(List<DataFieldDefinition> definitions, byte[] rawToolMemory)
    {
        Dictionary<int, ToolMemoryField> values = new Dictionary<int, ToolMemoryField>();

        foreach (var definition in definitions)
        {
            object val;
            if ((definition.DataLength ?? 0) > 0)
            {
                switch (definition.DataType)
                {
                    case TrdMemoryDataType.Float: val = GetFloat(definition.MemoryAddress, rawToolMemory); break;
                    case TrdMemoryDataType.Int16: val = GetInt16(definition.MemoryAddress, rawToolMemory); break;
                    case TrdMemoryDataType.Int24: val = GetInt24(definition.MemoryAddress, rawToolMemory); break;
                    case TrdMemoryDataType.Raw:
                    {
                        var length = definition.DataLength.Value;
                        byte[] raw = new byte[length];

                        Array.Copy(rawToolMemory, definition.MemoryAddress, raw, 0, length);

                        val = raw;
                        break;
                    }
                    case TrdMemoryDataType.String: val = GetString(definition.MemoryAddress, definition.DataLength.Value, rawToolMemory); break;
                    case TrdMemoryDataType.UInt8: val = GetUInt8(definition.MemoryAddress, rawToolMemory); break;
                    case TrdMemoryDataType.UInt16: val = GetUInt16(definition.MemoryAddress, rawToolMemory); break;
                    case TrdMemoryDataType.UInt32: val = GetUInt32(definition.MemoryAddress, rawToolMemory); break;
                    // The value is stored as big-endian seconds since the Unix epoch, so 86400
                    // reads as one day after it. The DateTime has Kind Unspecified, so no
                    // time-zone conversion is applied.
                    case TrdMemoryDataType.UnixDateTime:
                    {
                        var intVal = GetUInt32(definition.MemoryAddress, rawToolMemory);
                        DateTime date = new DateTime(1970, 1, 1);
                        date = date.AddSeconds(intVal);

                        val = date;
                        break;
                    }
                    // LE types pass swap false, so the low byte comes first.
                    case TrdMemoryDataType.UInt32LE:
                        val = GetUInt32(definition.MemoryAddress, rawToolMemory, false);
                        break;
                    case TrdMemoryDataType.UInt16LE:
                        val = GetUInt16(definition.MemoryAddress, rawToolMemory, false);
                        break;
                    default:
                        throw new NotImplementedException($"DataType {definition.DataType} for ValueID {definition.ValueID} ({definition.ValueName}) not implemented!");
                }

                ToolMemoryField newVal = new ToolMemoryField(val, definition.ValueName);

                values.Add(definition.ValueID, newVal);
            }
            else
                throw new ArgumentException($"Cannot deserialize ValueID {definition.ValueID} ({definition.ValueName})! DataLength = 0!");
        }

        return values;
    }

    /// <summary>
    /// For each entry in writeValues, the first definition with the same ValueID decides the
    /// address and encoding. Keys with no matching definition are skipped silently and not counted.
    /// The return value is therefore the number of matched entries, not bytes.
    /// </summary>
    internal static int Serialize(List<DataFieldDefinition> definitions, Dictionary<int, ToolMemoryField> writeValues, ref byte[] buffer)
    {
        int ret = 0;
        foreach (var writeVal in writeValues)
        {
            foreach (var definition in definitions)
            {
                if (definition.ValueID == writeVal.Key)
                {
                    switch (definition.DataType)
                    {
                        // A null value passes CheckType, and Convert turns null into 0, so a
                        // numeric field given null is written as zero.
                        case TrdMemoryDataType.Float:
                            CheckType(writeVal.Value.Value, typeof(float));
                            SetFloat(definition.MemoryAddress, Convert.ToSingle(writeVal.Value.Value, CultureInfo.InvariantCulture), ref buffer); break;
                        case TrdMemoryDataType.Int16:
                            CheckType(writeVal.Value.Value, typeof(Int16));
                            SetInt16(definition.MemoryAddress, Convert.ToInt16(writeVal.Value.Value), ref buffer); break;
                        case TrdMemoryDataType.Int24:
                            // Int24 takes an Int32, and SetInt24 keeps only its low 24 bits, so
                            // values outside -8388608..8388607 are cut.
                            CheckType(writeVal.Value.Value, typeof(Int32));
                            SetInt24(definition.MemoryAddress, Convert.ToInt32(writeVal.Value.Value), ref buffer); break;
                        case TrdMemoryDataType.Raw:
                            // A null value or a definition without DataLength writes nothing, yet
                            // still counts toward the return value, because ret is increased after
                            // the switch.
                            if (writeVal.Value.Value != null && definition.DataLength != null)
                            {
                                CheckType(writeVal.Value.Value, typeof(byte[]));
                                Array.Copy((byte[])writeVal.Value.Value, 0, buffer, definition.MemoryAddress, (int)definition.DataLength);
                            }
                            break;
                        case TrdMemoryDataType.String:
                            if (writeVal.Value.Value != null && definition.DataLength != null)
                            {
                                // DBNull clears the field: the empty string is padded to all NULs
                                // over DataLength.
                                if (writeVal.Value.Value != DBNull.Value)
                                {
                                    CheckType(writeVal.Value.Value, typeof(string));
                                    SetString(definition.MemoryAddress, (int)definition.DataLength, (string)writeVal.Value.Value, ref buffer);
                                }
                                else
                                    SetString(definition.MemoryAddress, (int)definition.DataLength, "", ref buffer);
                            }
                            break;
                        case TrdMemoryDataType.UInt8:
                            CheckType(writeVal.Value.Value, typeof(byte));
                            SetUInt8(definition.MemoryAddress, Convert.ToByte(writeVal.Value.Value), ref buffer); break;
                        case TrdMemoryDataType.UInt16:
                            CheckType(writeVal.Value.Value, typeof(UInt16));
                            SetUInt16(definition.MemoryAddress, Convert.ToUInt16(writeVal.Value.Value), ref buffer); break;
                        case TrdMemoryDataType.UInt16LE:
                            CheckType(writeVal.Value.Value, typeof(UInt16));
                            SetUInt16(definition.MemoryAddress, Convert.ToUInt16(writeVal.Value.Value), ref buffer, false); break;
                        case TrdMemoryDataType.UInt32:
                            CheckType(writeVal.Value.Value, typeof(UInt32));
                            SetUInt32(definition.MemoryAddress, Convert.ToUInt32(writeVal.Value.Value), ref buffer); break;
                        case TrdMemoryDataType.UInt32LE:
                            CheckType(writeVal.Value.Value, typeof(UInt32));
                            SetUInt32(definition.MemoryAddress, Convert.ToUInt32(writeVal.Value.Value), ref buffer, false); break;
                        case TrdMemoryDataType.UnixDateTime:
                            CheckType(writeVal.Value.Value, typeof(DateTime));
                            // Convert.ToUInt32 rounds fractional seconds to the nearest whole
                            // (ties to even). It throws OverflowException for dates before the
                            // epoch or beyond the uint range. The result is written big-endian.
                            uint val = Convert.ToUInt32(Convert.ToDateTime(writeVal.Value.Value).Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
                            SetUInt32(definition.MemoryAddress, val, ref buffer); break;
                        default:
                            throw new NotImplementedException($"DataType {definition.DataType} for ValueID {definition.ValueID} ({definition.ValueName}) not implemented!");
                    }
                    
                    ret++;
                    // Only the first matching definition is used; later definitions with the same
                    // ValueID are never written.
                    break;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Requires the exact runtime type, with no widening: an int passed for a UInt16 field throws
    /// even if it fits. null passes.
    /// </summary>
    private static void CheckType(object o, Type type)
    {
        if (o?.GetType() != type && o != null)
            throw new ArgumentException($"Data {o} needs to be passed as {type} instead of {o.GetType()}!");
    }

    /// <summary>
    /// BitConverter reads host byte order. Reversing the four stored bytes first makes a big-endian
    /// value come out right on a little-endian host.
    /// </summary>
    private static float GetFloat(int offset, byte[] buffer)
    {
        byte[] tmp = new byte[4];
        tmp[0] = buffer[(3 + offset)];
        tmp[1] = buffer[(2 + offset)];
        tmp[2] = buffer[(1 + offset)];
        tmp[3] = buffer[(0 + offset)];
        return BitConverter.ToSingle(tmp, 0);
    }

    /// <summary>
    /// Mirror of GetFloat: the host-order bytes from BitConverter are written in reverse, so a
    /// little-endian host stores them big-endian.
    /// </summary>
    private static void SetFloat(int offset, float value, ref byte[] buffer)
    {
        var tmp = BitConverter.GetBytes(value);
        var j = tmp.Length - 1;
        for (int i = 0; i < tmp.Length; i++)
            buffer[i + offset] = tmp[j--];
    }

    /// <summary>
    /// Reads big-endian, and the cast to short restores the sign; for example, bytes FF FE give -2.
    /// </summary>
    private static short GetInt16(int offset, byte[] buffer)
    {
        return (short)((buffer[(0 + offset)] << 8) | buffer[(1 + offset)]);
    }

    /// <summary>
    /// Uses the same reversal as SetFloat, so on a little-endian host the value is stored
    /// big-endian.
    /// </summary>
    internal static void SetInt16(int offset, short value, ref byte[] buffer)
    {
        var tmp = BitConverter.GetBytes(value);
        var j = tmp.Length - 1;
        for (int i = 0; i < tmp.Length; i++)
            buffer[i + offset] = tmp[j--];
    }

    /// <summary>
    /// Only the low 8 bits of value are kept, so 0x1FF is stored as 0xFF.
    /// </summary>
    private static void SetUInt8(int offset, int value, ref byte[] buffer)
    {
        buffer[offset] = (byte)(value & 0xFF);
    }

    private static byte GetUInt8(int offset, byte[] buffer)
    {
        return buffer[offset];
    }

    /// <summary>
    /// swap true, the default, means big-endian: the byte at offset is the high byte. Bytes 12 34
    /// read as 0x1234 by default and 0x3412 with swap false.
    /// </summary>
    internal static UInt16 GetUInt16(int offset, byte[] buffer, bool swap = true)
    {
        UInt16 highByte = buffer[swap? offset : (1 + offset)];
        UInt16 lowByte = buffer[swap?(1 + offset) : offset];

        highByte = Convert.ToUInt16(highByte << 8);
        return Convert.ToUInt16(highByte | lowByte);
    }

    /// <summary>
    /// Uses the same swap rule as GetUInt16, so a value written here reads back unchanged with the
    /// same flag.
    /// </summary>
    internal static void SetUInt16(int offset, UInt16 value, ref byte[] buffer, bool swap = true)
    {
        buffer[swap ? offset : (1 + offset)] = (byte)(value >> 8);
        buffer[swap ? (1 + offset) : offset] = (byte)(value & 0xFF);
    }

    /// <summary>
    /// Reads a big-endian 24-bit signed value; casting the first byte to sbyte sign-extends it. For
    /// bytes FF FF FE, -1 &lt;&lt; 16 is 0xFFFF0000, and ORing in 0xFF00 and 0xFE gives -2.
    /// </summary>
    private static int GetInt24(int offset, byte[] buffer)
    {
        return ((sbyte)buffer[(0 + offset)] << 16) | (buffer[(1 + offset)] << 8) | buffer[(2 + offset)];
    }

    /// <summary>
    /// Writes the low 24 bits big-endian with the sign in bit 23, so -2 becomes FF FF FE and
    /// GetInt24 reads it back as -2.
    /// </summary>
    internal static void SetInt24(int offset, int value, ref byte[] buffer)
    {
        buffer[offset] = (byte)((value >> 16) & 0xFF);
        buffer[(1 + offset)] = (byte)((value >> 8) & 0xFF);
        buffer[(2 + offset)] = (byte)(value & 0xFF);
    }

    /// <summary>
    /// Uses the same swap rule as GetUInt16: bytes 01 02 03 04 give 0x01020304 by default and
    /// 0x04030201 with swap false.
    /// </summary>
    private static UInt32 GetUInt32(int offset, byte[] buffer, bool swap = true)
    {
        UInt32 byte3 = buffer[swap ? offset : (3 + offset)];
        UInt32 byte2 = buffer[swap ? (1 + offset) : (2 + offset)];
        UInt32 byte1 = buffer[swap ? (2 + offset) : (1 + offset)];
        UInt32 byte0 = buffer[swap ? (3 + offset) : offset];

        byte3 = byte3 << 24;
        byte2 = byte2 << 16;
        byte1 = byte1 << 8;

        return byte3 | byte2 | byte1 | byte0;
    }

    /// <summary>
    /// Mirror of GetUInt32 with the same swap meaning.
    /// </summary>
    private static void SetUInt32(int offset, UInt32 value, ref byte[] buffer, bool swap = true)
    {
        buffer[swap ? offset : (3 + offset)] = (byte)((value >> 24));
        buffer[swap ? (1 + offset) : (2 + offset)] = (byte)((value >> 16) & 0xFF);
        buffer[swap ? (2 + offset) : (1 + offset)] = (byte)((value >> 8) & 0xFF);
        buffer[swap ? (3 + offset) : offset] = (byte)(value & 0xFF);
    }

    /// <summary>
    /// ASCII decoding turns bytes above 0x7F into '?'.
    /// </summary>
    private static string GetString(int offset, int length, byte[] buffer)
    {
        // NULs are trimmed first, then whitespace. Padding is removed, and so are leading and
        // trailing spaces.
        return Encoding.ASCII.GetString(buffer, offset, length).Trim('\0').Trim();
    }

    /// <summary>
    /// Pads value with NULs up to length, then copies exactly length bytes, so a longer string is
    /// cut at length. ASCII writes '?' for non-ASCII characters. Because it uses one byte per
    /// character, tmp is never shorter than length.
    /// </summary>
    private static void SetString(int offset, int length, string value, ref byte[] buffer)
    {
        while (value.Length < length)
            value += '\0';

        var tmp = Encoding.ASCII.GetBytes(value);
        Array.Copy(tmp, 0, buffer, offset, length);
    }
}
