using System;

namespace GameShared
{
    /// <summary>
    /// Server-synchronised clock. UtcNow is device UTC plus the master offset plus a local
    /// adjustment. Construction registers the instance as Current, and Dispose clears it.
    /// </summary>
    public class DateTimeService : IDateTimeService, Turbine.IDateTimeProvider, IDisposable
    {
        public static DateTimeService Current { get; set; }
        public TimeSpan MasterTimeOffset { get { return masterTimeOffset; } }

        public TimeSpan TimeOffset
        {
            get { return timeOffset; }
            set { timeOffset = value; }
        }

        /// <summary>
        /// Swapping the tick source re-applies the current master offset. That resets TimeOffset to
        /// zero and raises DateTimeChanged.
        /// </summary>
        public Func<long> TickCountGetter
        {
            get { return tickCountGetter; }
            set
            {
                if (tickCountGetter == value)
                    return;

                tickCountGetter = value;
                var offset = masterTimeOffset;
                // Cleared first so the re-applied offset counts as a fresh assignment.
                masterTimeOffset = TimeSpan.Zero;
                SetMasterTimeOffset(offset);
            }
        }

        public DateTimeService()
        {
            masterTimeOffset = TimeSpan.Zero;
            timeOffset = TimeSpan.Zero;
            tickCountGetter = () => Environment.TickCount;
            // Each new instance replaces Current, so the last one constructed wins.
            Current = this;
            SetMasterTimeOffset(TimeSpan.Zero);
        }

        #region IDateTimeService

        TimeSpan masterTimeOffset;
        TimeSpan timeOffset;

        Func<long> tickCountGetter;

        /// <summary>
        /// The master's UTC time is considered the authority server time.
        /// This function is responsible for setting an authorized offset into server time.
        /// </summary>
        /// <param name="masterTimeOffset">Difference between the global time and master time.</param>
        public void SetMasterTimeOffset(TimeSpan masterTimeOffset)
        {
            this.masterTimeOffset = masterTimeOffset;
            // A new authoritative offset throws away any local adjustment made since the last
            // sync.
            TimeOffset = TimeSpan.Zero;
            OnDateTimeChanged();
        }

        /// <summary>
        /// The current server local time.
        /// </summary>
        public DateTime Now
        {
            get { throw new NotImplementedException("Use UtcNow, or DateTime.Now if you want local device time"); }
        }

        /// <summary>
        /// The current server UTC time.
        /// </summary>
        public DateTime UtcNow
        {
            // Example: with a master offset of +5 s and a TimeOffset of -1 s, UtcNow is device UTC
            // +4 s.
            get { return DateTime.UtcNow + (timeOffset + masterTimeOffset); }
        }

        /// <summary>
        /// The current server UTC time in ticks.
        /// </summary>
        public virtual long UtcNowTicks
        {
            // Virtual so that derived clocks can supply ticks differently.
            get { return UtcNow.Ticks; }
        }

        #endregion

        #region IDateTimeProvider

        public event EventHandler<EventArgs> DateTimeChanged;

        void OnDateTimeChanged()
        {
            if (DateTimeChanged != null)
                DateTimeChanged(this, EventArgs.Empty);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Clears Current unconditionally, even when another instance has become Current since.
            DateTimeService.Current = null;
        }

        #endregion
    }
}
