/*
 * A service that exposes the local clock, a server-adjusted clock and the offsets between them for
 * display. It has no stored time state; every value is computed when it is read. A coroutine
 * started in the constructor raises change notifications for all five values every 0.1 seconds so
 * that bound views refresh.
 */
using System;
using System.Collections;
using Turbine.Mgp.Accounts;
using UnityEngine;
using Turbine.ComponentModel;
using Turbine.Threading.Tasks;
using Turbine;

namespace TestData.Users.Telroza.Scenes.TimeTests
{
    [Service]
    public class TimeModel : NotificationObject
    {
        public TimeModel(IDateTimeProvider dateTimeProvider, IAccountService accountService, IUnityTaskScheduler unityTaskScheduler)
        {
            this.DateTimeProvider = dateTimeProvider;
            this.AccountService = accountService;

            unityTaskScheduler.StartCoroutine(Tick);
        }

        public IDateTimeProvider DateTimeProvider { get; private set; }

        public IAccountService AccountService { get; private set; }

        public DateTime LocalTimeUtc 
        { 
            get { return DateTime.UtcNow; }
        }

        public DateTime ServerTimeUtc 
        { 
            get { return DateTimeProvider.UtcNow; }
        }

        public long Ticks 
        { 
            get { return Environment.TickCount; }
        }

        public TimeSpan ServerTimeOffset
        {
            get 
            {
                // Falls back to zero unless the service is the concrete AccountService with a
                // session token that holds an offset.
                AccountService accountService = AccountService as AccountService;
                return accountService != null && accountService.SessionToken != null && accountService.SessionToken.ServerTimeOffset.HasValue
                    ? accountService.SessionToken.ServerTimeOffset.Value
                    : TimeSpan.Zero;
            }
        }

        public TimeSpan RealTimeServerOffset
        {
            // Positive when the provider is ahead, e.g. provider 12:00:05 and local 12:00:00 gives
            // +5 seconds.
            get { return ServerTimeUtc - LocalTimeUtc; }
        }

        private IEnumerator Tick()
        {
            while (true)
            {
                yield return new WaitForSeconds(.1f);
                // No setter raises these notifications, so this loop is what refreshes listeners.
                RaisePropertyChanged("LocalTimeUtc", "ServerTimeUtc", "ServerTimeOffset", "RealTimeServerOffset", "Ticks");
            }
        }
    }
}
