/*
 * Caches one value per manager. The field starts as the Undefined sentinel instead of null, so a
 * stored null can be told apart from nothing stored. OnDisposed disposes an IDisposable value and
 * resets the field to Undefined.
 */
namespace Turbine.DependencyInjection
{
    using System;

    public class SingletonLifetimeManager : LifetimeManager
    {
        private object instance = Undefined;

        public override object Value
        {
            get { return this.instance; }
            set { this.instance = value; }
        }

        public static LifetimeManager Factory(IServiceProvider serviceProvider)
        {
            return new SingletonLifetimeManager();
        }

        protected override void OnDisposed()
        {
            var disposableInstance = this.instance as IDisposable;
            disposableInstance?.Dispose();

            this.instance = Undefined;

            base.OnDisposed();
        }
    }
}
