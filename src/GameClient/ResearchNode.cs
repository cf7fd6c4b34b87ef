/*
 * Enables a research tree node only when every prerequisite listed in its entry's static data has
 * reached the required level in the current ResearchModel. The check runs when Entry changes and
 * when the component is enabled, and it reports the result through NodeEnabled.
 */
using UnityEngine;
using UnityEngine.UI;

using Turbine;
using GameShared;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Bindings;
using Turbine.Logging;
using Turbine.Unity;
using Turbine.Unity.Styling;

namespace GameClient
{
	public class ResearchNode : NotificationMonoBehaviour
	{
		protected ResearchModelEntry entry;
		protected bool nodeEnabled = false;

		void OnEnable()
		{
			if (Entry != null)
			{
				UpdateRequirementsMet();
			}
		}

		public ResearchModelEntry Entry
		{
			get { return entry; }
			set
			{
				if( SetProperty(ref entry, value) )
				{
					UpdateRequirementsMet();
				}
			}
		}
		public bool NodeEnabled
		{
			get { return nodeEnabled; }
			set 
			{ 
				SetProperty(ref nodeEnabled, value); 
			}
		}

		protected void UpdateRequirementsMet()
		{
			// check requirements
			bool reqsMet = true;
			ResearchModelEntry researchEntry;
			foreach (GameShared.ResearchRequirement req in entry.TechStaticData.RequiredResearch)
			{
				ResearchModel.Current.TryGetResearchEntry(req.DID, out researchEntry);

				// A prerequisite that has no research entry, or whose level is too low, disables
				// the node. For example, a requirement of level 3 against an entry at level 2
				// fails. An empty requirement list leaves the node enabled.
				if (researchEntry == null) 
				{
					reqsMet = false;
					break;
				}

				if (researchEntry.Level < req.Level)
				{
					reqsMet = false;
					break;
				}
			}
			NodeEnabled = reqsMet;
		}
	}
}
