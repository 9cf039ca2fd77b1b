/*
 * Two immutable wrappers for a week value, each set once in its constructor and exposed read-only.
 * WeekOnly keeps the number as a ushort, while WeekYear keeps it as a string stored unchanged, so
 * its format is whatever the caller passes in.
 */
using System;

namespace ZALLENIX.MelnoFen.DateTime {
    public class WeekOnly {
        #region constructor/destructor

        public WeekOnly(ushort weekNumber) {
            m_weekNumber = weekNumber;
        }

        #endregion;

        #region public properties

        public ushort WeekNumber {
            get {
                return m_weekNumber;
            }
        }

        #endregion;

        #region private fields

        private readonly ushort m_weekNumber;

        #endregion;
    }

    public class WeekYear {
        #region constructor/destructor

        public WeekYear(string weekNumber) {
            m_weekNumber = weekNumber;
        }

        #endregion;

        #region public properties

        public string WeekNumber {
            get {
                return m_weekNumber;
            }
        }

        #endregion;

        #region private fields

        private readonly string m_weekNumber;

        #endregion;
    }
}
