/*
 * Base of the step conditions, each identified by an Enum id through IdentObject; ToString
 * prefixes "Condition " to the base text. Static fields hold shared default instances for timeout,
 * exit on break, exit ok, exit not ok and goto next step.
 */
using System;

namespace ZALLENIX.MelnoFen.Threading.Conditions
{
    public class Condition : IdentObject
    {
        public Condition(Enum id) : base(id)
        {
        }

        protected Condition()
        {
        }

        #region overrides

        public override string ToString()
        {
            return "Condition " + base.ToString();
        }

        #endregion overrides

        #region defaults conditions

        public static Condition DefTimeout = new TimeoutCondition();
        public static Condition DefExitOnBreak = new ExitOnBreakCondition();
        public static Condition DefExitOk = new DefaultExitCondition(DefaultExitCondition.EExitCode.EXIT_OK);
        public static Condition DefExitNotOk = new DefaultExitCondition(DefaultExitCondition.EExitCode.EXIT_NOT_OK);
        public static Condition DefGotoNextStep = new GotoNextStepCondition();

        #endregion defaults conditions

        public enum EConditionType
        {
            START_CONDITION = 1,
            EXIT_ON_BREAK_CONDITION = 2,
            BREAK_CONDITION = 4,
            TIMEOUT_CONDITION = 5,
            /// <summary>
            /// DefaultExitCondition maps exit codes 0..9 onto ids 10..19, so EXIT_NOT_OK (1)
            /// becomes 11.
            /// </summary>
            EXIT_CONDITION_START = 10,
            EXIT_CONDITION_END = 19,
            GOTO_CONDITION = 20,
            USER_CONDITION_BEGIN = 100  // вот отсюда должны начинаться пользовательские коды выхода
        }
    }
}
