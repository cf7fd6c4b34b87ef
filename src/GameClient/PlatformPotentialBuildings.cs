/*
 * A panel component stores the daily reward entry it is initialized with, so that bound UI can
 * react to change notifications. Plain data classes describe which buildings a platform may host
 * and their castle level requirements.
 */
using System.Collections.Generic;
using Turbine;
using Turbine.Unity;
using Turbine.Bindings;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using GameShared;
using Turbine.Resources;
using Turbine.Resources.Xml;
using Turbine.Game;
using Turbine.StaticResources;
using Turbine.Mgp;
using GameClient;
using Assets.Scripts.UI;
using Turbine.Threading.Deferrable;
using Assets.Scripts.Services;
using Assets.Scripts.Services.City;
using UnityEngine.Events;

public class DailyRewardDetailDialog : NotificationMonoBehaviour, IInitializable
{
    private DailyRewardModelEntry modelEntry;
    public DailyRewardModelEntry ModelEntry
    {
        get { return modelEntry; }
        set
        {
            SetProperty(ref modelEntry, value, "ModelEntry");
        }
    }
    /// <summary>
    /// The argument must be a DailyRewardModelEntry, or the cast throws; panelType is not read.
    /// </summary>
    public void Initialize(object arg, object panelType)
    {
        ModelEntry = (DailyRewardModelEntry)arg;
    }
   
}

namespace GameClient
{
    public class PlatformPotentialBuildingsData
    {
        public List<PlatformPotentialBuildingEntry> PlatformPotentialBuildings { get; set; }
    }
    
    public class PlatformPotentialBuildingEntry
    {
        public string buildingKeyname { get; set; }
        public int requiredCastleLevel { get; set; }
        public bool meetCastleLevelRequirements { get; set; }
    }
}
