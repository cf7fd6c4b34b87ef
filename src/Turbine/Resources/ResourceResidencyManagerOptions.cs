using System;
using Turbine.ComponentModel;

namespace Turbine.Resources
{
    /// <summary>
    /// A set of options for <see cref="ResourceResidencyManager"/>.
    /// </summary>
    public class ResourceResidencyManagerOptions : SealableNotificationObject, ICloneable
    {
        /// <summary>
        /// Must be greater than zero; the residency manager rejects other values at construction.
        /// </summary>
        private int maxConcurrency = 16;
        /// <summary>
        /// Gets and sets the maximum concurrency.
        /// Defaults to 16.
        /// </summary>
        public int MaxConcurrency
        {
            get { return maxConcurrency; }
            set { SetProperty(ref maxConcurrency, value, nameof(MaxConcurrency)); }
        }

        /// <summary>
        /// Read by the worker for every background resource, so it must be set when background
        /// requests are used and must be callable from the worker thread.
        /// </summary>
        private Func<bool> allowBackgroundMakeResident;
        /// <summary>
        /// Gets and sets the <see cref="Func"/> that determines whether background make resident requests are allowed to be processed.
        /// </summary>
        public Func<bool> AllowBackgroundMakeResident
        {
            get { return allowBackgroundMakeResident; }
            set { SetProperty(ref allowBackgroundMakeResident, value, nameof(AllowBackgroundMakeResident)); }
        }

        /// <summary>
        /// The worker sleeps for this long between throttle checks, so it also bounds how late a
        /// background request notices a resume. Preemption is noticed only between sleeps.
        /// </summary>
        private TimeSpan backgroundRetryDuration = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Gets and sets the <see cref="TimeSpan"/> indicating how long the processing thread waits after a <see cref="AllowBackgroundMakeResident"/> returns false for a background request.
        /// Defaults to <c>TimeSpan.FromSeconds(1)</c>.
        /// </summary>
        public TimeSpan BackgroundRetryDuration
        {
            get { return backgroundRetryDuration; }
            set { SetProperty(ref backgroundRetryDuration, value, nameof(BackgroundRetryDuration)); }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ResourceResidencyManagerOptions()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copy">The other instance.</param>
        protected ResourceResidencyManagerOptions(ResourceResidencyManagerOptions copy)
        {
            // Copies every option; a new option must be added here too, or clones lose it.
            Guard.Argument.IsNotNull(copy, "copy");

            MaxConcurrency = copy.MaxConcurrency;
            AllowBackgroundMakeResident = copy.AllowBackgroundMakeResident;
            BackgroundRetryDuration = copy.BackgroundRetryDuration;
        }


        public object Clone()
        {
            return new ResourceResidencyManagerOptions(this);
        }

    }
}
