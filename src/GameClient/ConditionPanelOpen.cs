/*
 * Checks which panel is on top of the panel view stack. With one parameter the current panel type
 * must match it. With a second parameter the current panel's selected tab must also be of that
 * second type. Either name failing to parse as a PanelType throws an ArgumentException, and the
 * condition is never met while a panel push is still pending.
 */
using System;
using GameShared;
using GameShared.ClientLogic;

namespace GameClient
{
    internal class ConditionPanelOpen : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            var panelType = PanelType.Empty;

            try
            {
                panelType = (PanelType)Enum.Parse(typeof(PanelType), parameters[0]);
            }
            catch
            {
                throw new ArgumentException("Attempted to condition on panel open for " + parameters[0] + " but that's an invalid panel type.");
            }

            if (PanelViewService.Current.PanelViewStack.PushPanelPromisePending)
            {
                return false;
            }

            if (parameters.Length == 1)
            {
                return panelType == PanelViewService.Current.PanelViewStack.CurrentPanelType;
            }
            else
            {
                var optionalPanelType = PanelType.Empty;

                try
                {
                    optionalPanelType = (PanelType)Enum.Parse(typeof(PanelType), parameters[1]);
                }
                catch
                {
                    throw new ArgumentException("Attempted to condition on panel open / tab for " + parameters[1] + " but that's an invalid panel type.");
                }

                // Any length above one takes this branch, and parameters past the second are
                // ignored. A null selected tab fails the check rather than throwing.
                return PanelViewService.Current.PanelViewStack.CurrentPanelType == panelType
                         && PanelViewService.Current.PanelViewStack.CurrentPanelOptions.CurrentlySelectedTab != null
                         && PanelViewService.Current.PanelViewStack.CurrentPanelOptions.CurrentlySelectedTab.panelType == optionalPanelType;
            }
        }
    }
}
