/*
 * Fills four bindable boost-centre lists from the static BoostCenterTable when the component
 * wakes. A category is skipped if it is hidden, if it names a ripcord that is not enabled in the
 * current environment, or if it requires a higher castle level than the current one. Each
 * remaining category gets an entry class chosen by its ItemType, is initialized, and goes into the
 * list matching its Heading, but only when it has at least one associated item. Unknown ItemType
 * or Heading values drop the category without any message.
 */
using UnityEngine;
using GameShared;
using Turbine;
using Turbine.Collections;

public class BoostPanelManager : Turbine.Unity.NotificationMonoBehaviour
{
    /// <summary>
    /// Each list is filled once in Awake, in table order.
    /// </summary>
    private NotifyList<BoostCategoryEntry> categoryEntriesDevelopment = new NotifyList<BoostCategoryEntry>();
    public NotifyList<BoostCategoryEntry> CategoryEntriesDevelopment
    {
        get { return categoryEntriesDevelopment; }
        set { SetProperty(ref categoryEntriesDevelopment, value, "CategoryEntriesDevelopment"); }
    }

    private NotifyList<BoostCategoryEntry> categoryEntriesResources = new NotifyList<BoostCategoryEntry>();
    public NotifyList<BoostCategoryEntry> CategoryEntriesResources
    {
        get { return categoryEntriesResources; }
        set { SetProperty(ref categoryEntriesResources, value, "CategoryEntriesResources"); }
    }

    private NotifyList<BoostCategoryEntry> categoryEntriesSecurity = new NotifyList<BoostCategoryEntry>();
    public NotifyList<BoostCategoryEntry> CategoryEntriesSecurity
    {
        get { return categoryEntriesSecurity; }
        set { SetProperty(ref categoryEntriesSecurity, value, "CategoryEntriesSecurity"); }
    }

    private NotifyList<BoostCategoryEntry> categoryEntriesWar = new NotifyList<BoostCategoryEntry>();
    public NotifyList<BoostCategoryEntry> CategoryEntriesWar
    {
        get { return categoryEntriesWar; }
        set { SetProperty(ref categoryEntriesWar, value, "CategoryEntriesWar"); }
    }

    void Awake()
    {
        BoostCenterTable table = StaticDataProvider.Get<BoostCenterTable>();

        foreach (BoostCenterCategory category in table.GetEntries())
        {
            if (category.HideFromBoostCenter)
            {
                continue;
            }

            // An empty or missing ripcord name means the category does not depend on any ripcord.
            if (!category.Ripcord.IsNullOrEmpty() &&
                !RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(category.Ripcord))
            {
                continue;
            }

            // A RequiredCastleLevel of 0 or less means no requirement; a category needing level 5
            // is skipped while the castle is at level 4.
            if (category.RequiredCastleLevel > 0 &&
                Turbine.ServiceProvider.Current.GetRequiredService<GameClient.BuildingModel>().CurrentCastleLevel < category.RequiredCastleLevel)
            {
                continue;
            }

            // The match is exact and case-sensitive; any other ItemType creates no entry.
            switch (category.ItemType)
            {
                case "SetBoostTime":
                    BoostCategoryEntry_SetBoostTime entry = new BoostCategoryEntry_SetBoostTime();
                    AddToCategoryList(entry, category);
                    break;
                case "ItemBox":
                    BoostCategoryEntry_ItemBox entryb = new BoostCategoryEntry_ItemBox();
                    AddToCategoryList(entryb, category);
                    break;
                case "HarvestBoost":
                    BoostCategoryEntry_HarvestBoost entryc = new BoostCategoryEntry_HarvestBoost();
                    AddToCategoryList(entryc, category);
                    break;
            }
        }
    }

    void AddToCategoryList(BoostCategoryEntry entry, BoostCenterCategory category)
    {
        // Init must run before the count check, since AssociatedItems is read only after it.
        entry.Init(category);

        if (entry.AssociatedItems.Count > 0)
        {
            // Headings are matched exactly against the four uppercase names; an entry under any
            // other heading is initialized but not listed.
            switch (category.Heading)
            {
                case "SECURITY":
                    CategoryEntriesSecurity.Add(entry);
                    break;
                case "WAR":
                    CategoryEntriesWar.Add(entry);
                    break;
                case "DEVELOPMENT":
                    CategoryEntriesDevelopment.Add(entry);
                    break;
                case "RESOURCES":
                    CategoryEntriesResources.Add(entry);
                    break;
            }
        }
    }
}
