/*
 * Wraps a Unity Slider so a troop count stays within 0 to MaxQuantity and can rise by at most
 * MaxAvailable per change, while decreases are free. ValueChanged intercepts every slider move,
 * clamps increases and pushes the result back onto the slider. SliderValue is the stored count,
 * and SetValue runs typed input through the same rules.
 */
using Turbine.ComponentModel;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class TroopSlider : NotificationMonoBehaviour
{
    private Slider sliderControl;
    private int maxQuantity;
    private int maxAvailable;
    private int sliderValue;
    /// <summary>
    /// Guards against re-entry, because writing SliderControl.value inside ValueChanged raises
    /// onValueChanged again.
    /// </summary>
    private bool changingValue;

    public Slider SliderControl
    {
        get
        {
            if(sliderControl == null)
            {
                sliderControl = GetComponent<Slider>();
            }
            return sliderControl;
        }
    }

    public int MaxQuantity
    {
        get { return maxQuantity; }
        set
        {
            int oldMax = maxQuantity;
            if (SetProperty(ref maxQuantity, value))
            {
                Refresh();

                //Ensure we don't invalidate our current selections.
                if(sliderValue > oldMax)
                {
                    // The slider clamps its value to its range, so a stored count above oldMax was
                    // shown capped and is pushed again here. Example: oldMax 5, stored 8 and new
                    // max 10 move the handle to 8.
                    SliderControl.value = sliderValue;
                }
            }
        }
    }

    public int MaxAvailable
    {
        get { return maxAvailable; }
        set
        {
            if (SetProperty(ref maxAvailable, value))
            {
                Refresh();
            }
        }
    }

    public int SliderValue
    {
        get { return sliderValue; }
        set
        {
            if (SetProperty(ref sliderValue, value))
            {
                Refresh();
                SliderControl.value = sliderValue;
            }
        }
    }

    private void Awake()
    {
        SliderControl.onValueChanged.AddListener(ValueChanged);
    }

    private void OnEnable()
    {
        Refresh();
    }

    private void ValueChanged(float newValue)
    {
        if (!changingValue)
        {
            changingValue = true;

            // Example: stored 3, MaxAvailable 2, drag to 8. The diff of 5 is clamped to 2, so the
            // count becomes 5 and the handle snaps back to 5. The float is truncated, so a drag to
            // 4.9 from 3 gives a diff of 1.
            if (MaxAvailable > 0 && newValue > sliderValue)
            {
                int diff = (int)newValue - sliderValue;

                if (diff > MaxAvailable)
                    diff = MaxAvailable;

                SliderValue += diff;
                SliderControl.value = SliderValue;
            }
            else if (newValue < sliderValue)
            {
                // Decreases are never limited, so the count follows the handle down.
                SliderValue = (int) newValue;
            }
            else
            {
                // Reached when the value is unchanged, or on an increase while MaxAvailable is 0
                // or less; the handle snaps back to the stored count.
                SliderControl.value = SliderValue;
            }

            Refresh(); //Just in case we changed the value
            changingValue = false;
        }
    }

    private void Refresh()
    {
        this.SliderControl.maxValue = MaxQuantity;
        this.SliderControl.minValue = 0;
    }

    public void SetValue(string valueString)
    {
        // int.Parse throws FormatException for non-numeric text.
        int value = int.Parse(valueString);
        int prevValue = this.SliderValue;

        // Zeroing first makes ValueChanged treat the input as an increase from 0, so it is capped
        // by MaxAvailable. With MaxAvailable 4, input "10" gives 4.
        this.SliderValue = 0;

        ValueChanged(value);

        // If that left the count at 0, for instance because MaxAvailable is 0, the earlier
        // non-zero count is restored.
        if (prevValue != 0 && this.SliderValue == 0)
            this.SliderValue = prevValue;
    }
}
