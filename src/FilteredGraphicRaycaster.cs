using GameClient;
using System.Collections.Generic;
using Turbine;
using Turbine.Logging;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Canvas raycaster whose hits are cut down to the whitelist kept by
/// FilteredGraphicRaycasterService.
/// </summary>
public class FilteredGraphicRaycaster : GraphicRaycaster
{
    private FilteredGraphicRaycasterService service;

    protected override void Awake()
    {
        this.service = ServiceProvider.Current.GetRequiredService<FilteredGraphicRaycasterService>();
        this.service.AddCanvas(GetComponent<Canvas>());

        // Our Raycast will be processed by the FilteredGraphicRaycasterService once per frame
        this.enabled = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The canvas is removed so the service does not keep raycasting a destroyed canvas.
        this.service.RemoveCanvas(GetComponent<Canvas>());
    }

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        base.Raycast(eventData, resultAppendList);

        // Filter the raw raycast results. Whitelisted items will be returned
        this.service.FilterAgainstWhitelist(resultAppendList);
    }
}
