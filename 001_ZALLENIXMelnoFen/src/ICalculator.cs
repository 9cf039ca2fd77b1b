/*
 * Contract that maps one input string to one output string through Calculate.
 */
namespace ZALLENIX.MelnoFen
{
    public interface ICalculator
    {
        string Calculate(string input);
    }
}
