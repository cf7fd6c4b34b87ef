/*
 * Registers error handlers as singletons keyed by the status type they accept, so resolving
 * IErrorHandler<T> yields one shared, pre-built instance for that T. AddErrorDisplays covers the
 * two generic display statuses. AddErrorHandlers covers teleport home, march creation, boost use,
 * common and attack errors.
 */
using BoostServiceClient;
using GameShared;
using GameShared.Combat;
using GameShared.Error;
using GameShared.StaticData;
using MarchServiceClient;
using ServiceClients;
using TeleportServiceClient;
using Turbine.DependencyInjection;

namespace GameClient.Error
{
    public static class ErrorHandlerServiceCollectionExtensions
    {
        public static IServiceCollection AddErrorDisplays(this IServiceCollection serviceCollection)
        {
            return serviceCollection
                .AddSingleton<IErrorHandler<GenericNotificationErrorStatus>>(new GenericNotificationErrorDisplay())
                .AddSingleton<IErrorHandler<GenericPanelErrorStatus>>(new GenericPanelErrorDisplay());
        }

        /// <summary>
        /// Both methods return the same collection they were given, so they can be chained during
        /// service setup.
        /// </summary>
        public static IServiceCollection AddErrorHandlers(this IServiceCollection serviceCollection)
        {
            serviceCollection
                .AddSingleton<IErrorHandler<TeleportServiceClient.TeleportService.HomeStatus>>(new PlayerHomeStatusErrorHandler())
                .AddSingleton<IErrorHandler<MarchServiceClient.MarchService.CreateMarchStatus>>(new CreateMarchStatusErrorHandler())
                .AddSingleton<IErrorHandler<BoostServiceClient.BoostService.UseBoostState>>(new UseBoostStatusErrorHandler())
                .AddSingleton<IErrorHandler<CommonError>>(new CommonErrorHandler())
                .AddSingleton<IErrorHandler<AttackError>>(new AttackErrorHandler())
                ;
            return serviceCollection;
        }
    }
}
