/*
 * Base class for error handlers that show a notification. A subclass builds the model in
 * GetPanelForError, and Handle queues it on the notification queue with the panel type from
 * TypeOfPanel, which subclasses may override. A null model means the error is not handled and
 * Handle returns false.
 */
using GameShared;
using System;
using Turbine;
using Turbine.Logging;
using Turbine.Unity;
using GameShared.Error;

namespace GameClient.Error
{
    public abstract class NotificationErrorDisplay<T> : IErrorHandler<T>
    {
        public abstract NotificationModel GetPanelForError(T errorStatus);

        protected virtual PanelType TypeOfPanel
        {
            get
            {
                return PanelType.Notification;
            }
        }

        public bool Handle(GameException<T> error)
        {
            NotificationModel errorDialog = GetPanelForError(error.status);
            if (errorDialog == null)
            {
                return false;
            }

            // The model is built on the calling thread; only logging and queuing are deferred to
            // the main thread. True is returned before they run.
            MonoBehaviourHost.Instance.InvokeOnMainThread(() =>
            {
                LogError(error);
                var options = new PanelOptions();
                options.panelType = TypeOfPanel;
                options.ModelInitArg = errorDialog;
                var panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
                panelService.NotificationQueue.EnqueuePanel(options);
            });

            return true;
        }
        
        private void LogError(GameException<T> error)
        {
            // The logger is named for the status type T, not for this handler class.
            ILogger logger = LogManager.GetLogger<T>();
            logger.Debug(String.Format("Error Notification, {0}: {1}", error.status, error));
        }
    }
}
