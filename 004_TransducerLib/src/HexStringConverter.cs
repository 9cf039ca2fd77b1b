using ZALLENIX.MelnoFen;

namespace TransducerLib;

/// <summary>
/// The hex dump of communication data, made by the hex dump of ZALLENIX.MelnoFen.
/// </summary>
internal static class HexStringConverter
{
    public static string Dump(byte[] data, int length, int bytesPerLine, bool noOffset, bool withAscii, bool upperCase)
    {
        var lineHeader = "";
        return Allgemein.HexString(ref data, 0, length, ref lineHeader, ref noOffset);
    }
}
