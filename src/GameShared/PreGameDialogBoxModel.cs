/*
 * A view model for a two-button dialog. The constructor sets the title, description and button
 * texts through the notifying setters and stores one callback per button. Each button command is a
 * relay command created on first read; it ignores its argument and invokes the matching callback,
 * doing nothing when that callback is null. Nothing here is serialized, and no command is looked
 * up by name.
 */
using System;

using Turbine;
using Turbine.ComponentModel;

namespace GameShared
{
    public class PreGameDialogBoxModel : NotificationObject
    {
        /// Action to run when the deny option is selected
        private Action OnDeny = null;

        /// Action to run when the confirm option is selected
        private Action OnConfirm = null;

        protected string panelTitle = string.Empty;

        protected string descriptionText = string.Empty;

        protected string denyButtonText = string.Empty;

        /// <summary>
        /// Created by DenyDialogCommand on first read and returned unchanged afterwards.
        /// </summary>
        protected Turbine.ComponentModel.ICommand denyDialogCommand;

        protected string confirmButtonText = string.Empty;

        protected Turbine.ComponentModel.ICommand confirmDialogCommand;

        public PreGameDialogBoxModel(string title, string description, string confirmText, Action confirmAction, string denyText, Action denyAction)
        {
            // Fill the dialog box with the appropriate text and action callbacks
            this.PanelTitle = title;
            this.DescriptionText = description;
            this.ConfirmButtonText = confirmText;
            // The callbacks are private with no setter, so they stay fixed for the model's
            // lifetime.
            this.OnConfirm = confirmAction;
            this.DenyButtonText = denyText;
            this.OnDeny = denyAction;
        }

        public virtual string PanelTitle
        {
            get
            {
                return panelTitle;
            }

            set
            {
                SetProperty(ref panelTitle, value, "PanelTitle");
            }
        }

        public virtual string DescriptionText
        {
            get
            {
                return descriptionText;
            }

            set
            {
                SetProperty(ref descriptionText, value, "DescriptionText");
            }
        }

        public virtual string DenyButtonText
        {
            get
            {
                return denyButtonText;
            }

            set
            {
                SetProperty(ref denyButtonText, value, "DenyButtonText");
            }
        }

        public virtual Turbine.ComponentModel.ICommand DenyDialogCommand
        {
            get
            {
                if (denyDialogCommand == null)
                {
                    // The command argument is discarded, so a binding needs no command parameter.
                    denyDialogCommand = new Turbine.ComponentModel.RelayCommand((arg) =>
                        DenyDialog());
                }
                return denyDialogCommand;
            }
        }

        private void DenyDialog()
        {
            if (OnDeny != null)
                OnDeny();
        }

        public virtual string ConfirmButtonText
        {
            get
            {
                return confirmButtonText;
            }

            set
            {
                SetProperty(ref confirmButtonText, value, "ConfirmButtonText");
            }
        }

        public virtual Turbine.ComponentModel.ICommand ConfirmDialogCommand
        {
            get
            {
                if (confirmDialogCommand == null)
                {
                    // Same pattern as the deny command: built once and cached.
                    confirmDialogCommand = new Turbine.ComponentModel.RelayCommand((arg) =>
                        ConfirmDialog());
                }
                return confirmDialogCommand;
            }
        }

        private void ConfirmDialog()
        {
            if (OnConfirm != null)
                OnConfirm();
        }
    }
}
