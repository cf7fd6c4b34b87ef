/*
 * Wraps a configuration callback together with a priority. Configure passes the service provider
 * and options to the callback, and does nothing when the callback is null.
 */
using System;

namespace Turbine.Options {
    public class ConfigureOptions<TOptions> : IConfigureOptions<TOptions> {
        public Action<IServiceProvider, TOptions> Action { get; }
        public ConfigureOptions(Action<IServiceProvider, TOptions> action, int priority) {
            Action = action;
            Priority = priority;
        }

        public int Priority { get; }
        public void Configure(IServiceProvider serviceProvider, TOptions options) {
            Action?.Invoke(serviceProvider, options);
        }
    }
}
