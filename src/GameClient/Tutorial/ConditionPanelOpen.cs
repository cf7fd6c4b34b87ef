/*
 * Tutorial condition that parses parameters[0] as a PanelType name and is true only when that
 * panel is the current panel on the panel stack.
 */
using System;

using GameShared;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Check to see if the provided panel type is open.
    /// </summary>
    class ConditionPanelOpen : ITutorialConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            PanelType panelType = PanelType.Empty;
           
            try
            {
                panelType = (PanelType)Enum.Parse(typeof(PanelType),parameters[0]);
            }
            catch
            {
                // An unknown or unparsable name is rethrown as an ArgumentException that names it.
                throw new ArgumentException("Attempted to condition on panel open for " + parameters[0] + " but that's an invalid panel type.");
            }

            return panelType == PanelViewService.Current.PanelViewStack.CurrentPanelType;
            
        }
    }
}
