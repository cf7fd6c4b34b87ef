/*
 * Turns common game errors into user feedback. The static Handle wraps any exception that isn't
 * already a common-error GameException as Unhandled and calls its Handle. The instance handler, on
 * the main thread, requests a resync for IncorrectState and shows a generic notification for every
 * status, then logs the message and reports the error as handled.
 */
using System;
using ServiceClients;
using GameShared;
using GameShared.Error;
using Turbine.Logging;
using Turbine;
using Turbine.Unity;
using GameClient;

namespace GameClient
{
	public class CommonErrorHandler : IErrorHandler<CommonError>
	{
		public CommonErrorHandler()
		{
		}
		
		public static void Handle(Exception ex)
		{
			var gex = ex as GameException<CommonError>;
			if (gex == null)
			{
				gex = new GameException<CommonError>(CommonError.Unhandled, ex);
			}
				
			gex.Handle();
		}
		
		public static CommonErrorHandler Current
		{
			get { return ServiceProvider.Current.GetRequiredService<IErrorHandler<CommonError>>() as CommonErrorHandler; }
		}		
		
		// When an error from the server is received
		public bool Handle(GameException<CommonError> error)
		{
			MonoBehaviourHost.Instance.InvokeOnMainThread(() =>
			{
				switch (error.status)
				{
					case CommonError.IncorrectState:
						ResyncService.Current.RequestResync(error, ResyncReason.OutOfSync);
						break;
				}

				error.AsGenericNotificationError().Handle();
			});

			var log = LogManager.Current.GetLogger<CommonErrorHandler>();

			log.Error(error.Message);
			
			return true;
		}
	}
}
