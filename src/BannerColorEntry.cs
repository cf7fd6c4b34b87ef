/*
 * View model for one color in the banner color list. Selecting it writes its DID into the parent
 * list view, whose setter recomputes IsSelected on every sibling. It then asks the BannerCamera
 * registered on PlayerModel for a new snapshot.
 */
using GameClient;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using UnityEngine;

public class BannerColorEntry : NotificationObject
{
    public BannerColorListView ParentListView;

    private BannerColor color;
    private bool isSelected;

    private ICommand selectColorCommand;

    public BannerColor Color
    {
        get { return color; }
        set { this.SetProperty(ref color, value); }
    }

    public bool IsSelected
    {
        get { return isSelected; }
        set { this.SetProperty(ref isSelected, value); }
    }

    public ICommand SelectColorCommand
    {
        get
        {
            if (selectColorCommand == null)
            {
                // Created once on first access, so bindings always get the same command instance.
                selectColorCommand = new RelayCommand(arg => { SelectColor(); });
            }

            return selectColorCommand;
        }
    }

    public void UpdateIsSelected()
    {
        // ParentListView must be set before this is called.
        this.IsSelected = Color.DID == ParentListView.Color;
    }

    private void SelectColor()
    {
        ParentListView.Color = this.Color.DID;

        ServiceProvider.Current.GetRequiredService<PlayerModel>().BannerCamera.TakeSnapshot();
    }
}
