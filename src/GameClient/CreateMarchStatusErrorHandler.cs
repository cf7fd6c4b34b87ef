/*
 * Shows every march creation failure through the generic notification path and reports it as
 * handled, whatever the status.
 */
using MarchServiceClient;
using GameShared;
using GameShared.Error;
using Turbine.Logging;
using GameClient;
using Turbine.Unity;

namespace GameClient
{
	public class CreateMarchStatusErrorHandler : IErrorHandler<MarchService.CreateMarchStatus>
	{
		ILogger Log
		{
			get { return LogManager.GetLogger<CreateMarchStatusErrorHandler>(); }
		}
		
		public bool Handle(GameException<MarchService.CreateMarchStatus> error)
		{
			error.AsGenericNotificationError().Handle();
			return true;
		}
	}
}
