namespace ZALLENIX.MelnoFen
{
    /// <summary>
    /// The few Visual Basic string helpers that Allgemein uses.
    /// </summary>
    internal static class VbReplacement
    {
        /// <summary>
        /// The last n characters of s, or all of s if it is shorter.
        /// </summary>
        public static string Right(string s, int n) => s.Length <= n ? s : s.Substring(s.Length - n);

        public static string Hex(int v) => v.ToString("X");

        public static int Asc(char c) => c;
    }
}
