/*
 * View model for one sigil choice. SelectSigil copies its DID into ParentListView.Sigil, whose
 * setter refreshes IsSelected across the list. It then requests a BannerCamera snapshot so the
 * preview image updates.
 */
using GameClient;
using GameShared;
using Turbine;
using Turbine.ComponentModel;

public class BannerSigilEntry : NotificationObject
{
    public BannerSigilListView ParentListView;

    private BannerSigil sigil;
    private bool isSelected;

    private ICommand selectSigilCommand;

    public BannerSigil Sigil
    {
        get { return sigil; }
        set { this.SetProperty(ref sigil, value); }
    }

    public bool IsSelected
    {
        get { return isSelected; }
        set { this.SetProperty(ref isSelected, value); }
    }

    public ICommand SelectSigilCommand
    {
        get
        {
            if (selectSigilCommand == null)
            {
                selectSigilCommand = new RelayCommand(arg => { SelectSigil(); });
            }

            return selectSigilCommand;
        }
    }

    public void UpdateIsSelected()
    {
        // Only the entry whose DID equals the list view's current Sigil ends up selected.
        this.IsSelected = this.Sigil.DID == ParentListView.Sigil;
    }

    private void SelectSigil()
    {
        ParentListView.Sigil = this.Sigil.DID;

        ServiceProvider.Current.GetRequiredService<PlayerModel>().BannerCamera.TakeSnapshot();
    }
}
