using UnityEngine;
using System;
using Turbine.Logging;
using Turbine.Unity;
using GameShared;
using GameClient;
using Turbine.ComponentModel;

namespace GameClient
{
    /// <summary>
    /// Used to spawn a dialog on the click of this element.  Allows the developer to hard code the info about the dialog without needing a viewmodel.
    /// 
    /// This is helpful for dev dialogs and generic info dialogs.
    /// 
    /// Currently supports 2 dialog types:
    /// 
    /// Info Dialog - Modal Pop up to give the user basic information with 1 button option.
    /// Confirm Dialog - Modal Pop up to give the user information with 2 button options.
    /// </summary>
    class DialogSpawner : NotificationMonoBehaviour
    {
        [SerializeField]
        [Tooltip("The Header for the dialog (will not be set on Info Dialogs")]
        private string headerText;

        [SerializeField]
        private string confirmText;

        [SerializeField]
        [Tooltip("The Body text for a confirm dialog")]
        private string bodyText;

        [SerializeField]
        private string cancelText;

        [SerializeField]
		[Tooltip("if enabled, this will localize all of the strings in the input fields. you should put in the localization key for each string if you want this option.")]
        private bool localize = false;

        private ICommand infoDialogCommand;
		private ICommand confirmDialogCommand;

        // Use this for initialization
        private void Start()
        {
            // Fields are localized once at Start, so the commands must not be used before Start
            // runs or they show raw keys.
            if (localize)
            {
                // Empty fields and a single space are kept as they are, so a blank placeholder is
                // never looked up as a key.
                if (!string.IsNullOrEmpty(bodyText) && !bodyText.Equals(" ", StringComparison.InvariantCulture))
                    bodyText = LocalizationService.Current.Get(bodyText, true);

                if (!string.IsNullOrEmpty(headerText) && !headerText.Equals(" ", StringComparison.InvariantCulture))
                    headerText = LocalizationService.Current.Get(headerText, true);

                if (!string.IsNullOrEmpty(confirmText) && !confirmText.Equals(" ", StringComparison.InvariantCulture))
                    confirmText = LocalizationService.Current.Get(confirmText, true);

                if (!string.IsNullOrEmpty(cancelText) && !cancelText.Equals(" ", StringComparison.InvariantCulture))
                    cancelText = LocalizationService.Current.Get(cancelText, true);
            }
        }


        /// <summary>
        /// Bind to this command on the OnClick event.
        /// </summary>
        public ICommand InfoDialogCommand
        {
            get
            {
                if (infoDialogCommand == null)
                {
                    // The command is created once and reads the fields when clicked, so later text
                    // changes still show.
                    infoDialogCommand = new RelayCommand(arg =>
                    {
                        string finalBody = bodyText;
                        string finalHeader = headerText;
						// The info dialog takes no confirm or cancel text, so those fields only
						// affect the confirm dialog.
						DialogUtils.InfoDialog(finalBody, null, null, null, finalHeader);
                    });
                }

                return infoDialogCommand;
            }

        }

       /// <summary>
        /// Bind to this command on the OnClick event.
        /// </summary>
        public ICommand ConfirmDialogCommand
        {
            get
            {
                if (confirmDialogCommand == null)
                {
                    confirmDialogCommand = new RelayCommand(arg =>
                    {
                        string finalBody = bodyText;
                        string finalHeader = headerText;
                        string finalConfirmText = confirmText;
						// The confirm dialog runs no action on either button, so it serves as
						// information only.
						DialogUtils.ConfirmDialog(finalBody, null, null, finalHeader, finalConfirmText, cancelText, null, null, null, PanelType.ConfirmDialog);
                    });
                }

                return confirmDialogCommand;
            }

        }
    }
}
