/*
 * Holds one property's value before and after an equipment upgrade, read from a property
 * progression when the object is built and exposed as change-notifying properties for binding. The
 * property's static data is looked up by the progression's property ID.
 */
using GameShared;
using Turbine.ComponentModel;

public class ForgeEquipmentUpgradeStatEntry : NotificationObject
{
	public ForgeEquipmentUpgradeStatEntry(PropertyModderEntry propProg, int level)
	{
		this.PropertyStaticData = StaticDataProvider.Get<PropertyTable>().Get((long)propProg.Property);
		// The progression is zero based, so for level 3 the current value is read at index 2 and
		// the next value at index 3.
		this.CurrentValue = (int)propProg.GetLongProgressionValue((long)(level - 1));
		// Both long progression values are cast to int and read only here; setting the properties
		// later does not consult the progression again.
		this.NextValue = (int)propProg.GetLongProgressionValue((long)level);
	}

	public Property PropertyStaticData
	{
		get
		{
			return this.propertyStaticData;
		}
		set
		{
			this.SetProperty<Property>(ref this.propertyStaticData, value, "PropertyStaticData", null);
		}
	}

	public int CurrentValue
	{
		get
		{
			return this.currentValue;
		}
		set
		{
			this.SetProperty<int>(ref this.currentValue, value, "CurrentValue", null);
		}
	}

	public int NextValue
	{
		get
		{
			return this.nextValue;
		}
		set
		{
			this.SetProperty<int>(ref this.nextValue, value, "NextValue", null);
		}
	}

	private Property propertyStaticData;

	private int currentValue;

	private int nextValue;
}
