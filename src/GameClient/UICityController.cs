/*
 * Hides the city UI by setting its CanvasGroup alpha to 0 while either the panel view stack or the
 * feedback stack has a current panel, and sets it back to 1 when both are at None. Both stacks
 * feed one handler, which reacts only to CurrentPanelType changes. The showing flag ensures alpha
 * changes only on a real switch between the two states.
 */
using System.ComponentModel;
using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// Shows and hides city UI when panels are opened and closed
    /// </summary>
	internal class UICityController : MonoBehaviour
	{
        public CanvasGroup canvasGroup;

		private bool showing = true;

        private void Start()
        {
            PanelViewService.Current.PanelViewStack.PropertyChanged += OnPanelStackChanged;
            PanelViewService.Current.FeedbackStack.PropertyChanged += OnPanelStackChanged;
        }

        void OnPanelStackChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "CurrentPanelType")
            {
                // The sender is cast to PanelViewStack, so both stacks must be of that type.
                // Checking both stacks means closing the last feedback panel keeps the city hidden
                // while a main panel is still open.
                if (((PanelViewStack)sender).CurrentPanelType != PanelType.None
                    || PanelViewService.Current.PanelViewStack.CurrentPanelType != PanelType.None
                    || PanelViewService.Current.FeedbackStack.CurrentPanelType != PanelType.None)
                {
                    OnHideAction();
                }
                else
                {
                    OnShowAction();
                }
            }
        }

		void OnHideAction ()
		{
			if (showing) 
			{
				SetHidden (true);
				showing = false;
			}
		}

		void OnShowAction ()
		{
			if (!showing) 
			{
				SetHidden(false);
				showing = true;
			}
		}

		/// <summary>
		/// Only alpha changes. With no CanvasGroup nothing visible happens, yet the showing flag
		/// still flips.
		/// </summary>
		void SetHidden (bool shouldHide)
		{
			if (canvasGroup != null) 
			{
				if (shouldHide) {
					canvasGroup.alpha = 0;
				} else {
					canvasGroup.alpha = 1;
				}
			}
		}
    }
}
