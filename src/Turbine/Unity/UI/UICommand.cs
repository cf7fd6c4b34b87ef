/*
 * Connects an ICommand to a Button or Toggle on the same GameObject. A click or value change
 * executes the command, and the control's interactable state follows CanExecute. A Button takes
 * priority over a Toggle, and if neither is present nothing is wired. The hasStarted flag keeps
 * Refresh from doing anything until Start has run, and it is cleared again after deserialization.
 * OnDestroy removes the UI listeners and clears Command.
 */
using System;
using Turbine.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

namespace Turbine.Unity.UI
{
    [AddComponentMenu("Turbine/UI/Command")]
    public class UICommand : NotificationMonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Guards Refresh so component lookups and interactable updates happen only after Start.
        /// </summary>
        private Boolean hasStarted = false;


        #region Command

        private ICommand command;

        public ICommand Command
        {
            get { return command; }
            set { SetProperty(ref command, value, "Command", OnCommandChanged); }
        }

        /// <summary>
        /// Moves the CanExecuteChanged subscription from the old command to the new one, so only
        /// the current command can change interactability.
        /// </summary>
        protected virtual void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            if (oldValue != null)
                oldValue.CanExecuteChanged -= OnCanExecuteChanged;

            if (newValue != null)
                newValue.CanExecuteChanged += OnCanExecuteChanged;

            Refresh();
        }

        private void OnCanExecuteChanged(object sender, System.EventArgs e)
        {
            Refresh();
        }

        #endregion

        #region CommandParameter

        /// <summary>
        /// Value.Undefined marks that no parameter has been set, which lets ToggleCommandParameter
        /// fall back to the toggle state.
        /// </summary>
        private object commandParameter = Value.Undefined;

        public object CommandParameter
        {
            get { return commandParameter; }
            set { SetProperty(ref commandParameter, value, "CommandParameter", OnCommandParameterChanged); }
        }

        protected virtual void OnCommandParameterChanged(object oldValue, object newValue)
        {
            Refresh();
        }

        #endregion

        #region ToggleCommandParameter

        /// <summary>
        /// An explicit CommandParameter always wins. Otherwise, on a Toggle, the boxed isOn value
        /// is used. For example, with no parameter set and the toggle switched on, the command
        /// receives true.
        /// </summary>
        public object ToggleCommandParameter
        {
            get
            {
                object value = CommandParameter;
                if (value == Value.Undefined)
                {
                    Toggle toggle = GetComponent<Toggle>();
                    if (toggle != null)
                        value = toggle.isOn;
                }
                return value;
            }
        }

        #endregion

        #region Unity

        /// <summary>
        /// The Toggle is wired only when no Button is present, the same order OnDestroy and Refresh
        /// use.
        /// </summary>
        protected virtual void Start()
        {
            hasStarted = true;

            Button button = GetComponent<Button>();
            if (button != null)
                button.onClick.AddListener(OnClick);
            else
            {
                Toggle toggle = GetComponent<Toggle>();
                if (toggle != null)
                    toggle.onValueChanged.AddListener(OnValueChanged);
            }

            Refresh();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Button button = GetComponent<Button>();
            if (button != null)
                button.onClick.RemoveListener(OnClick);
            else
            {
                Toggle toggle = GetComponent<Toggle>();
                if (toggle != null)
                    toggle.onValueChanged.RemoveListener(OnValueChanged);
            }

            // Assigned through the property so its change handler can drop the CanExecuteChanged
            // subscription.
            Command = null;
        }

        #endregion

        #region Methods

        public void Refresh()
        {
            if (!hasStarted)
                return;

            Button button = GetComponent<Button>();
            if (button != null)
            {
                // A missing command yields false, which leaves the control non-interactable.
                button.interactable = Command?.CanExecute(CommandParameter) ?? false;
                return;
            }

            Toggle toggle = GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.interactable = Command?.CanExecute(ToggleCommandParameter) ?? false;
                return;
            }
        }

        private void OnClick()
        {
            Command?.Execute(CommandParameter);
        }

        /// <summary>
        /// The event's value is ignored, because ToggleCommandParameter reads isOn itself when no
        /// explicit parameter is set.
        /// </summary>
        private void OnValueChanged(Boolean value)
        {
            Command?.Execute(ToggleCommandParameter);
        }

        #endregion

        #region ISerializationCallbackReceiver

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            // Nothing.
        }

        /// <summary>
        /// Resets the started flag after deserialization, so Refresh does nothing until Start runs
        /// again.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            hasStarted = false;
        }

        #endregion
    }
}
