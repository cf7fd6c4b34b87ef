/*
 * Opens the UI panel for the map node the player selects. On each SelectionChanged it looks up the
 * node type's panel in the panel config table and starts a delayed coroutine that blocks UI events
 * while it waits. When the delay ends, the panel is pushed only if the game is still in combat map
 * mode and no panel of that type is showing. The selection is cleared once the panel is pushed or
 * found already open, and any panel stack change also clears it.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using GameClient;
using GameClient.Map;
using Turbine;


public partial class MapUIController : MonoBehaviour
{
    //Coroutine tracking variable to prevent multiple DisplayUIPanel coroutines from firing at once.
    IEnumerator panelCoroutine;
    /// <summary>
    /// Read when the delay ends, not when it starts, so a later selection change replaces or nulls
    /// the panel that a waiting coroutine will open.
    /// </summary>
    PanelOptions currentPanel;

    [Tooltip("The delay between selecting a node and displaying the associated UI panel.")]
    [SerializeField]
    float uiPanelDelay = 0.65f;

    #region LifeCycle

    void Awake()
    {
        var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
        mapSelectionModel.RegisterForSelectionChangedDelegate(MapSelectionChanged);

        PanelViewService.Current.OnPanelViewStackChanged += PanelViewService_OnPanelViewStackChanged;
    }

    void OnDisable()
    {
        // unblock input on disable in case of cross-scene interruptions
        UIEventManager.Unblock(this);
    }

    void OnDestroy()
    {
        // Skips cleanup outside play mode. During play each service is null-checked and fetched
        // with GetService rather than GetRequiredService, so teardown does not throw when one is
        // missing.
        if(!Application.isPlaying)
        {
            return;
        }

        if (ServiceProvider.Current != null)
        {
            var mapSelectionModel = ServiceProvider.Current.GetService<MapSelectionModel>();
            if (mapSelectionModel != null)
            {
                mapSelectionModel.UnregisterForSelectionChangedDelegate(MapSelectionChanged);
            }
            if (PanelViewService.Current != null)
            {
                PanelViewService.Current.OnPanelViewStackChanged -= PanelViewService_OnPanelViewStackChanged;
            }

        }
    }
    #endregion LifeCycle
        
    #region GUI
    
    /// <summary>
    /// Any change to the panel stack clears the map selection.
    /// </summary>
    void PanelViewService_OnPanelViewStackChanged(PanelViewStack obj)
    {
        var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
        mapSelectionModel.ClearSelection();
    }

    /// <summary>
    /// A selected map node opens the panel its node type names, after the delay; clearing the
    /// selection drops a panel that is still waiting.
    /// </summary>
    void MapSelectionChanged()
    {
        var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
        GameShared.Map.NodeTypeMetadata nodeType = mapSelectionModel.SelectedNodeType;

        GameShared.PanelConfig panelConfig;
        // With no node type, or with a Panel that has no config entry, currentPanel is nulled
        // without stopping the coroutine; a waiting coroutine then finds null and exits.
        if (nodeType == null || !GameShared.StaticDataProvider.Get<GameShared.PanelConfigTable>().TryGet(nodeType.Panel, out panelConfig))
        {
            currentPanel = null;
            return;
        }

        currentPanel = new PanelOptions();
        // Enum.Parse throws if the config's PanelType string names no PanelType member.
        currentPanel.panelType = (PanelType)System.Enum.Parse(typeof(PanelType), panelConfig.PanelType);
        DisplayUIPanel(uiPanelDelay);
    }

    void KillDisplayUIPanelCoroutine()
    {
        if (panelCoroutine != null)
        {
            // Unblocks before stopping, because a coroutine stopped mid-delay never reaches its
            // own Unblock.
            UIEventManager.Unblock(this);
            StopCoroutine(panelCoroutine);
        }
    }

    void DisplayUIPanel(float delay = 0.0f)
    {
        KillDisplayUIPanelCoroutine();
        panelCoroutine = DisplayUIPanelWithDelay(delay);
        StartCoroutine(panelCoroutine);
    }

    IEnumerator DisplayUIPanelWithDelay(float delay)
    {
        UIEventManager.Block(this);
        
        float accumulatedTime = 0.0f;
        // Sums each frame's deltaTime until the delay is reached. With the default 0.65 seconds at
        // 60 frames per second, that is about 39 frames; a zero delay skips the loop.
        while (accumulatedTime < delay)
        {
            accumulatedTime += Time.deltaTime;
            yield return true;
        }
       
        UIEventManager.Unblock(this);
        
        if (GameModeManager.Current.CurrentMode != eGameMode.CombatMap)
        {
            yield break;
        }

        if (currentPanel == null)
        {
            yield break;
        }

        var panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
        // if a panel of this type is already open, we should not bother to open this panel.  
        // simply clear the pending selection               
        if (panelService.GetShowingPanel(currentPanel.panelType) != null)
        {
            var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
            mapSelectionModel.ClearSelection();
            yield break;
        }
        
        panelService.PanelViewStack.PushPanelDeferred(currentPanel);

        var mapSelectionModel2 = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
        // The selection is also cleared after the push, so the map has no selected node while the
        // panel is shown.
        mapSelectionModel2.ClearSelection();
    }

    #endregion GUI
}
