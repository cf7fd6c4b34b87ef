/*
 * Serves a fixed UTC time given at construction, with Now derived from it as local time;
 * DateTimeChanged fires only when a caller invokes FireDateTimeChanged.
 */
using System;

namespace GameShared
{
    public class DateTimeServiceMock : IDateTimeService, Turbine.IDateTimeProvider
    {
        DateTime m_now;

        public DateTimeServiceMock(DateTime now)
        {
            m_now = now;
        }

        public DateTime Now
        {
            get { return UtcNow.ToLocalTime(); }
        }

        public DateTime UtcNow
        {
            get { return m_now; }
        }

        public event EventHandler<EventArgs> DateTimeChanged;

        public void FireDateTimeChanged()
        {
            if (DateTimeChanged != null)
                DateTimeChanged(this, EventArgs.Empty);
        }
    }
}
