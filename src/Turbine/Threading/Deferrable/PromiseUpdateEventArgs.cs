/*
 * Carries the progress object given to Promise.Notify, unchanged, to Updated handlers.
 */
namespace Turbine.Threading.Deferrable {
    using System;

    public class PromiseUpdateEventArgs : EventArgs {
        public object Progress { get; }

        public PromiseUpdateEventArgs(object progress) {
            Progress = progress;
        }
    }
}
