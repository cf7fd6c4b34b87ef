/*
 * Registers BuildingModel as a singleton after rejecting a null collection, and returns the
 * collection so registration calls can be chained.
 */
using Turbine.ComponentModel;
using Turbine;
using GameShared;

using Newtonsoft.Json;
using BuildingServiceClient;
using Turbine.DependencyInjection;
using Turbine.Unity;
using UnityEngine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient {
    public static class BuildingModelIntegration {
        public static IServiceCollection AddBuildingModel(this IServiceCollection serviceCollection) {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            serviceCollection.AddSingleton<BuildingModel>();

            return serviceCollection;
        }
    }
}
