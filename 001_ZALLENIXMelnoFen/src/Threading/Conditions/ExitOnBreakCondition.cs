/*
 * Exit condition for code EXIT_ON_BREAK (9, id 19), whose ToString wraps the base exit text.
 */
namespace ZALLENIX.MelnoFen.Threading.Conditions
{
    public class ExitOnBreakCondition : DefaultExitCondition
    {
        public ExitOnBreakCondition() : base(EExitCode.EXIT_ON_BREAK)
        {
        }

        public override string ToString()
        {
            return "Exit on Break / " + base.ToString() + " /";
        }
    }
}
