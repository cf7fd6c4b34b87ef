using UnityEngine;
using Turbine.Unity.Bindings;
using GameShared;


/// <summary>
/// Shows researchingActionButtonPrefab if in research mode
/// </summary>
public class ResearchingActionButtonBox : ActionButtonBox
{
	protected override bool ActionInProgress(GameClient.BuildingModelEntry value)
	{
		// An action counts as in progress while the building is researching.
		return value.IsResearching;
	}
}
