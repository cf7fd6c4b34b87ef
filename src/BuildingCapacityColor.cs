/*
 * Colours a building by how full its harvest store is. Each frame it divides the computed harvest
 * amount by the harvesting model's maximum capacity, clamps the result to the range 0 to 1, and
 * picks a colour from the Colors array using that fraction. Nothing is computed until a building
 * entry with a harvesting model is present.
 */
using UnityEngine;
using GameShared;
using GameClient;
using Turbine.Logging;

public class BuildingCapacityColor : Turbine.Unity.NotificationMonoBehaviour
{
    public BuildingModelEntry BuildingModelEntry { get; private set; }

    public Color32[] Colors;

    private float fullness;
    public float Fullness
    {
        get { return fullness; }
        set
        {
            // Clamping keeps the index within the array; with 5 colours, 0.6 gives floor(2.4) = 2
            // and 1.0 gives 4, the last one.
            SetProperty(ref fullness, Mathf.Clamp01(value), "Fullness");
            int idx = Mathf.FloorToInt(Fullness * (Colors.Length - 1));
            FullnessColor = Colors[idx];
        }
    }

    private Color fullnessColor;

    public Color FullnessColor
    {
        get { return fullnessColor; }
        set { SetProperty(ref fullnessColor, value, "FullnessColor"); }
    }

    void Awake()
    {
        // Fewer than two colours only logs an error. Awake still goes on to read Colors[0].
        if (Colors.Length < 2)
        {
            LogManager.GetLogger<BuildingCapacityColor>().Error("You must define at least 2 colors in BuildingFullnessColor component of {0}",name);
        }

        FullnessColor = Colors[0];
    }

    void Update()
    {
        // Runs every frame, and only once the entry and its harvesting model are both present.
        if (BuildingModelEntry != null && BuildingModelEntry.HarvestingModel != null)
        {
            CalculateFullness();
        }
    }

    void CalculateFullness()
    {
        Fullness = HarvestCalculator.CalculateHarvestAmount(BuildingModelEntry.BuildingStaticData, BuildingModelEntry.Level, BuildingModelEntry.LastUse) / BuildingModelEntry.HarvestingModel.MaxCapacity;
    }
}
