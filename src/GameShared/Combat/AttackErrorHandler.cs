/*
 * Ignores WaitTimeNotMet attack errors. Any other status queues a resync and a generic
 * notification on the main thread. Every status is reported as handled.
 */
using GameClient;
using GameShared.Error;
using Turbine.Logging;
using Turbine.Unity;

namespace GameShared.Combat
{
	public class AttackErrorHandler : IErrorHandler<AttackError>
	{
		public bool Handle(GameException<AttackError> error)
		{
			switch (error.status)
			{
				case AttackError.WaitTimeNotMet:
					return true;
			}

			MonoBehaviourHost.Instance.InvokeOnMainThread(() =>
			{
				ResyncService.Current.RequestResync(error, ResyncReason.OutOfSync);
				error.AsGenericNotificationError().Handle();
			});

			return true;
		}
	}
}
