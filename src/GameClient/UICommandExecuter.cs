/*
 * Runs the UICommand on the same GameObject, but only when its CanExecute accepts the same
 * parameter. The component is cached in Start, so Execute relies on Start having run.
 */
using Turbine.Unity.UI;
using UnityEngine;
using UnityEngine.Events;

namespace GameClient
{
    [RequireComponent(typeof(UICommand))]
    public class UICommandExecuter : MonoBehaviour
    {
        private UICommand command;

        void Start()
        {
            this.command = GetComponent<UICommand>();
        }

        public void Execute()
        {
            if (this.command.Command.CanExecute(this.command.CommandParameter))
            {
                this.command.Command.Execute(this.command.CommandParameter);
            }
        }
    }
}
