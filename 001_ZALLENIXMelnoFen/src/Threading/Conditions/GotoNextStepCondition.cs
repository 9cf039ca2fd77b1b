/*
 * Condition with id GOTO_CONDITION, shared as Condition.DefGotoNextStep; ToString prefixes "Goto
 * Next, ".
 */
namespace ZALLENIX.MelnoFen.Threading.Conditions
{
    public class GotoNextStepCondition : Condition
    {
        public GotoNextStepCondition() : base(EConditionType.GOTO_CONDITION)
        {
        }

        public override string ToString()
        {
            return "Goto Next, " + base.ToString();
        }
    }
}
