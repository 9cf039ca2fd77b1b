/*
 * Holds a date with the time of day dropped: the constructor rebuilds the value from year, month
 * and day only, so DateTime always returns midnight of that day.
 */
using System;

namespace ZALLENIX.MelnoFen.DateTime {
    public class DateOnly {
        #region constructor/destructor

        public DateOnly(System.DateTime dateTime) {
            m_date = new System.DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
        }

        #endregion;

        #region public properties

        public System.DateTime DateTime {
            get {
                return m_date;
            }
        }

        #endregion;

        #region private fields

        private readonly System.DateTime m_date;

        #endregion;
    }
}
