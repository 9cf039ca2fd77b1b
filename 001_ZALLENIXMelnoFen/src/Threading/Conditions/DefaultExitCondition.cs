/*
 * Exit condition whose id is EXIT_CONDITION_START plus the exit code, so codes 0..9 give ids
 * 10..19. The constructor throws ArgumentOutOfRangeException for any other code, including
 * negative ones such as EXIT_ON_ERROR.
 */
using System;

namespace ZALLENIX.MelnoFen.Threading.Conditions
{
    public class DefaultExitCondition : Condition
    {
        public enum EExitCode
        {
            EXIT_NOT_DEFINED = -3,
            EXIT_NOTHING_TODO = -2,
            EXIT_ON_ERROR = -1,
            EXIT_OK = 0,
            EXIT_NOT_OK = 1,
            EXIT_USER1 = 2,
            EXIT_USER2 = 3,
            EXIT_USER3 = 4,
            EXIT_USER4 = 5,
            EXIT_USER5 = 6,
            EXIT_USER6 = 7,
            EXIT_USER7 = 8,
            EXIT_ON_BREAK = 9,
            /// <summary>
            /// Shares 9 with EXIT_ON_BREAK, so both produce condition id 19.
            /// </summary>
            EXIT_ABORTED = 9
        }

        protected EExitCode exitId = EExitCode.EXIT_OK;

        protected DefaultExitCondition()
        {
        }

        public DefaultExitCondition(EExitCode exitId)
            : base((EConditionType)((int)EConditionType.EXIT_CONDITION_START + (int)exitId))
        {
            this.exitId = exitId;

            int maxExitCode = 9;

            // Runs after the base constructor, so the base has already received the computed id
            // even for a code rejected here.
            if ((int)exitId < 0 || (int)exitId > maxExitCode)
            {
                throw new ArgumentOutOfRangeException(nameof(exitId), string.Format("must be in range {0}..{1}", 0, maxExitCode));
            }
        }

        public EExitCode ExitId
        {
            get { return exitId; }
        }

        public override string ToString()
        {
            return "Exit " + base.ToString();
        }
    }
}
