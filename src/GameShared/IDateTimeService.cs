using System;

namespace GameShared
{
    /// <summary>
    /// The game's clock, in server UTC time.
    /// </summary>
    public interface IDateTimeService
    {
        DateTime UtcNow { get; }
    }
}
