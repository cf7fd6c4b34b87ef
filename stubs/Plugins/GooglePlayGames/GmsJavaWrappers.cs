// Stands in for the Java-object wrappers of the Google Play Games plugin that the game's own Com.Google.Android.Gms
// files name but the tree lacks (Common.Api: Status, PendingResult, GoogleApiClient; Games.Stats:
// Stats_LoadPlayerStatsResultObject). There is no Java VM here, so no such object ever wraps a live Java object.
using System;

namespace Com.Google.Android.Gms.Common.Api
{
    public class Status
    {
        public Status(int statusCode) { StatusCode = statusCode; }
        public int StatusCode { get; private set; }
        public int getStatusCode() { return StatusCode; }
        public bool isSuccess() { return StatusCode <= 0; }
    }

    public class GoogleApiClient
    {
    }

    /// <summary>A result that arrives later; nothing ever completes one here.</summary>
    public class PendingResult<R>
    {
        public bool isCanceled() { return false; }
        public void cancel() { }
    }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public class Stats_LoadPlayerStatsResultObject
    {
    }
}
