/*
 * View model for one background pattern. Selecting it stores its DID as the parent list view's
 * Background, which rechecks IsSelected for every entry. It then triggers a snapshot on the
 * BannerCamera registered with PlayerModel.
 */
using GameClient;
using GameShared;
using Turbine;
using Turbine.ComponentModel;

public class BannerPatternEntry : NotificationObject
{
    public BannerPatternListView ParentListView;

    private BannerBackground background;
    private bool isSelected;

    private ICommand selectPatternCommand;

    public BannerBackground Background
    {
        get { return background; }
        set { this.SetProperty(ref background, value); }
    }

    public bool IsSelected
    {
        get { return isSelected; }
        set { this.SetProperty(ref isSelected, value); }
    }

    public ICommand SelectPatternCommand
    {
        get
        {
            if (selectPatternCommand == null)
            {
                // Built lazily and cached, so every read returns the same command.
                selectPatternCommand = new RelayCommand(arg => { SelectPattern();});
            }

            return selectPatternCommand;
        }
    }

    public void UpdateIsSelected()
    {
        this.IsSelected = this.Background.DID == ParentListView.Background;
    }

    private void SelectPattern()
    {
        ParentListView.Background = this.Background.DID;

        // Relies on a BannerCamera having registered itself on PlayerModel in its Awake.
        ServiceProvider.Current.GetRequiredService<PlayerModel>().BannerCamera.TakeSnapshot();
    }
}
