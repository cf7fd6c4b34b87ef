/*
 * Lists the research entries of the "research_MaesterChain" group, fetched in Awake. Assigning the
 * list flags each entry as part of that chain, and the detail panel copies this flag into its
 * prerequisite rows.
 */
using UnityEngine.UI;

using Turbine.Unity.Styling;

using Turbine;
using GameClient;
using Turbine.ComponentModel;
using Turbine.Bindings;
using Turbine.Collections;


using ItemServiceClient;

public class ResearchMaesterChainPanelView : PanelView
{
	private NotifyList<ResearchModelEntry> researchList = new NotifyList<ResearchModelEntry>();
	public NotifyList<ResearchModelEntry> ResearchList
	{
		get { return researchList; }
		set
		{
			SetProperty(ref researchList, value);

			// A null list is stored without flagging any entries.
			if (ResearchList != null) 
			{
				foreach(ResearchModelEntry entry in ResearchList) {
					entry.IsMaesterChain = true;
				}
			}
		}
	}

	void Awake() 
	{
		NotifyList<ResearchModelEntry> researchModelEntryList;
		ServiceProvider.Current.GetRequiredService<ResearchModel>().TryGetResearch(GameShared.DataID.GetOrCreate ("research_MaesterChain"), out researchModelEntryList);
		this.ResearchList = researchModelEntryList;
	}
}
