/*
 * Treats PlayerHasHomeError as handled without any feedback; every other home status is logged and
 * returned as unhandled with false.
 */
using GameClient;
using GameShared;
using GameShared.Error;
using Turbine.Logging;

namespace GameClient.Error
{
	public class PlayerHomeStatusErrorHandler : IErrorHandler<TeleportServiceClient.TeleportService.HomeStatus>
	{
		ILogger Log
		{
			get { return LogManager.GetLogger<PlayerHomeStatusErrorHandler>(); }
		}

		public bool Handle(GameException<TeleportServiceClient.TeleportService.HomeStatus> error)
		{
			if (error.status == TeleportServiceClient.TeleportService.HomeStatus.PlayerHasHomeError)
				return true;

			Log.Error("Error while getting new home: {0}", error);

			return false;
		}
	}
}
