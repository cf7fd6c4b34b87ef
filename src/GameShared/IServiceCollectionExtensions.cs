/*
 * Registers singletons for dependency injection: AvroSchemaService by type, DataIDService as one
 * instance built at registration, and every type in ItemType's assembly that is assignable to
 * ItemType, other than ItemType itself. Each method checks its argument and returns the same
 * collection, so calls can be chained.
 */
using System;
using System.Linq;
using Turbine;
using Turbine.DependencyInjection;


namespace GameShared
{
    public static class IServiceCollectionExtensions
    {
        public static IServiceCollection AddAvroSchemaService(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
            serviceCollection.AddSingleton<AvroSchemaService>();
            return serviceCollection;
        }

        public static IServiceCollection AddDataIDService(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            DataIDService dataIDService = new DataIDService();
            serviceCollection.AddSingleton<DataIDService>(dataIDService);
            return serviceCollection;
        }

        public static IServiceCollection AddItemTypeImplementations(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            System.Type[] types = typeof(ItemType).Assembly.GetTypes();
            var toRegister = types
                .Where(type => type.IsAssignableTo<ItemType>() && type != typeof(ItemType));

            foreach (var implementation in toRegister)
            {
                // The instance is created once here through a parameterless constructor. That same
                // object is registered under its own type and under ItemType, so both lookups
                // share it.
                var instance = Activator.CreateInstance(implementation);
                serviceCollection.AddSingleton(implementation, instance);
                serviceCollection.AddSingleton(typeof(ItemType), instance);
            }
            return serviceCollection;
        }
    }
}
