/*
 * Options factory that passes each Create call to the supplied delegate; the constructor requires
 * the delegate to be non-null.
 */
using System;

namespace Turbine.Options {
    public class OptionsFactory<T> : IOptionsFactory<T> where T : class {
        public Func<IServiceProvider, T> Factory { get; }

        public OptionsFactory(Func<IServiceProvider, T> factory) {
            Guard.Argument.IsNotNull(factory, nameof(factory));
            this.Factory = factory;
        }
        public T Create(IServiceProvider serviceProvider) {
            return Factory(serviceProvider);
        }
    }
}
