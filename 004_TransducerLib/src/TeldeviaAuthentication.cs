/*
 * Turns a login key into a response: the key modulo 4 picks one of four transforms, whose result
 * is XORed with a fixed key and then reduced by a fixed offset.
 */
namespace TransducerLib;

internal static class TeldeviaAuthentication
{
    private const ulong AUTH_KEY = 14906449837026721327UL;
    private const ulong OFFSET = 4711;

    private static readonly Func<ulong, ulong>[] m_Actions =
    [
        key => (key * 3) + key,
        key => (key * 11) ^ key,
        key => (key * 7) - key,
        key => (key * 13) * key
    ];

    internal static ulong CalculateAuthentication(ulong loginKey) => (m_Actions[loginKey % 4]((loginKey)) ^ AUTH_KEY) - OFFSET;
}
