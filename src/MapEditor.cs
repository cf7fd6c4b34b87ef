/*
 * Map presenter for editing. It publishes itself as the current editor through a shared
 * value-owner service, builds an editable layered map, and renders only terrain, decoration and
 * persistent POI layers. The registration happens in Awake before the base presenter starts. On
 * destroy it is removed only if it still points to this instance.
 */
using System.Collections.Generic;
using GameClient;
using GameClient.Map;
using GameShared.Map;

public class MapEditor : MapPresenter
{
    public GameCameraDirector cameraDirectorInScene;

    public static MapEditor CurrentEditor
    {
        get
        {
            Turbine.ComponentModel.IValueOwner<MapEditor> owner = Turbine.ServiceProviderExtensions.GetRequiredService<Turbine.ComponentModel.IValueOwner<MapEditor>>(Turbine.ServiceProvider.Current);
            return owner.Value;
        }
    }

    public IModifiableLayeredMap ModifiableMap
    {
        get;
        private set;
    }

    protected override void Awake()
    {
        Turbine.ComponentModel.IValueOwner<MapEditor> owner = Turbine.ServiceProviderExtensions.GetRequiredService<Turbine.ComponentModel.IValueOwner<MapEditor>>(Turbine.ServiceProvider.Current);
        owner.Value = this;
        // The registration and the camera director are both set before base.Awake, so anything
        // base.Awake runs can already see them.
        cameraDirector = cameraDirectorInScene;

        base.Awake();
    }

    protected override void InitLayers()
    {
        Map = ModifiableMap = new ModifiableLayeredMap();

        // Each renderer is added as a component on this object and shares the presenter's three
        // queues.
        renderersByLayer = new Dictionary<MapLayerType, ILayerRenderer>()
        {
            { MapLayerType.Terrain, gameObject.AddComponent<TerrainRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) },
            { MapLayerType.Deco_Persistent, gameObject.AddComponent<DecoRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue)},
            { MapLayerType.Poi_Persistent, gameObject.AddComponent<PoiRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) }
        };

        foreach(ILayerRenderer renderer in renderersByLayer.Values)
        {
            InterruptibleMultiStepRenderer multistepRenderer = renderer as InterruptibleMultiStepRenderer;
            if(null != multistepRenderer)
            {
                // Multi-step renderers are switched into combat-map mode straight away.
                multistepRenderer.OnGameModeTransition(this, new GameModeTransitionEventArgs(eGameMode.CombatMap));
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The service provider may already be gone when the object is destroyed, so both the
        // provider and the owner are checked for null before the registration is touched.
        if(Turbine.ServiceProvider.Current != null)
        {
            Turbine.ComponentModel.IValueOwner<MapEditor> owner = Turbine.ServiceProviderExtensions.GetService<Turbine.ComponentModel.IValueOwner<MapEditor>>(Turbine.ServiceProvider.Current);
            // Clears the registration only if it still holds this editor, so a newer editor's
            // registration is kept.
            if (owner != null && this == owner.Value)
            {
                owner.Value = null;
            }
        }
    }
}
