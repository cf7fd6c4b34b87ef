/*
 * Stage action that shows a character text dialog and finishes only when the player presses the
 * dialog's button. Run parses the text ID plus optional position and dim flags, resolves the text
 * from static data and registers itself as a dependency. It then gets or creates the dialog panel,
 * configures it and, once the panel is showing, hooks the tagged button so a click calls finish.
 * On failure it hides the panel, deregisters and finishes anyway; Cleanup hides the panel and
 * always finishes.
 */
using System;
using GameShared;
using GameShared.ClientLogic;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient
{
    internal class StageShowDialog : IClientActionLogic
    {
        /// <summary>
        /// Named vertical placements accepted as stage parameters; ParseParameters maps each one to
        /// a fixed offset.
        /// </summary>
        public enum DialogPosition
        {
            LowPosition,
            MidPosition,
            HighPosition
        }

        private const string PropertyNameCurrentPanelType = "CurrentPanelType";
        private const string PropertyNameDialogBox = "CharacterTextDialogBox";

        private readonly Turbine.Logging.ILogger Logger = LogManager.GetLogger<StageShowDialog>();

        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            DataID characterText;
            float offset;
            bool dimBackground;
            ParseParameters(parameters, out characterText, out offset, out dimBackground);

            CharacterText charText;

            try
            {
                charText = StaticDataProvider.Get<CharacterTextTable>().Get(characterText);
            }
            catch (ArgumentException)
            {
                // A missing text entry is rethrown synchronously with its name, before any
                // dependency is registered.
                throw new ArgumentException(string.Format("Stage asked for character text entry for [{0}] but that doesn't exist.", characterText.Name));
            }

            dependencyRegistration.RegisterDependency(this);

            CharacterTextDialog panel = null;

            PanelViewService.Current.GetAnyOrCreatePanelViewDeferred(PanelType.CharacterTextDialog)
                .Then((PanelView panelView) =>
                {
                    panel = panelView as CharacterTextDialog;
                    panel.Initialize(charText, PanelType.CharacterTextDialog);

                    // Zero means no position was given or parsed, so the panel keeps its own
                    // default placement.
                    if (offset != 0.0f)
                    {
                        panel.DialogPosition = Vector3.up * offset;
                    }

                    panel.DimBackground = dimBackground;

                    // An already visible panel gets its button hooked immediately. Otherwise the
                    // button is hooked only after the show completes, when the callback runs.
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
                })
                .Catch((Exception ex) =>
                {
                    if (panel != null)
                    {
                        panel.Hide();
                    }

                    // On this failure path the dependency registered above is released and finish
                    // still runs, so the stage is not left waiting.
                    dependencyRegistration.DeregisterDependency(this);

                    Logger.Error("Attempting to show dialog failed.");
                    finish();
                });
        }

        public void Cleanup(Action finish)
        {
            PanelViewService.Current.GetAnyOrCreatePanelViewDeferred(PanelType.CharacterTextDialog)
                .Then((panelView) =>
                {
                    panelView.Hide();
                })
                .Always((exc) =>
                {
                    finish();
                });
        }

        /// <summary>
        /// parameters[0] must be the text ID. Each later entry is either "WithoutDim", compared
        /// ignoring case, or a DialogPosition name, matched case-sensitively; anything else is
        /// ignored. A later position overrides an earlier one, so {id, "LowPosition",
        /// "HighPosition", "withoutdim"} gives an offset of 200 with no dimming.
        /// </summary>
        private void ParseParameters(string[] parameters, out DataID characterText, out float offset, out bool dimBackground)
        {
            characterText = DataID.GetOrCreate(parameters[0]);
            offset = 0.0f;
            dimBackground = true;

            for (int i = 1; i < parameters.Length; i++)
            {
                var loc = parameters[i];

                if (loc.Equals("WithoutDim", StringComparison.OrdinalIgnoreCase))
                {
                    dimBackground = false;
                }
                else
                {
                    try
                    {
                        var pos = (DialogPosition)Enum.Parse(typeof(DialogPosition), loc);

                        switch (pos)
                        {
                            case DialogPosition.LowPosition:
                                offset = -800f;
                                break;
                            case DialogPosition.MidPosition:
                                offset = -350f;
                                break;
                            case DialogPosition.HighPosition:
                                offset = 200;
                                break;
                            default:
                                offset = 0f;
                                break;
                        }
                    }
                    catch
                    {
                        //Something went wrong parsing. Default to 0 offset
                    }
                }
            }
        }

        /// <summary>
        /// Finds the dialog button by tag and adds a click listener. It throws when the tagged
        /// object is missing, has no Button component or is not interactable.
        /// </summary>
        private void RegisterForButton(PanelView panelView, Action finish)
        {
            GameObject panelButton = GameObject.FindGameObjectWithTag(PropertyNameDialogBox);

            if (null == panelButton)
            {
                throw new Exception(string.Format("Stage asked for a gameObject with the tag [{0}] but it does not exist", PropertyNameDialogBox));
            }

            Button button = panelButton.GetComponent<Button>();

            if (null == button)
            {
                throw new Exception(string.Format("Stage asked for [{0}] but it doesn't have a button component", panelButton.name));
            }

            if (!button.interactable)
            {
                throw new NullReferenceException("Attempting to require a button press for " + panelButton.name + " but it's not interactable.");
            }

            UnityEngine.Events.UnityAction onClickAction = null;

            // The listener removes itself before calling finish, so repeated clicks call finish
            // only once per registration.
            onClickAction = () =>
            {
                button.onClick.RemoveListener(onClickAction);
                finish();
            };

            button.onClick.AddListener(onClickAction);
        }
    }
}
