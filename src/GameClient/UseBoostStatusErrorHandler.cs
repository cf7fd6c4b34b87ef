/*
 * Shows every boost use failure through the generic notification path and reports it as handled,
 * whatever the status.
 */
using GameShared;
using GameShared.Error;
using Turbine.Logging;
using GameClient;
using Turbine.Unity;

namespace GameClient
{
	public class UseBoostStatusErrorHandler : IErrorHandler<BoostServiceClient.BoostService.UseBoostState>
	{
		ILogger Log
		{
			get { return LogManager.GetLogger<UseBoostStatusErrorHandler>(); }
		}
		
		public bool Handle(GameException<BoostServiceClient.BoostService.UseBoostState> error)
		{
			error.AsGenericNotificationError().Handle();

			return true;
		}
	}
}
