/*
 * Singleton factory that returns a new T from its parameterless constructor on each call and
 * ignores the service provider.
 */
using System;

namespace Turbine.Options {
    public class DefaultOptionsFactory<T> : IOptionsFactory<T> where T : class, new() {
        public static readonly IOptionsFactory<T> Instance = new DefaultOptionsFactory<T>();
        private DefaultOptionsFactory() { }
        public T Create(IServiceProvider serviceProvider) {
            return new T();
        }
    }
}
