/*
 * Switches a registered set of canvases between their normal and filtering raycasters, and holds a
 * whitelist of object names. FilterAgainstWhitelist trims a raycast result list in place to just
 * those names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FilteredGraphicRaycasterService
{
    private List<Canvas> filteredCanvas = new List<Canvas>();
    private List<string> whitelist = new List<string>();

    public void AddCanvas(Canvas canvas)
    {
        filteredCanvas.Add( canvas );
    }

    public void RemoveCanvas(Canvas canvas)
    {
        filteredCanvas.Remove( canvas );
    }

    public void SetFilteredState(bool state)
    {
        foreach(var canvas in filteredCanvas)
        {
            // Each canvas needs both raycaster components; exactly one of the two is enabled
            // afterwards.
            canvas.GetComponent<GraphicRaycaster>().enabled = !state;
            canvas.GetComponent<FilteredGraphicRaycaster>().enabled = state;
        }
    }

    public void AddToWhitelist(string entry)
    {
        whitelist.Add(entry);
    }

    public void RemoveFromWhitelist(string entry)
    {
        whitelist.Remove(entry);
    }

    public void ClearWhitelist()
    {
        whitelist.Clear();
    }

    public void FilterAgainstWhitelist( List<RaycastResult> resultAppendList )
    {
        // An empty whitelist removes every result, so filtering with nothing listed blocks all
        // hits.
        if (whitelist.Count == 0)
        {
            resultAppendList.Clear();
            return;
        }
        // Matching is by exact GameObject name.
        resultAppendList.RemoveAll(item => !whitelist.Contains(item.gameObject.name));
    }
}
