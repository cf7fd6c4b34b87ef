/*
 * Hidden button that opens the FTUE control box on a double click. Two clicks within half a second
 * show the control box's first child, mark the box Opened and hide this button.
 */
using GameClient;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.StaticResources;
using UnityEngine;

public class FTUEControlPanelButton : MonoBehaviour
{
    private ICommand clickCommand;
    public FTUEControlPanelButton()
    {
    }

    private float previousClick;
    public ICommand ClickCommand
    {
        get
        {
            if (this.clickCommand == null)
            {
                this.clickCommand = new RelayCommand((arg) =>
                {
                    this.Click();
                });
            }
            return this.clickCommand;
        }
    }

    private void Click()
    {
        float time = Time.time;
        // For example, clicks at 3.0 and 3.4 seconds open the box, but a click at 3.6 after one at
        // 3.0 only starts a new half-second window.
        if (time - previousClick < .5f)
        {
            FTUEControlBoxManager.Current.Opened = true;
            FTUEControlBoxManager.Current.transform.GetChild(0).gameObject.SetActive(true);
            gameObject.SetActive(false);
        }
        else
        {
            previousClick = time;
        }
    }
}
