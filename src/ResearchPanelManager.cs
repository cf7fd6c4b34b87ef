/*
 * Builds the research panel's category list and highlights the category a caller asks for. Awake
 * makes one entry per research category in the table's order. Initialize takes an optional target
 * selector and recomputes the highlights from the data ID it returns.
 */
using System.Collections.Generic;
using UnityEngine;
using Turbine.ComponentModel;
using Turbine.Collections;
using Turbine;
using Turbine.Unity;
using Turbine.Unity.Styling;
using GameShared;
using Turbine.Unity.Bindings;
using GameClient;

public class ResearchPanelManager : NotificationMonoBehaviour, IInitializable
{
	private ITargetSelector targetSelector = null;

	private NotifyList<ResearchCategoryEntry> researchCategoryList = new NotifyList<ResearchCategoryEntry>();
	/// <summary>
	/// List of View Models that contain the static data for Resource Categories
	/// </summary>
	public NotifyList<ResearchCategoryEntry> ResearchCategoryList {
		get { return researchCategoryList; }
		set { SetProperty(ref researchCategoryList, value); }
	}

	void Awake()
	{
		TechCategoryTable resourceStaticData = StaticDataProvider.Get<TechCategoryTable>();
		// The list follows the table's category order, so the panel shows categories in that
		// order.
		List<TechCategory> resourceCategories = resourceStaticData.CategoriesInOrder;

		for(int i = 0; i < resourceCategories.Count; i++)
		{
			ResearchCategoryEntry newCategor = new ResearchCategoryEntry();
			newCategor.ResearchCategory = resourceCategories[i];
			ResearchCategoryList.Add(newCategor);
		}
	}
	
	#region IInitializable
	public void Initialize(object arg, object panelType)
	{
		// Any argument that is not a target selector clears the target instead of keeping the
		// previous one.
		if(arg is ITargetSelector)
		{
			targetSelector = (ITargetSelector)arg;
		}
		else
		{
			targetSelector = null;
		}
		RefreshHighlight();
	}
	#endregion

	#region RefreshHighlight
	/// <summary>
	/// Updates which light highlight based on what was passed in from targetSelector
	/// </summary>
	private void RefreshHighlight()
	{
		// Without a selector the target is DataID.Invalid, which clears each highlight unless a
		// category's ID is that value.
		DataID targetDataID = (targetSelector == null) ? DataID.Invalid : targetSelector.GetTargetDataID();

		foreach(var entry in ResearchCategoryList)
		{
			// Every entry is reassigned, so an earlier highlight is turned off when the target
			// changes.
			entry.Highlight = (targetDataID == entry.ResearchCategory.DID);
		}
	}
	#endregion
}
