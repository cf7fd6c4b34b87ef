/*
 * Tutorial stage that finds the GameObject tagged parameters[0], checks that it has an
 * interactable Button, and finishes the stage only when that button is next clicked. The listener
 * removes itself on the first click, so finish runs once per Run call.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using GameShared;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Waits for the tagged button to be pressed before finishing.
    /// </summary>
    class StageButtonPress : ITutorialActionLogic
    {
        public void Run(string[] parameters, Action finish)
        {
            string tagName = parameters[0];

            GameObject requireButton = GameObject.FindGameObjectWithTag(tagName);

            if (requireButton == null)
            {
                throw new NullReferenceException("Failed to find game object with tag " + tagName);
            }

            Button buttonObject = requireButton.GetComponent<Button>();

            if (buttonObject == null)
            {
                throw new NullReferenceException("Failed to find button object with tag " + tagName);
            }

            // Fails up front instead of waiting on a button the player cannot press.
            if (!buttonObject.interactable )
            {
                throw new ArgumentException("Attempting to require a button press for " + requireButton + " but it's not interactable.");
            }

            
            // Declared as null first so the lambda can refer to itself when it removes the
            // listener.
            UnityAction onClickAction = null;
           

            onClickAction = () => {
                buttonObject.onClick.RemoveListener(onClickAction);
                finish();
                return;
            };

            buttonObject.onClick.AddListener(onClickAction);
        }

      
    }
}
