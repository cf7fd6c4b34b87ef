/*
 * Builds the level-by-level property table for a research item. Setting FocusResearch, usually
 * through Initialize, resets Headers and Properties, creates one ResearchPropertyEntry per rank,
 * then fills the column headers and each row's values from the research's property modder. Entries
 * read FocusResearch back from this manager, so it must be set before they are filled.
 */
using UnityEngine;
using Turbine;
using Turbine.Unity;
using GameShared;
using GameClient;
using Turbine.Collections;

public class ResearchPropertyManager : NotificationMonoBehaviour, IInitializable
{
	private ResearchModelEntry focusResearch;

	private NotifyList<ResearchPropertyEntry> properties;

	private NotifyList<string> headers = new NotifyList<string>();

	public void Initialize (object arg, object panelType)
	{
		FocusResearch = (ResearchModelEntry)arg;
	}

	public ResearchModelEntry FocusResearch
	{
		get
		{
			return focusResearch;
		}
		set
		{
			// The table is rebuilt only when the value actually changes; reassigning the same
			// research keeps the current rows.
			if(SetProperty(ref focusResearch, value, "FocusResearch"))
			{
				Headers = new NotifyList<string>();
				Properties = new NotifyList<ResearchPropertyEntry>();

				UpdateProperties();
			}
		}
	}

	public NotifyList<ResearchPropertyEntry> Properties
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

	public NotifyList<string> Headers
	{
		get
		{
			return headers;
		}
		set
		{
			SetProperty(ref headers, value, "Headers");
		}
	}

	private void UpdateProperties()
	{
		// Writes the field directly, so no change notification fires until UpdateEntries raises
		// Properties.
		properties = new NotifyList<ResearchPropertyEntry>();

		int maxLevel = FocusResearch.TechStaticData.MaxRanks;
		// Levels run from 1 to MaxRanks, so MaxRanks 3 gives rows 1, 2 and 3.
		for (int i = 0; i < maxLevel; i++)
		{
			Properties.Add(new ResearchPropertyEntry(i + 1, this));
		}

		PropertyModderTable propTable = StaticDataProvider.Get<PropertyModderTable>();
		PropertyModder modder = propTable.Get(FocusResearch.TechStaticData.DID);

		UpdateHeaders(modder);
		UpdateEntries(modder);
	}

	void UpdateHeaders(PropertyModder propModder)
	{
		// With no modder or no modifiers, the headers stay empty. Each entry still clears its
		// values in SetProperties.
		if(propModder == null || propModder.PropMods.Count == 0)
		{
			return;
		}


		for(int i = 0; i < propModder.PropMods.Count; i++)
		{
			DataID propID = propModder.PropMods[i].Property;

			Headers.Add(StaticDataProvider.Get<PropertyTable>().Get(propID).Name);
		}
	}

	void UpdateEntries(PropertyModder propModder)
	{
		for(int i = 0; i < Properties.Count; i++)
		{
			Properties[i].SetProperties(propModder);
		}

		RaisePropertyChanged("Properties");
	}

}
