using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Turbine.Client;
using Turbine.DependencyInjection;
using Turbine.Logging;
using Turbine.Logging.Unity;
using Turbine.Reflection;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;

namespace Turbine.Game
{
   /// <summary>
   /// Represents a base class for games.
   /// </summary>
   public abstract class GameBase : DisposableObject, IGame
   {
      #region Static Properties

      /// <summary>
      /// Gets the current instance of <see cref="GameBase"/>, or <c>null</c> if no instance exist.
      /// </summary>
      public static GameBase Instance { get; private set; }

      #endregion

      private static Turbine.Logging.ILogger Log;

      public IServiceProvider ServiceProvider { get; private set; }

      /// <summary>
      /// The unity environment.
      /// </summary>
      public IUnityEnvironment UnityEnvironment { get; private set; }

      /// <summary>
      /// The unity task scheduler.
      /// </summary>
      public IUnityTaskScheduler UnityTaskScheduler { get; private set; }

      #region Constructors

      /// <summary>
      /// Creates a new instance of the <see cref="GameBase"/>.
      /// </summary>
      protected GameBase()
      {
         // Outside the editor the Unity log manager replaces the current one before the first
         // logger is taken, so this class logs through Unity from the start.
         if (!Application.isEditor)
         {
            LogManager.Current = new UnityLogManager();
         }

         // The static logger is shared by every game type; it is replaced later if the service
         // provider supplies an ILogManager.
         Log = LogManager.Current.GetLogger(GetType());

         Log.Trace("Constructing \"{0}\".", GetType());

         // Only one game may exist at a time; Instance is cleared again only in OnDisposed, so a
         // second game needs the first disposed.
         if (Instance != null)
         {
            throw new InvalidOperationException(
               string.Format("Failed to create new game of type \"{0}\", a game already exist of type \"{1}\".", GetType().Name, Instance.GetType().Name));
         }

         Instance = this;
      }

      #endregion

      #region From DisposableObject

      [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "OnDisposed() used instead")]
      protected override void OnDisposed()
      {
         Log.Debug("Disposing of service provider.");

         // The locator is cleared before the provider is disposed so that nothing resolves
         // services from a provider being torn down.
         Turbine.ServiceProvider.Locator = null;

         (ServiceProvider as IDisposable)?.Dispose();
         ServiceProvider = null;

         // The host shuts down only after services are gone, mirroring Initialize, which starts it
         // before the provider is built.
         MonoBehaviourHost.Shutdown();

         // Clearing Instance lets a new game be constructed after this one is disposed.
         Instance = null;

         base.OnDisposed();
      }

      #endregion

      private void InitializeServiceProvider()
      {
         // Set to null so a null service collection leaves no provider, and the locator then
         // returns null.
         ServiceProvider = null;

         // Configure the services in the service collection.

         var services = CreateServiceCollection();

         Log.Debug("Configuring services.");

         if (services != null)
         {
            // Services are configured only when a collection exists; a null collection from an
            // override skips configuration entirely.
            RunConfigureServicesMethods(services);

            ServiceProvider = ConfigureServiceProvider(services);
         }

         // Initialize the service provider instance.

         Log.Debug("Initializing service provider.");

         // The locator is a closure over the property, so it always returns the current provider,
         // including null after disposal.
         Turbine.ServiceProvider.Locator = () => ServiceProvider;

         // Grab the new real log manager after the setup is completed.
         if (ServiceProvider != null)
         {
            var logManager = ServiceProvider.GetService<ILogManager>();
            if (logManager != null)
            {
               // The logger is replaced only when the provider registers an ILogManager; otherwise
               // the constructor's logger stays in use.
               Log = logManager.GetLogger<GameBase>();
            }
         }
      }

      /// <summary>
      /// Creates a service collection used to contain a collection of services.
      /// </summary>
      /// <returns>The <see cref="IServiceCollection"/> instance.</returns>
      protected virtual IServiceCollection CreateServiceCollection()
      {
         return new BasicServiceCollection();
      }

      /// <summary>
      /// Configures the services in the given <see cref="IServiceCollection"/>.
      /// </summary>
      /// <param name="serviceCollection">The service collection to configure.</param>
      protected virtual void ConfigureServices(IServiceCollection serviceCollection)
      {
         // Setup instances of important classes

         serviceCollection.AddSingleton<IGame>(this);

         // Registered under IGame, GameBase and the concrete type so any of the three can be
         // injected and resolve to this same instance.
         serviceCollection.AddSingleton<GameBase>(this);
         serviceCollection.AddSingleton(GetType(), this);

         // UnityTaskScheduler and UnityEnvironment are assigned in Initialize before this runs; a
         // call from elsewhere would register nulls.
         serviceCollection.AddSingleton(UnityTaskScheduler);

         serviceCollection.AddUnityEnvironment(UnityEnvironment);
      }

      /// <summary>
      /// Configures the services specific useful while the game is run from an editor.
      /// <para>The method is called on instances after <c>ConfigureServices(IServiceCollection)</c>.</para>
      /// </summary>
      /// <param name="serviceCollection">The service collection to configure.</param>
      protected virtual void ConfigureEditorServices(IServiceCollection serviceCollection)
      {
         // Runs the collection's configure-service methods for the "Editor" key; the release
         // variant adds nothing by default.
         serviceCollection.RunConfigureServiceMethods("Editor");
      }

      /// <summary>
      /// Configures the services specific useful while the game is run from a release build.
      /// <para>The method is called on instances after <c>ConfigureServices(IServiceCollection)</c>.</para>
      /// </summary>
      /// <param name="serviceCollection">The service collection to configure.</param>
      protected virtual void ConfigureReleaseServices(IServiceCollection serviceCollection)
      {
      }

      /// <summary>
      /// Common services are configured first so that editor or release overrides are applied on
      /// top of them.
      /// </summary>
      private void RunConfigureServicesMethods(IServiceCollection services)
      {
         ConfigureServices(services);

         if (Application.isEditor)
         {
            ConfigureEditorServices(services);
         }
         else
         {
            ConfigureReleaseServices(services);
         }
      }

      /// <summary>
      /// Creates a new <see cref="IServiceProvider"/> using the given <see cref="IServiceCollection"/>.
      /// </summary>
      /// <param name="services">The <see cref="IServiceCollection"/> to use.</param>
      /// <returns>The used <see cref="IServiceProvider"/> instance.</returns>
      protected virtual IServiceProvider ConfigureServiceProvider(IServiceCollection services)
      {
         return new BasicServiceProvider(services);
      }

      #region From IGame

      /// <summary>
      /// Initialization errors are reported through InitializationError, not thrown; only a second
      /// call while already initialized throws.
      /// </summary>
      public void Initialize()
      {
         if (IsInitialized)
         {
            throw new InvalidOperationException("Game has already been initialized.");
         }

         // IsInitialized becomes true only once every returned promise resolves, so it stays false
         // while initialization is still pending.
         try
         {
            // Create unity environment.
            IsInitialized = false;
            var unityEnvironment = new UnityEnvironment();
            UnityEnvironment = unityEnvironment;
            // The environment locator is set before the host starts and before services are built,
            // so both can reach it.
            Turbine.Unity.UnityEnvironment.Locator = () => UnityEnvironment;
            MonoBehaviourHost.Initialize();

            UnityTaskScheduler = new UnityTaskScheduler();
            unityEnvironment.UnityTaskScheduler = UnityTaskScheduler;

            InitializeServiceProvider();

            var isEditor = Application.isEditor;

            // Marked methods of any visibility on the runtime type are found; in the editor only
            // those with ExecuteInEditor set are kept.
            var initializationMethods = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
               .Select(methodInfo => new
               {
                  methodInfo,
                  initializationMethodAttribute = methodInfo.GetCustomAttributes(true).OfType<InitializationMethodAttribute>().FirstOrDefault()
               })
               .Where(e => e.initializationMethodAttribute != null && (!isEditor || e.initializationMethodAttribute.ExecuteInEditor))
               .OrderBy(e => e.initializationMethodAttribute.Order)
               .Select(e => e.methodInfo);

            var promises = new List<IPromise>();

            foreach (var initializationMethod in initializationMethods)
            {
               // Parameters are resolved from the service provider; a method that returns an
               // IPromise is awaited, other return values are ignored.
               var promise = initializationMethod.InjectAndInvoke(this, ServiceProvider) as IPromise;
               if (promise != null)
               {
                  promises.Add(promise);
               }
            }

            // With no promises, WhenAll is expected to complete at once, so Initialized is raised
            // without waiting.
            Deferred
               .WhenAll(promises)
               .Then(() =>
               {
                  OnInitialized();
                  // The event is raised before the flag is set, so handlers still see
                  // IsInitialized as false.
                  IsInitialized = true;
               })
               .Catch((exc) =>
               {
                  Log.Error("Failed to initialize game \"{0}\". One or more initialization promises failed:\n\n{1}", GetType().Name, exc);
                  OnInitializationError(new InitializationErrorEventArgs(exc.Message, exc));
               });
         }
         catch (Exception exc)
         {
            Log.Error("Failed to initialize game \"{0}\":\n\n{1}", GetType().Name, exc);
            OnInitializationError(new InitializationErrorEventArgs(exc.Message, exc));
         }
      }

      private bool isInitialized;
      public bool IsInitialized
      {
         get { return isInitialized; }
         private set
         {
            if (isInitialized == value)
            {
               return;
            }

            isInitialized = value;
         }
      }

      private EventHandler<EventArgs> initialized;
      public event EventHandler<EventArgs> Initialized
      {
         add { initialized += value; }
         remove { initialized -= value; }
      }
      protected virtual void OnInitialized()
      {
         initialized?.Invoke(this, EventArgs.Empty);
      }

      private EventHandler<InitializationErrorEventArgs> initializationError;
      public event EventHandler<InitializationErrorEventArgs> InitializationError
      {
         add { initializationError += value; }
         remove { initializationError -= value; }
      }
      protected virtual void OnInitializationError(InitializationErrorEventArgs e)
      {
         initializationError?.Invoke(this, e);
      }

      #endregion
   }
}
