/*
 * Internal condition with id TIMEOUT_CONDITION, exposed as the shared Condition.DefTimeout
 * instance.
 */
namespace ZALLENIX.MelnoFen.Threading.Conditions
{
    internal class TimeoutCondition : Condition
    {
        public TimeoutCondition() : base(EConditionType.TIMEOUT_CONDITION)
        {
        }

        public override string ToString()
        {
            return "Timeout " + base.ToString();
        }
    }
}
