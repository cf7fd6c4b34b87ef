/*
 * One row of a research level table. It holds a level, the power at that level and the formatted
 * property values, and marks whether it is the focused research's current level. The owning
 * ResearchPropertyManager creates it and then calls SetProperties or SetTraining. Each of those
 * refreshes Selected and Power from the manager's FocusResearch before rebuilding Properties.
 */
using GameShared;
using GameClient;
using Turbine.Collections;
using Turbine.ComponentModel;

public class ResearchPropertyEntry : NotificationObject
{
	private ResearchPropertyManager manager;

	private int level;

	private int power;

	private NotifyList<string> properties = new NotifyList<string>();

	private bool highlightRow;

	private bool selected;

	public int Level
	{
		get
		{
			return level;
		}
		set
		{
			SetProperty(ref level, value, "Level");
		}
	}

	public int Power
	{
		get
		{
			return power;
		}
		set
		{
			SetProperty(ref power, value, "Power");
		}
	}

	public bool HighlightRow
	{
		get
		{
			return highlightRow;
		}
		set
		{
			SetProperty(ref highlightRow, value, "HighlightRow");
		}
	}

	public bool Selected
	{
		get
		{
			return selected;
		}
		set
		{
			SetProperty(ref selected, value, "Selected");
		}
	}

	public NotifyList<string> Properties
	{
		get
		{
			return properties;
		}
		set
		{
			SetProperty(ref properties, value, "Properties");
		}
	}

	public ResearchPropertyEntry(int lvl, ResearchPropertyManager mgr)
	{
		Level = lvl;
		// Even levels are highlighted, so rows 2 and 4 alternate with rows 1 and 3.
		HighlightRow = 0 == Level % 2;
		manager = mgr;
	}

	public void SetProperties(PropertyModder propModder)
	{
		CheckSelected();
		UpdatePower();

		properties.Clear();

		if (propModder == null || propModder.PropMods.Count == 0)
		{
			return;
		}

		ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
		PropertyTable pt = StaticDataProvider.Get<PropertyTable>();

		for (int i = 0; i < propModder.PropMods.Count; i++)
		{
			IProgression currentProgression = progressionTable.Get(propModder.PropMods[i].Progression);

			// Progressions that are not long-valued are cast to double-valued ones, and the cast
			// throws for any other type.
			if (currentProgression is IProgression<long>)
			{
				IProgression<long> tp = (IProgression<long>)currentProgression;
				if (pt.Get(propModder.PropMods[i].Property).Percentage)
				{
					// Progressions are indexed from 0 while levels start at 1, hence level - 1.
					// Percentage properties are scaled by 100, so 0.25 at level 3 shows as +25%.
					Properties.Add(string.Format("+{0}%", tp.GetValue(level - 1) * 100));
				}
				else
				{
					Properties.Add(tp.GetValue(level - 1).ToString());
				}
			}
			else
			{
				IProgression<double> tp = (IProgression<double>)currentProgression;
				if (pt.Get(propModder.PropMods[i].Property).Percentage)
				{
					Properties.Add(string.Format("+{0}%", tp.GetValue(level - 1) * 100));
				}
				else
				{
					Properties.Add(tp.GetValue(level - 1).ToString());
				}
			}
		}
	}

	public void SetTraining()
	{
		CheckSelected();
		UpdatePower();

		properties.Clear();

		// Training rows show one blank value in place of property values.
		Properties.Add(" ");
	}

	void CheckSelected()
	{
		Selected = Level == manager.FocusResearch.Level;
	}

	void UpdatePower()
	{
		DataID DID = manager.FocusResearch.TechStaticData.PowerProgressionDID;
		ProgressionTable tmptable = StaticDataProvider.Get<ProgressionTable>();

		IProgression<long> tmpResults = tmptable.Get<long>(DID);
		// Power is read from a long progression at Level - 1 and narrowed to int.
		Power = (int)tmpResults.GetValue(Level - 1);
	}
}
