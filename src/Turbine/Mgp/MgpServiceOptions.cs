/*
 * Settings read by MgpService.BuildRequest to decide on retries, timeout and throttling. Each
 * setter goes through the base class's SetProperty. By default a request gets up to 5 retries on
 * 503 with a 1 second blocking sleep between attempts and no timeout. Setting RetryAttempts to 0
 * and leaving RetryTimeout null sends requests unwrapped.
 */
namespace Turbine.Mgp
{
    using System;
    using Turbine.ComponentModel;
    using Turbine.Threading.Deferrable;

    public abstract class MgpServiceOptions : SealableObject
    {
        private string game;
        private int retryAttempts = 5;
        private TimeSpan? retryTimeout;
        /// <summary>
        /// This delay is used only while RetryThrottleFactory is null.
        /// </summary>
        private TimeSpan? retryDelay = TimeSpan.FromSeconds(1);
        private Func<Func<int, IPromise>> retryThrottleFactory;

        /********************************************************************/

        public string Game
        {
            get => this.game;

            set => this.SetProperty(ref this.game, value);
        }

        public int RetryAttempts
        {
            get => this.retryAttempts;

            set => this.SetProperty(ref this.retryAttempts, value);
        }

        public TimeSpan? RetryTimeout
        {
            get => this.retryTimeout;

            set => this.SetProperty(ref this.retryTimeout, value);
        }

        public TimeSpan? RetryDelay
        {
            get => this.retryDelay;

            set => this.SetProperty(ref this.retryDelay, value);
        }

        public Func<Func<int, IPromise>> RetryThrottleFactory
        {
            get => this.retryThrottleFactory;

            set => this.SetProperty(ref this.retryThrottleFactory, value);
        }
    }
}
