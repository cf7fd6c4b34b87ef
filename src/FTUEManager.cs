/*
 * Runs the FTUE scene. Awake publishes Current and starts an asynchronous fetch of the current
 * sequence's content prefab. The callback instantiates the prefab under this object, builds the
 * stage-type and module maps, starts the module at the model's saved index, hides the loading
 * screen and resolves the model's started promise. Modules move forward through
 * CurrentModuleIndex, whose setter swaps and starts CurrentModule, and finishing the last module
 * destroys this object. The manager also keeps registries of mode monitors, which SetMode toggles,
 * and of named GameObjects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Diagnostics;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using GameClient;
using GameShared;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

public class FTUEManager : NotificationMonoBehaviour
{
    private ILogger Log { get; set; }

    public static FTUEManager Current;
    public GameObject LoadingScreen;

    private GameShared.FTUEMode currentMode;
    public GameShared.FTUEMode CurrentMode
    {
        get { return this.currentMode; }
        private set { currentMode = value; }
    }

    private FTUEModuleBase currentModule;

    private List<FTUEModuleBase> modules = new List<FTUEModuleBase>();

    // Holds the Class Types for each stage of possible sequences in FTUE
    public Dictionary<FTUEStageType, Type> StageMapping = new Dictionary<FTUEStageType, Type>();

    private Dictionary<FTUEMode, List<FTUEModeMonitor>> modeMonitors = new Dictionary<FTUEMode, List<FTUEModeMonitor>>();

    private Dictionary<string, GameObject> GOMapping = new Dictionary<string, GameObject>();

    /// <summary>
    /// Starts at -1, so the first real index, including 0, counts as a change and starts a module.
    /// </summary>
    private int currentModuleIndex = -1;
    public int CurrentModuleIndex
    {
        get { return this.currentModuleIndex; }
        set
        {
            // The module is swapped only when SetProperty reports a change, so setting the same
            // index again does not restart the module.
            if (this.SetProperty(ref this.currentModuleIndex, value, "CurrentModuleIndex"))
            {
                this.UpdateCurrentModuleBase();
            }
        }
    }

    public FTUEModuleBase CurrentModule
    {
        get { return this.currentModule; }
        set
        {
            if (this.SetProperty(ref this.currentModule, value, "CurrentModule"))
            {
                this.CurrentModule.StartModule();
            }
        }
    }

    public FTUECameraCollection CameraCollection { get; private set; }

    void Awake()
    {
        Log = LogManager.GetLogger<FTUEControlBoxManager>();
        FTUEManager.Current = this;

        IProfiler profiler = ServiceProvider.Current.GetService<IProfiler>();
        ProfileRegionId region = ProfileRegionId.Create<FTUEManager>("FetchFTUEPrefab");
        IDisposable regionCapture = profiler.Capture(region);

        string mapPath = FTUEModel.Current.CurrentSequence.ContentAsset;
        AssetBundleUtils.FetchAssetDeferred<GameObject>(mapPath).Then(delegate(GameObject go)
        {
            // Closes the fetch timing region, so instantiation is timed in a separate region.
            regionCapture.Dispose();

            region = ProfileRegionId.Create<FTUEManager>("InstantiateFTUEPrefab");
            regionCapture = profiler.Capture(region);
			Instantiate(go, this.transform);
            regionCapture.Dispose();

            // Both maps are built only after the prefab exists and before CurrentModuleIndex is
            // set, because that setter indexes into modules and starts a module at once.
            this.BuildStageMapping();
            this.BuildModuleMapping();
            this.CurrentModuleIndex = FTUEModel.Current.CurrentModule;
            this.LoadingScreen.SetActive(false);
            FTUEModel.Current.FTUEStarted();
        });
        // FTUE camera directors register into this collection from their Initialize, so it must be
        // set before any of them wake.
        this.CameraCollection = new FTUECameraCollection();
    }

    private void UpdateCurrentModuleBase()
    {
        // The index must lie within modules, so BuildModuleMapping has to run first.
        this.CurrentModule = modules[this.CurrentModuleIndex];
    }

    public void CompleteStage(DataID did)
    {
        // Forwards to the running module; a module must have been started before any stage
        // completes.
        currentModule.CompleteStage(did);
    }

    public void AdvanceModule()
    {
        // With 3 modules, index 2 gives 2 + 1 >= 3, so the model finishes and this GameObject is
        // destroyed; index 1 moves on to 2.
        if (this.CurrentModuleIndex + 1 >= FTUEModel.Current.CurrentSequence.Modules.Count)
        {
            FTUEModel.Current.Finish();
            GameObject.Destroy(this.gameObject);
        }
        else
        {
            this.CurrentModuleIndex++;
        }
    }

    // Creates Instantiates FTUEModuleBase for each Module in the List
    private void BuildModuleMapping()
    {
        List<DataID> sequence = FTUEModel.Current.CurrentSequence.Modules;

        for (int i = 0; i < sequence.Count; i++)
        {
            modules.Add(new FTUEModuleBase(sequence[i]));
        }
    }

    // Gets all Implied classes of FTUEStage and stores to StageMapping dictionary by 
    // using their FTUEStageType within the Attribute:  [FTUEStage( FTUEStageType.UIInputField )]
    private void BuildStageMapping()
    {
        // Only types in the executing assembly are scanned, and the attribute is read without
        // inheritance, so a subclass needs its own attribute.
        Type[] types = Assembly.GetExecutingAssembly().GetTypes();
        foreach (Type type in types)
        {
            FTUEStageAttribute t = type.GetCustomAttribute<FTUEStageAttribute>(false);
            if (t != null)
            {
                // Dictionary.Add throws when two types carry the same stage Id.
                StageMapping.Add(t.Id, type);
            }
        }
    }

    public void RegisterModeMonitor(FTUEMode mode, FTUEModeMonitor target)
    {
        List<FTUEModeMonitor> monitors;
        // The list for each mode is created the first time a monitor for that mode registers.
        if (!this.modeMonitors.TryGetValue(mode, out monitors))
        {
            monitors = new List<FTUEModeMonitor>();
            this.modeMonitors.Add(mode, monitors);
        }

        if (!monitors.Contains(target))
        {
            monitors.Add(target);
        }
        else
        {
            // A second registration of the same monitor is logged and ignored.
            this.Log.Error("{0} already registered for mode {1}", target.name, mode);
        }
    }

    public void RegisterGameObject(GameObject go)
    {   
        // The key is the object's name at the time of registration, and Dictionary.Add throws on a
        // name that is already registered.
        this.GOMapping.Add(go.name, go);
    }

    public GameObject GetRegisteredGameObject(string name)
    {
        GameObject go = null;
        // A null name is logged the same way as an unknown one, without calling TryGetValue.
        if (name == null || !this.GOMapping.TryGetValue(name, out go))
        {
            this.Log.Error(string.Format("Failed to find a gameobject named {0} ", name));
        }
        // After logging a missing name, null is returned.
        return go;
    }

    public void SetMode(FTUEMode mode)
    {
        // Each registered monitor is shown when its mode matches and hidden otherwise. CurrentMode
        // changes only afterwards, so FTUECameraCollection.GetActiveCamera reports the new mode
        // once all monitors have switched.
        foreach (KeyValuePair<FTUEMode, List<FTUEModeMonitor>> pair in this.modeMonitors)
        {
            bool isMode = pair.Key == mode;
            for (int i = 0; i < pair.Value.Count; i++)
            {
                pair.Value[i].SetActiveState(isMode);
            }
        }
        this.CurrentMode = mode;
    }
}
