/*
 * Checks BasicServiceProvider: singleton and transient lifetimes, missing services, circular
 * dependencies, registration order, OnlyIfNoService and disposal. The small classes only form
 * dependency graphs: Scheduler needs Clock, NeedsMissing needs Scheduler (which is left
 * unregistered), and ChickenService and EggService need each other. Build fills a collection
 * through a callback and wraps it in a provider.
 */
using System;
using System.Linq;
using Turbine;
using Turbine.DependencyInjection;
using Xunit;

namespace Game.Tests.Turbine.Core
{
    /// <summary>
    /// Turbine.DependencyInjection: the container the game registers its services in (BasicServiceCollection
    /// filled by the AddSingleton/AddTransient extensions, resolved by BasicServiceProvider).
    /// </summary>
    public class DependencyInjectionTests
    {
        public class Clock
        {
        }

        public class Scheduler
        {
            public Clock Clock { get; }

            public Scheduler(Clock clock)
            {
                Clock = clock;
            }
        }

        public class NeedsMissing
        {
            public NeedsMissing(Scheduler scheduler)
            {
            }
        }

        public class ChickenService
        {
            public ChickenService(EggService egg)
            {
            }
        }

        public class EggService
        {
            public EggService(ChickenService chicken)
            {
            }
        }

        public class Resource : IDisposable
        {
            public bool Disposed { get; private set; }

            public void Dispose()
            {
                Disposed = true;
            }
        }

        private static BasicServiceProvider Build(Action<IServiceCollection> configure)
        {
            var services = new BasicServiceCollection();
            configure(services);
            return new BasicServiceProvider(services);
        }

        [Fact]
        public void SingletonIsSharedAndTransientIsBuiltEachTime()
        {
            // Clock is transient and Scheduler a singleton, so one Scheduler holds a Clock built
            // just for it.
            var provider = Build(services => services
                .AddTransient<Clock>()
                .AddSingleton<Scheduler>());

            var scheduler = provider.GetRequiredService<Scheduler>();
            var clock = provider.GetRequiredService<Clock>();

            // The singleton got its constructor dependency from the container, once.
            Assert.NotNull(scheduler.Clock);
            Assert.Same(scheduler, provider.GetRequiredService<Scheduler>());
            Assert.NotSame(clock, provider.GetRequiredService<Clock>());
            // The singleton's Clock was built when it was constructed, so it differs from any
            // Clock resolved later.
            Assert.NotSame(clock, scheduler.Clock);
        }

        [Fact]
        public void MissingServiceIsNullForGetServiceAndAnErrorWhenRequired()
        {
            var provider = Build(services => services.AddSingleton<NeedsMissing>());

            // GetService gives null only when the requested type itself is unregistered.
            Assert.Null(provider.GetService<Clock>());

            var missing = Assert.Throws<ResolveFailedException>(() => provider.GetRequiredService<Clock>());
            Assert.Equal(typeof(Clock), missing.TypeRequested);

            // A registered service whose constructor needs an unregistered one cannot be built.
            var unbuildable = Assert.Throws<ResolveFailedException>(() => provider.GetService(typeof(NeedsMissing)));
            // Even the non-throwing GetService fails here, and TypeRequested names the missing
            // dependency (Scheduler), not NeedsMissing.
            Assert.Equal(typeof(Scheduler), unbuildable.TypeRequested);
        }

        [Fact]
        public void CircularDependencyIsReportedInsteadOfRecursingForever()
        {
            var provider = Build(services => services
                .AddSingleton<ChickenService>()
                .AddSingleton<EggService>());

            // RequestedType is the type first asked for, not the one where the cycle closed.
            var error = Assert.Throws<CircularDependencyException>(() => provider.GetService(typeof(ChickenService)));
            Assert.Equal(typeof(ChickenService), error.RequestedType);

            // The failed build leaves nothing half made: asking again fails the same way.
            Assert.Throws<CircularDependencyException>(() => provider.GetService(typeof(EggService)));
        }

        [Fact]
        public void LastRegistrationWinsAndAllRegistrationsAreListedInOrder()
        {
            var early = new Clock();
            var late = new Clock();
            var provider = Build(services => services
                .AddSingleton(early)
                .AddSingleton(late));

            // A single lookup returns the last registration, while GetServices lists every
            // registration in order.
            Assert.Same(late, provider.GetService<Clock>());
            Assert.Equal(new[] { early, late }, provider.GetServices<Clock>().ToArray());
        }

        [Fact]
        public void OnlyIfNoServiceKeepsTheRegistrationAlreadyMade()
        {
            var first = new Clock();
            var services = new BasicServiceCollection();
            services.AddSingleton(first);
            // Skipped because a Clock is already registered; the Scheduler line is added, since
            // none exists, giving a count of 2.
            services.AddSingleton<Clock>(ServiceOptions.OnlyIfNoService);
            services.AddSingleton<Scheduler>(ServiceOptions.OnlyIfNoService);

            Assert.Equal(2, services.Count);
            Assert.Same(first, new BasicServiceProvider(services).GetService<Clock>());
        }

        [Fact]
        public void DisposingTheProviderDisposesSingletonsAndRefusesFurtherLookups()
        {
            var provider = Build(services => services.AddSingleton<Resource>());
            var resource = provider.GetRequiredService<Resource>();

            // Disposing the provider disposes the singletons it created, after which lookups throw
            // ObjectDisposedException.
            provider.Dispose();

            Assert.True(resource.Disposed);
            Assert.Throws<ObjectDisposedException>(() => provider.GetService(typeof(Resource)));
        }
    }
}
