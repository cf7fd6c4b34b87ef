/*
 * Picks a row prefab for a list: the focus row for a null item, and the item row for any other
 * item.
 */
using UnityEngine;

using Turbine.Unity.UI;

public class ItemTemplateSelector : MonoBehaviour, ITemplateSelector
{
    [SerializeField]
    private GameObject FocusRowPrefab;
    [SerializeField]
    private GameObject ItemRowPrefab;

    public ItemTemplateSelector Selector { get { return this; } }

    public GameObject SelectTemplate(object item, object container)
    {
        if (item == null) return FocusRowPrefab;
        return ItemRowPrefab;
    }
}
