/*
 * Exposes a bindable command that clears the panel stack and then moves the active game camera to
 * focus on Target's position. The command is created the first time it is read and reused after
 * that, and it ignores its argument.
 */
using Turbine;
using Turbine.ComponentModel;
using Turbine.Unity;
using UnityEngine;

public class FocusOnGameObjectCommand : NotificationMonoBehaviour
{
    private GameObject target;

    private ICommand focusCommand;

    public GameObject Target
    {
        get
        {
            return target;
        }
        set
        {
            SetProperty<GameObject>(ref target, value);
        }
    }

    /// <summary>
    /// Exposed to the markup to activate a camera focus
    /// </summary>
    public ICommand FocusCommand
    {
        get
        {
            if (focusCommand == null)
            {
                focusCommand = new RelayCommand((arg) =>
                    {
                        FocusNow();
                    });
            }
            return focusCommand;
        }
    }

    private void FocusNow()
    {
        //remove any existing panels on focus
        ServiceProvider.Current.GetRequiredService<GameClient.PanelViewService>().PanelViewStack.ClearPanels();

        var camera = GameClient.CameraCollectionService.Current.GetActiveCamera<GameClient.GameCameraDirector>();
        // Target is read without a null check, so it must be assigned before the command runs.
        camera.AnimationControl.FocusPoint(Target.transform.position);
    }
}
