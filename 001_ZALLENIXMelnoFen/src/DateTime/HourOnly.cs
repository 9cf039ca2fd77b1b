/*
 * Wraps one byte hour value that is set in the constructor and only read afterwards; any value
 * from 0 to 255 is stored unchanged.
 */
using System;

namespace ZALLENIX.MelnoFen.DateTime {
    public class HourOnly {
        #region constructor/destructor

        public HourOnly(byte hour) {
            m_hour = hour;
        }

        #endregion;

        #region public properties

        public byte Hour {
            get {
                return m_hour;
            }
        }

        #endregion;

        #region private fields

        private readonly byte m_hour;

        #endregion;
    }
}
