using System;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Linq;
using Microsoft.VisualBasic;

namespace ZALLENIX.MelnoFen
{
    public static class Allgemein
    {
        /// <summary>
        /// Erzeugt einen absoluten Zeitstamp für Oracle von einem gegeben ZeitDatum
        /// </summary>
        /// <param name="time">ZeitDatum</param>
        /// <returns>Zeitstamp für Oracle</returns>
        [DebuggerStepThrough()]
        public static string OraZeitStr(System.DateTime time)
        {
            // The value is formatted as day.month.year with 24-hour time, and the format mask must
            // keep the same field order. A different order would parse, but the fields would be
            // swapped.
            return "TO_DATE('" + time.ToString("dd.MM.yyyy HH:mm:ss") + "', 'DD.MM.YYYY, HH24:MI:SS')";
        }

        /// <summary>
        /// Erzeugt einen absoluten Zeitstamp für die SQL-DB von einem gegeben ZeitDatum
        /// </summary>
        /// <param name="time">ZeitDatum</param>
        /// <returns>Zeitstamp für SQL-Datenbanken</returns>
        [DebuggerStepThrough()]
        public static string SQLZeitStr(System.DateTime time)
        {
            // Style 120 expects yyyy-mm-dd hh:mi:ss, which is exactly the format string used here.
            // Seconds are kept and fractions of a second are dropped.
            return "CONVERT(DATETIME, '" + time.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)";
        }

        /// <summary>
        /// Gibt Daten in einem HEX-Fenster aus.
        /// </summary>
        /// <param name="input">zu dumpende Daten in einem String-Wrapper</param>
        /// <param name="lineHeader">Header für jede Zeile</param>
        /// <param name="noOffset">nicht die Offsetadresse ausgeben</param>
        /// <param name="enc">der Character-Encoder (ASCII)</param>
        /// <returns>Über mehrere Zeilen strukturierter HEX-Dump für String-Daten</returns>
        [DebuggerStepThrough()]
        public static string HexString(ref string input, [Optional, DefaultParameterValue("")] ref string lineHeader, [Optional, DefaultParameterValue(false)] ref bool noOffset, Encoding enc = null)
        {
            // If no encoding is given, ASCII is used, so characters outside ASCII become '?'
            // before the dump.
            if (enc == null)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(input);
                return HexString(ref bytes, ref lineHeader, ref noOffset);
            }
            else
            {
                byte[] bytes = enc.GetBytes(input);
                return HexString(ref bytes, ref lineHeader, ref noOffset);
            }

        }

        /// <summary>
        /// Gibt Daten in einem HEX-Fenster aus.
        /// </summary>
        /// <param name="byteArray">zu dumpende Daten</param>
        /// <param name="lineHeader">Header für jede Zeile</param>
        /// <param name="noOffset">nicht die Offsetadresse ausgeben</param>
        /// <returns>Über mehrere Zeilen strukturierter HEX-Dump für String-Daten</returns>
        [DebuggerStepThrough()]
        public static string HexString(ref byte[] byteArray, [Optional, DefaultParameterValue("")] ref string lineHeader, [Optional, DefaultParameterValue(false)] ref bool noOffset)
        {
            string result;
            // Each byte takes about four characters: three in the hex column and one in the text
            // column.
            StringBuilder sb = new StringBuilder(byteArray.Length * 4);
            try
            {
                if (byteArray.Length != 0)
                {
                    var j = 0;
                    // Only full 16-byte rows are written here. For example, 40 bytes give two full
                    // rows plus a remainder row of 8 bytes.
                    for (j = 0; j < (byteArray.Length / 16); j++)
                    {
                        if (noOffset)
                        {
                            sb.Append(lineHeader);
                        }
                        else
                        {
                            // The offset is shown as four hex digits and is cut to its last four
                            // digits, so it wraps after 0xFFFF.
                            sb.Append(lineHeader + Strings.Right("0000" + Conversion.Hex(j * 16), 4) + ": ");
                        }
                        // jede Zeile ausdrucken
                        sb.Append(BitConverter.ToString(byteArray, j * 16, 16).Replace("-", " "));
                        sb.Append("   " + GetEncodedAsciiString(byteArray, j * 16, 16) + Environment.NewLine);
                    }
                    // den Rest ausgeben
                    int r = byteArray.Length % 16;
                    if (r > 0)
                    {
                        if (noOffset)
                        {
                            sb.Append(lineHeader);
                        }
                        else
                        {
                            sb.Append(lineHeader + Strings.Right("0000" + Conversion.Hex(byteArray.Length / 16 * 16), 4) + ": ");
                        }
                        // j already equals Length/16 after the loop, so this starts right after
                        // the last full row.
                        sb.Append(BitConverter.ToString(byteArray, j * 16, r).Replace("-", " "));
                        // The missing hex cells are padded with three spaces each, so the text
                        // column lines up with the full rows.
                        for (var i = 1; i <= 16 - r; i++)
                        {
                            sb.Append("   ");
                        }
                        sb.Append("   " + GetEncodedAsciiString(byteArray, j * 16, r));
                    }
                    else
                    {
                        // When the length is an exact multiple of 16, this removes the trailing
                        // line break of the last full row.
                        sb.Length -= Environment.NewLine.Length;
                    }
                }
            }
            finally
            {
                result = sb.ToString();
            }
            return result;
        }

        /// <summary>
        /// Gibt Daten in einem HEX-Fenster aus.
        /// </summary>
        /// <param name="byteArray">zu dumpende Daten</param>
        /// <param name="offset">Startposition</param>
        /// <param name="length">Länge</param>
        /// <param name="lineHeader">Header für jede Zeile</param>
        /// <param name="noOffset">nicht die Offsetadresse ausgeben</param>
        /// <returns>Über mehrere Zeilen strukturierter HEX-Dump für String-Daten</returns>
        [DebuggerStepThrough()]
        public static string HexString(ref byte[] byteArray, int offset, int length, [Optional, DefaultParameterValue("")] ref string lineHeader, [Optional, DefaultParameterValue(false)] ref bool noOffset)
        {
            string result;
            StringBuilder sb = new StringBuilder(length * 4);
            try
            {
                // Zero or negative lengths return an empty string. The offset labels show absolute
                // positions, which include the offset.
                if (length > 0)
                {
                    var j = 0;
                    for (j = 0; j < (length / 16); j++)
                    {
                        if (noOffset)
                        {
                            sb.Append(lineHeader);
                        }
                        else
                        {
                            sb.Append(lineHeader + Strings.Right("0000" + Conversion.Hex(j * 16 + offset), 4) + ": ");
                        }
                        // jede Zeile ausdrucken
                        sb.Append(BitConverter.ToString(byteArray, j * 16 + offset, 16).Replace("-", " "));
                        sb.Append("   " + GetEncodedAsciiString(byteArray, j * 16 + offset, 16) + Environment.NewLine);
                    }
                    // den Rest ausgeben
                    int r = length % 16;
                    if (r > 0)
                    {
                        if (noOffset)
                        {
                            sb.Append(lineHeader);
                        }
                        else
                        {
                            sb.Append(lineHeader + Strings.Right("0000" + Conversion.Hex(length / 16 * 16 + offset), 4) + ": ");
                        }
                        sb.Append(BitConverter.ToString(byteArray, j * 16 + offset, r).Replace("-", " "));
                        for (var i = 1; i <= 16 - r; i++)
                        {
                            sb.Append("   ");
                        }
                        sb.Append("   " + GetEncodedAsciiString(byteArray, j * 16 + offset, r));
                    }
                    else
                    {
                        // This is the same trimming of the trailing line break as in the overload
                        // above.
                        sb.Length -= Environment.NewLine.Length;
                    }
                }
            }
            finally
            {
                result = sb.ToString();
            }
            return result;
        }

        /// <summary>
        /// Hüllt an String in einem "ANSI-Filter" ein, damit nur die Characters hinterher erhalten bleiben, die im ANSI-Zeichensatz enthalten sind.
        /// </summary>
        /// <param name="input">zu "filternde" Daten</param>
        /// <returns>gefilterter String</returns>
        [DebuggerStepThrough()]
        public static string AnzStr(ref string input)
        {
            char[] inp = input.ToCharArray();
            int i;
            for (i = 0; i <= inp.Length - 1; i++)
            {
                var a = Strings.Asc(inp[i]);
                // This keeps printable ASCII from 32 to 126 and everything above 159. Control
                // characters from 0 to 31 and 127 to 159 become '.'.
                if (a > 31 & a < 127 | a > 159)
                {
                }
                else
                {
                    inp[i] = '.';
                }
            }
            return new string(inp);
        }

        /// <summary>
        /// Hüllt an String in einem "Filter für Datei-/Ordner-Namen" ein.
        /// </summary>
        /// <param name="input">String, der gefiltert werden soll, damit man ihn als Datei-/Ordner-Namen verwenden kann</param>
        [DebuggerStepThrough()]
        public static string DateiStr(string input)
        {
            char[] inp = input.ToCharArray();
            int i;
            for (i = 0; i <= inp.Length - 1; i++)
            {
                var a = Strings.Asc(inp[i]);
                // Only 0-9, A-Z and a-z are kept. Every other character, including '.', becomes
                // '_', so any extension is replaced as well.
                if (a > 47 & a < 58 | a > 64 & a < 91 | a > 96 & a < 123)
                {
                }
                else
                {
                    inp[i] = '_';
                }
            }
            return new string(inp);
        }

        /// <summary>
        /// Gibt den String zurück bis text 0 enthalten ist (für C-Strings)
        /// </summary>
        /// <param name="input">zu filternder Buffer (C-String)</param>
        /// <returns>String bis zur ersten enthaltenen 0 im Buffer</returns>
        [DebuggerStepThrough()]
        public static string C_Str(string input)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder(input.Length);
            int a;
            bool ende = false;
            // Reading stops at the first unprintable character, not only at a 0, and that
            // character is dropped.
            while (i < input.Length & !ende)
            {
                a = Strings.Asc(input[i]);
                if (a > 31 & a < 127 | a > 159)
                {
                    sb.Append(input[i]);
                }
                else
                {
                    ende = true;
                }
                i += 1;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gibt den Anwendungspfad zurück
        /// </summary>
        /// <returns>aktueller Pfad der Exe-Datei, die gerade läuft</returns>
        [DebuggerStepThrough()]
        public static string AppPath()
        {
            string AppPath = string.Empty;
            if (Assembly.GetEntryAssembly() != null)
            {
                string location = Assembly.GetEntryAssembly().Location;
                // This cuts at the last backslash, so it only works with Windows-style paths. A
                // Location without a backslash throws.
                AppPath = location.Substring(0, location.LastIndexOf("\\"));
            }
            return AppPath;
        }

        private static string m_AppNameRes = "";

        /// <summary>
        /// This walks the call stack and takes the type of the first frame that comes from a
        /// different assembly than this one. It is used when there is no entry assembly.
        /// </summary>
        private static Assembly GetWebEntryAssembly()
        {
            var stackTrace = new StackTrace();
            var stackFrames = stackTrace.GetFrames();
            var callerType = stackFrames.FirstOrDefault(c => (Assembly.GetAssembly(c.GetMethod().DeclaringType).FullName ?? "") != (Assembly.GetExecutingAssembly().FullName ?? "")).GetMethod().DeclaringType;
            return Assembly.GetAssembly(callerType);
        }

        /// <summary>
        /// Gibt den Anwendungsnamen zurück
        /// </summary>
        /// <returns>der Anwendungsname der gerade laufenden Exe-Datei</returns>
        [DebuggerStepThrough()]
        public static string AppName()
        {
            // The name is looked up once and then cached. An empty ProductName is looked up again
            // on every call.
            if (string.IsNullOrEmpty(m_AppNameRes))
            {
                if (Assembly.GetEntryAssembly() == null)
                {
                    m_AppNameRes = FileVersionInfo.GetVersionInfo(GetWebEntryAssembly().Location).ProductName;
                }
                else
                {
                    m_AppNameRes = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductName;
                }
            }
            return m_AppNameRes;
        }

        /// <summary>
        /// Gibt den Anwendungsdatenpfad des angemeldeten Benutzers zurück
        /// </summary>
        /// <returns>der Anwendungsdatenpfad des angemeldeten Benutzers in dem "Company\AppName" enthalten ist.</returns>
        [DebuggerStepThrough()]
        public static string AppDataPathCurrentUser()
        {
            // The company comes from this library's own assembly, not from the application. If
            // that attribute is missing, an empty segment is left in the path.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCompanyAttribute>()?.Company + "\\" + AppName();
        }

        /// <summary>
        /// Gibt den Anwendungs-AllUsers-Datenpfad zurück
        /// </summary>
        /// <returns>der Anwendungsdatenpfad für alle Benutzer in dem "Company\AppName" enthalten ist.</returns>
        [DebuggerStepThrough()]
        public static string AppDataPathAllUsers()
        {
            // This uses CommonDocuments, not CommonApplicationData, as the shared folder for all
            // users.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCompanyAttribute>()?.Company + "\\" + AppName();
        }

        /// <summary>
        /// castet einen Bytebuffer in eine Struktur um
        /// </summary>
        /// <param name="abBuffer">zu castender Puffer</param>
        /// <param name="struct">Stukturname</param>
        /// <param name="iOffset">Position des Buffers ab der gecastet werden soll</param>
        /// <param name="iLen">Länge der Buffers ab iOffset</param>
        public static void CastToStruct(ref byte[] abBuffer, ref object @struct, int iOffset, int iLen)
        {
            IntPtr p;

            // iLen must cover at least the marshalled size of the structure's type. Otherwise
            // PtrToStructure reads past the copied bytes.
            p = Marshal.AllocHGlobal(iLen);
            Marshal.Copy(abBuffer, iOffset, p, iLen);

            // The type is taken from the object passed in, so @struct must not be null. The result
            // replaces the object passed by the caller.
            @struct = Marshal.PtrToStructure(p, @struct.GetType());
            Marshal.FreeHGlobal(p);
        }

        /// <summary>
        /// castet eine Struktur in einen Bytebuffer
        /// </summary>
        /// <param name="struct">zu castende Struktur</param>
        /// <param name="abBuffer">zu beschreibender Puffer</param>
        /// <param name="iOffset">Position in des Buffers</param>

        public static void CastToByteArray(ref object @struct, ref byte[] abBuffer, int iOffset)
        {
            IntPtr p;

            // The buffer from abBuffer at iOffset must hold SizeOf(@struct) bytes.
            p = Marshal.AllocHGlobal(Marshal.SizeOf(@struct));
            // Strukturinhalt in Speicher kopieren.
            Marshal.StructureToPtr(@struct, p, false);

            Marshal.Copy(p, abBuffer, iOffset, Marshal.SizeOf(@struct));
            // Speicher wieder freigeben
            Marshal.FreeHGlobal(p);
        }

        private static string GetEncodedAsciiString(byte[] byteArray, int startIndex, int length)
        {
            string rohStr = Encoding.ASCII.GetString(byteArray, startIndex, length);
            return AnzStr(ref rohStr);
        }

        /// <summary>
        /// Tauscht die Bytes in einem Puffer um (z.b für EndianTausch)
        /// </summary>
        /// <param name="byteArray">der zu tauschende Daten</param>
        /// <param name="offset">Position von der getauscht werden soll</param>
        /// <param name="count">Anzahl der Bytes, die getauscht werden sollen</param>
        /// <param name="size">Anzahl an Bytes, die immer getauscht werden sollen.</param>
        [DebuggerStepThrough()]
        public static void ByteSwap(ref byte[] byteArray, int offset, int count, int size)
        {
            int i, j;
            // Each of the count blocks of size bytes is reversed in place. For example, size 4
            // turns 01 02 03 04 into 04 03 02 01.
            byte[] tmp = new byte[size];
            for (i = 0; i <= count - 1; i++)
            {
                for (j = 0; j <= size - 1; j++)
                    tmp[j] = byteArray[offset + j + i * size];
                for (j = 0; j <= size - 1; j++)
                    byteArray[offset + j + i * size] = tmp[size - 1 - j];
            }
        }
    }
}
