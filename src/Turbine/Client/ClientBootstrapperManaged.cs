/*
 * Base class for objects driven by bootstrapper lifecycle events, as passed on by
 * ClientBootstrapperDependencyManager. Every hook is an empty virtual method, so subclasses
 * override only the events they need.
 */
namespace Turbine.Client
{
    public abstract class ClientBootstrapperManaged
    {
        protected internal virtual void OnInitialized(ClientBootstrapper clientBootstrapper)
        {
        }

        /// <summary>
        /// The args carry the error text and an optional exception.
        /// </summary>
        protected internal virtual void OnInitializationError(ClientBootstrapper clientBootstrapper, InitializationErrorEventArgs args)
        {
        }

        protected internal virtual void OnEnvironmentConfigured(ClientBootstrapper clientBootstrapper, EnvironmentConfiguredEventArgs args)
        {
        }

        protected internal virtual void OnEnvironmentInitialized(ClientBootstrapper clientBootstrapper)
        {
        }

        protected internal virtual void OnUnsupportedDeviceDetected(ClientBootstrapper clientBootstrapper)
        {
        }
    }
}
