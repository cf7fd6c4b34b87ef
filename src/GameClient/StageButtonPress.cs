/*
 * Makes a tutorial stage wait until the player presses a specific button. Run finds the
 * interactable Button on the object tagged parameters[0], registers itself as a dependency, and
 * listens on a ClickHandlerNoDrag on that object, adding one if none exists. A press calls finish
 * and then the private Cleanup, which removes the listener, destroys only a handler this class
 * added, and deregisters the dependency. The public Cleanup runs the same teardown and then calls
 * finish. The cached fields hold this state between Run and Cleanup, so one instance tracks one
 * button at a time.
 */
using System;
using GameShared;
using GameShared.ClientLogic;
using Turbine.Json;
using Turbine.Threading.Deferrable;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameClient
{
    internal class StageButtonPress : IClientActionLogic
    {
        private Button cachedButton;
        private UnityAction onClickAction;
        private IDependencyRegistration cachedDependencyRegistration;
        private bool clickHandlerPreviouslyExisted;
        private ClickHandlerNoDrag clickHandler;

        /// <inheritdoc />
        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            var tag = parameters[0];

            var go = GameObject.FindGameObjectWithTag(tag);
            if (go == null)
            {
                throw new NullReferenceException("Failed to find game object with tag " + tag);
            }

            var button = go.GetComponent<Button>();
            if (button == null)
            {
                throw new NullReferenceException("Failed to find button object with tag " + tag);
            }

            // A button that is not interactable could never be pressed, so the stage throws at
            // once rather than waiting with no end.
            if (!button.interactable)
            {
                throw new ArgumentException("Attempting to require a button press for " + go +
                                            " but it's not interactable.");
            }

            cachedButton = button;
            cachedDependencyRegistration = dependencyRegistration;
            cachedDependencyRegistration.RegisterDependency(this);

            clickHandler = button.gameObject.GetComponent<ClickHandlerNoDrag>();
            clickHandlerPreviouslyExisted = clickHandler != null;
            if (!clickHandlerPreviouslyExisted)
            {
                clickHandler = button.gameObject.AddComponent<ClickHandlerNoDrag>();
            }
            
            // The listener goes on the handler's OnClickedWithoutDrag, so a drag does not count
            // as a press.
            onClickAction = delegate
            {
                // finish runs before teardown, so the listener is still attached while finish
                // executes.
                finish();
                Cleanup();
            };
            clickHandler.OnClickedWithoutDrag.AddListener(onClickAction);
        }

        /// <inheritdoc />
        public void Cleanup(Action finish)
        {
            // Teardown comes before finish here, the reverse of the click path. It does no harm if
            // a press already cleaned up, because each step checks its field for null first.
            Cleanup();
            finish();
        }

        /// <summary>
        /// This is our main Cleanup call that will remove our listener from the
        /// cached button and reset the cached button.
        /// </summary>
        private void Cleanup()
        {
            if (clickHandler != null)
            {
                clickHandler.OnClickedWithoutDrag.RemoveListener(onClickAction);

                if (!clickHandlerPreviouslyExisted)
                {
                    UnityEngine.Object.Destroy(clickHandler);
                }
                
                clickHandler = null;
            }
            
            if (cachedButton != null)
            {
                cachedButton.onClick.RemoveListener(onClickAction);
                cachedButton = null;
            }
            
           
            if (cachedDependencyRegistration != null)
            {
                cachedDependencyRegistration.DeregisterDependency(this);
                cachedDependencyRegistration = null;
            }
        }
    }
}
