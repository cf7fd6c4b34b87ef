/*
 * Tutorial stage that looks up a CharacterText entry by the DataID named in parameters[0], then
 * gets or creates the character text dialog panel, initializes it with that text and shows it if
 * needed. It then waits on the button of the object tagged CharacterTextDialogBox. A click hides
 * the panel, and finish runs as the hide callback, so the stage ends only after the dialog is
 * dismissed.
 */
using System;

using Turbine.Threading.Deferrable;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Shows a dialog box with the specified text.
    /// </summary>
    class StageShowDialog : GameShared.ITutorialActionLogic
    {
        protected const string PropertyNameCurrentPanelType = "CurrentPanelType";
        private const string PropertyNameDialogBox = "CharacterTextDialogBox";

        public void Run(string[] parameters, Action finish)
        {
            GameShared.DataID did = GameShared.DataID.GetOrCreate(parameters[0]);

            GameShared.CharacterText charText = null;

            // Only an ArgumentException from the table lookup is turned into a message naming the
            // DataID. Other exceptions pass through unchanged.
            try
            {
                 charText = GameShared.StaticDataProvider.Get<GameShared.CharacterTextTable>().Get((long)did);
            }
            catch(ArgumentException)
            {
                throw new ArgumentException(String.Format("Stage asked for character text entry for [{0}] but that doesn't exist.", did.Name));
            }
           

            PanelViewService.Current.GetAnyOrCreatePanelViewDeferred(PanelType.CharacterTextDialog, null).Then((panelView)=>
            {
                GameShared.IInitializable dialog = panelView as GameShared.IInitializable;
                dialog.Initialize(charText, null);
                

                // A panel that is already showing gets its button registered at once. Otherwise
                // registration waits for the show callback, so the tagged dialog box is looked up
                // only after the panel is visible.
                if (panelView.IsShowing)
                {
                    RegisterForButton(panelView, finish);
                }
                else
                {
                    panelView.Show(true, () =>
                    {
                        RegisterForButton(panelView, finish);
                    });
                }

            });

           
        }

        private void RegisterForButton(PanelView panelView, Action finish)
        {
            UnityEngine.GameObject dialog = UnityEngine.GameObject.FindGameObjectWithTag(PropertyNameDialogBox);

            if (null == dialog)
            {
                throw new Exception(String.Format("Stage asked for a gameObject with the tag [{0}] but it does not exist",PropertyNameDialogBox));
            }

            UnityEngine.UI.Button button = dialog.GetComponent<UnityEngine.UI.Button>();
            
            if(null == button)
            {
                 throw new Exception(String.Format("Stage asked for [{0}] but it doesn't have a button component", dialog.name));
            }

            //dialog must be set to interactable
            if (!button.interactable)
            {
                throw new NullReferenceException("Attempting to require a button press for " + dialog.name + " but it's not interactable.");
            }

          
            // Declared as null first so the lambda can remove itself, which makes the listener
            // fire only once.
            UnityEngine.Events.UnityAction onClickAction = null;


            onClickAction = () => {
                button.onClick.RemoveListener(onClickAction);
                panelView.Hide(true, finish);
            };

            button.onClick.AddListener(onClickAction);
        }
    }
}
