/*
 * A dialog model for a tutorial do-or-skip prompt. Initialize takes the tutorial command as its
 * argument and uses the command stage's string key as the body text. Confirm runs the tutorial and
 * cancel skips it, both through that command, after which the reference is dropped. The text
 * fields hold string keys rather than display text.
 */
using GameClient;
using GameShared;
using Turbine.Bindings;
using Turbine.ComponentModel;
using UnityEngine;

public class DoOrSkipConfirmationModel : NotificationObject, IInitializable
{
    private Assets.Scripts.Tutorial.Commands.TutorialCommandDoOrSkip command;
    private string bodyText;
    protected string cancelText = "TUTORIAL_DOORSKIP_SKIP";
    private string confirmText = "TUTORIAL_DOORSKIP_DO";
    private string headerText = "TUTORIAL_DOORSKIP_TITLE";
    private ICommand confirmDialogCommand;
    private ICommand cancelDialogCommand;

    public void Initialize(object arg, object panelType)
    {
        // The argument must be a TutorialCommandDoOrSkip, or the cast throws InvalidCastException.
        this.command = (Assets.Scripts.Tutorial.Commands.TutorialCommandDoOrSkip)arg;
        this.BodyText = this.command.Stage.StringKey;
    }

    public string BodyText
    {
        get { return bodyText; }
        set { SetProperty(ref bodyText, value, "BodyText"); }
    }

    public virtual string CancelText
    {
        get { return cancelText; }
        set { SetProperty(ref cancelText, value, "CancelText"); }
    }

    public string ConfirmText
    {
        get { return confirmText; }
        set { SetProperty(ref confirmText, value, "ConfirmText"); }
    }
    public string HeaderText
    {
        get { return headerText; }
        set { SetProperty(ref headerText, value, "HeaderText"); }
    }
    public ICommand ConfirmDialogCommand
    {
        get
        {
            if (confirmDialogCommand == null)
            {
                confirmDialogCommand = new RelayCommand(
                    arg =>
                    {
                        CloseDialog();
                    }
                );
            }
            return confirmDialogCommand;
        }
    }

    public void CloseDialog()
    {
        this.command.DoTutorial();
        // The reference is cleared here and in CancelDialog, so only one of the two can run after
        // each Initialize; a second call would throw NullReferenceException.
        this.command = null;
    }

    public ICommand CancelDialogCommand
    {
        get
        {
            if (cancelDialogCommand == null)
            {
                cancelDialogCommand = new RelayCommand(
                    arg =>
                    {
                        this.CancelDialog();
                    }
                );
            }
            return cancelDialogCommand;
        }
    }

    public void CancelDialog()
    {
        this.command.SkipTutorial();
        this.command = null;
    }

}
