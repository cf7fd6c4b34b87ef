/*
 * Keeps bindable copies of the player's march counts and the driven trap capacity, plus a
 * localized march title built from the two counts. Start subscribes to the march cache and the
 * trap-capacity property entry, then pulls current values once; OnDestroy detaches both.
 */
using GameClient;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Unity;

public class ArmyPanelManager : NotificationMonoBehaviour
{
    private int marchesActive;
    private int marchesMax;
    private string marchesTitle;
    protected PropertyModelEntry drivenTrapCapacityProperty;
    private int trapCapacity;

    public int MarchesActive
    {
        get { return marchesActive; }
        set
        {
            // The title is rebuilt only when SetProperty returns true, so assigning the same count
            // again does not reformat it.
            if (SetProperty(ref marchesActive, value, nameof(MarchesActive)))
            {
                UpdateMarchTitle();
            }
        }
    }

    public int MarchesMax
    {
        get { return marchesMax; }
        set
        {
            if (SetProperty(ref marchesMax, value, nameof(MarchesMax)))
            {
                UpdateMarchTitle();
            }
        }
    }

    public string MarchesTitle
    {
        get { return marchesTitle; }
        set { SetProperty(ref marchesTitle, value, nameof(MarchesTitle)); }
    }

    public int TrapCapacity
    {
        get { return trapCapacity; }
        set { SetProperty(ref trapCapacity, value, nameof(TrapCapacity)); }
    }

    private void Start()
    {
        MyMarchesCache.Current.OnMarchesUpdated += MyMarchesCache_OnMarchesUpdated;
        // Kept in a field so OnDestroy can detach from the same entry it subscribed to.
        drivenTrapCapacityProperty = ServiceProviderExtensions.GetRequiredService<PropertyModel>(ServiceProvider.Current).GetPropertyModelEntry(ReservedDataID.Driven_TrapCapacity);
        drivenTrapCapacityProperty.PropertyChanged += TrapCapacity_PropertyChanged;

        // The handlers only run on later changes, so they are called once here to seed the current
        // values.
        MyMarchesCache_OnMarchesUpdated();
        TrapCapacity_PropertyChanged(this, null);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MyMarchesCache.Current.OnMarchesUpdated -= MyMarchesCache_OnMarchesUpdated;
        // This is null when OnDestroy runs without Start having run, and then the unsubscribe is
        // skipped.
        if (drivenTrapCapacityProperty != null)
        {
            drivenTrapCapacityProperty.PropertyChanged -= TrapCapacity_PropertyChanged;
        }
    }

    private void UpdateMarchTitle()
    {
        // The localized template receives the active count as argument 0 and the maximum as
        // argument 1.
        MarchesTitle = string.Format(LocalizationService.Current.Get("TIMERS_MARCHESACTIVE"), MarchesActive, MarchesMax);
    }

    private void MyMarchesCache_OnMarchesUpdated()
    {
        // The max is assigned before the active count. Each setter reformats the title on change,
        // so a refresh that changes both formats it twice and ends with both new values.
        MarchesMax = MyMarchesCache.Current.MarchesMax;
        MarchesActive = MyMarchesCache.Current.MarchesOutAndCreating;
    }

    protected void TrapCapacity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The cast drops any fractional part of the property value, so 12.9 becomes 12.
        TrapCapacity = (int)drivenTrapCapacityProperty.PropertyValue;
    }
}
