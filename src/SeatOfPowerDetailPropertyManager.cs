/*
 * Wraps one property modifier as a bindable row. The constructor turns the entry into a
 * PropertyAmount, taking its progression value for argument 0 as the amount, and HighlightRow is a
 * separate settable flag for row styling.
 */
using GameClient;
using GameShared;
using Turbine.ComponentModel;

public class SeatOfPowerDetailPropertyManager : NotificationObject
{
    public SeatOfPowerDetailPropertyManager(PropertyModderEntry propProg)
    {
        this.PropAmount = new PropertyAmount
        {
            PropertyStaticData = propProg.PropertyInstance,
            Amount = propProg.GetDoubleProgressionValue(0L)
        };
    }

    private PropertyAmount propAmount;
    public PropertyAmount PropAmount
    {
        get { return this.propAmount; }
        set { this.SetProperty(ref this.propAmount, value); }
    }

    private bool highlightRow;
    public bool HighlightRow
    {
        get { return this.highlightRow; }
        set { this.SetProperty(ref this.highlightRow, value); }
    }
}
