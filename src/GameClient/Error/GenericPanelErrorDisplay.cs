/*
 * Handles a generic panel error by mapping its ErrorID to a panel type through two static tables,
 * then queuing that panel on the main thread with no data context. Handle returns false when the
 * error ID has no table entry. It returns true as soon as the panel is scheduled, before the
 * queuing and logging actually run.
 */
using System;
using GameShared;
using GameShared.Error;
using GameShared.StaticData;
using Turbine;
using Turbine.Logging;
using Turbine.Unity;

namespace GameClient.Error
{
    public class GenericPanelErrorDisplay : IErrorHandler<GenericPanelErrorStatus>
    {
        public bool Handle(GameException<GenericPanelErrorStatus> error)
        {
            PanelType type;
            if (!TryGetPanelForError(error.status, out type))
            {
                return false;
            }
            MonoBehaviourHost.Instance.InvokeOnMainThread(() =>
            {
                var options = new PanelOptions();
                options.panelType = type;
                var panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
                panelService.PanelViewQueue.EnqueuePanel(options);
                LogError(error);
            });

            return true;
        }

        private void LogError(GameException<GenericPanelErrorStatus> error)
        {
            ILogger logger = LogManager.GetLogger<GenericPanelErrorDisplay>();
            logger.Debug(String.Format("Error Panel Displayed {0}: {1}", error.status, error));
        }

        /// <summary>
        /// Two lookups happen here. The ErrorID gives a PanelID in GenericPanelErrorTable, and that
        /// PanelID gives a PanelConfig whose PanelType string is parsed into the enum by exact
        /// name. A missing error entry yields Empty and false. A missing panel config throws
        /// NullReferenceException, and an unknown type name makes Enum.Parse throw
        /// ArgumentException; both escape Handle.
        /// </summary>
        private bool TryGetPanelForError(GenericPanelErrorStatus errorStatus, out PanelType type)
        {
            GenericPanelErrorTable panelErrorTable = StaticDataProvider.Get<GenericPanelErrorTable>();
            GenericPanelErrorData errorData;
            if (!panelErrorTable.TryGet(errorStatus.ErrorID, out errorData))
            {
                type = PanelType.Empty;
                return false;
            }

            var panelConfigTable = StaticDataProvider.Get<PanelConfigTable>();
            PanelConfig config;
            if (!panelConfigTable.TryGet(errorData.PanelID, out config))
            {
                throw new NullReferenceException(String.Format("Error: panel not found: {0}, requested by Error Type: {1}", errorData.PanelID, errorData.DID));
            }
            type = (PanelType)Enum.Parse(typeof(PanelType), config.PanelType);
            return true;
        }
    }
}
