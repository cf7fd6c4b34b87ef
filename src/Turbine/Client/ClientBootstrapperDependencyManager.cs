/*
 * Forwards the lifecycle events of one ClientBootstrapper to a list of ClientBootstrapperManaged
 * objects. The private ClientBootstrapper property subscribes its five handlers when a
 * bootstrapper is assigned and unsubscribes them when it is replaced or cleared. Each handler
 * walks Dependencies in list order and calls the matching virtual method with the current
 * bootstrapper. Disposal clears both the bootstrapper and the list, which detaches all handlers.
 */
namespace Turbine.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Turbine.Logging;

    public class ClientBootstrapperDependencyManager : DisposableObject
    {
        private ClientBootstrapper clientBootstrapper;
        private ClientBootstrapper ClientBootstrapper
        {
            get
            {
                return clientBootstrapper;
            }

            set
            {
                // Assigning the same instance again is ignored, so the handlers are never attached
                // twice.
                if (clientBootstrapper == value)
                {
                    return;
                }

                // The old bootstrapper is detached first, so it can no longer call into this
                // manager.
                if (clientBootstrapper != null)
                {
                    clientBootstrapper.Initialized -= OnClientBootstrapperInitialized;
                    clientBootstrapper.InitializationError -= OnClientBootstrapperInitializationError;
                    clientBootstrapper.EnvironmentConfigured -= OnClientBootstrapperEnvironmentConfigured;
                    clientBootstrapper.EnvironmentInitialized -= OnClientBootstrapperEnvironmentInitialized;
                    clientBootstrapper.UnsupportedDeviceDetected -= OnClientBootstrapperUnsupportedDeviceDetected;
                }

                clientBootstrapper = value;

                // A null value leaves the manager with no subscriptions.
                if (clientBootstrapper != null)
                {
                    clientBootstrapper.Initialized += OnClientBootstrapperInitialized;
                    clientBootstrapper.InitializationError += OnClientBootstrapperInitializationError;
                    clientBootstrapper.EnvironmentConfigured += OnClientBootstrapperEnvironmentConfigured;
                    clientBootstrapper.EnvironmentInitialized += OnClientBootstrapperEnvironmentInitialized;
                    clientBootstrapper.UnsupportedDeviceDetected += OnClientBootstrapperUnsupportedDeviceDetected;
                }
            }
        }

        /// <summary>
        /// Holds the dependencies in the order they were passed, and each event reaches them in
        /// that order.
        /// </summary>
        public IList<ClientBootstrapperManaged> Dependencies
        {
            get;
            private set;
        }

       public ClientBootstrapperDependencyManager(ClientBootstrapper clientBootstrapper, IEnumerable<ClientBootstrapperManaged> dependencies)
        {
            ClientBootstrapper = clientBootstrapper;
            // ToList copies the sequence into a new list, so later changes to the caller's
            // collection do not reach the manager.
            Dependencies = dependencies != null ? Enumerable.ToList(dependencies) : null;
        }

        protected override void OnDisposed()
        {
            // Setting the property to null goes through the setter and unsubscribes all five
            // handlers.
            ClientBootstrapper = null;
            Dependencies = null;
            base.OnDisposed();
        }

        /// <summary>
        /// Each dependency receives the bootstrapper held by this manager, not the event sender.
        /// </summary>
        private void OnClientBootstrapperInitialized(object sender, EventArgs e)
        {
            foreach (var d in Dependencies)
            {
                d.OnInitialized(ClientBootstrapper);
            }
        }

        private void OnClientBootstrapperInitializationError(object sender, InitializationErrorEventArgs e)
        {
            foreach (var d in Dependencies)
            {
                d.OnInitializationError(ClientBootstrapper, e);
            }
        }

        private void OnClientBootstrapperEnvironmentConfigured(object sender, EnvironmentConfiguredEventArgs e)
        {
            foreach (var d in Dependencies)
            {
                d.OnEnvironmentConfigured(ClientBootstrapper, e);
            }
        }

        private void OnClientBootstrapperEnvironmentInitialized(object sender, EventArgs e)
        {
            foreach (var d in Dependencies)
            {
                d.OnEnvironmentInitialized(ClientBootstrapper);
            }
        }

        private void OnClientBootstrapperUnsupportedDeviceDetected(object sender, EventArgs e)
        {
            foreach (var d in Dependencies)
            {
                d.OnUnsupportedDeviceDetected(ClientBootstrapper);
            }
        }
    }
}
