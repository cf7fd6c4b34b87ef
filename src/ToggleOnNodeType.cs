/*
 * Shows or hides its game object according to whether a node type appears in typesCaredAbout.
 * Setting IsTypeWeCareAbout raises change notification and then sets the game object's active
 * state to the new value. CheckIfIsType compares the given type against each listed string using
 * exact, case-sensitive equality. It returns false when the list is empty.
 */
using System.Collections.Generic;
using GameClient;
using GameShared;
using GameShared.Map;
using Turbine.ComponentModel;
using Turbine.Unity;
using UnityEngine;

/// <summary>
/// Takes a type argument.
/// When active it turns the gameObject ON if we are performing an action on that type of node.
/// </summary>
/// <seealso cref="Turbine.Unity.NotificationMonoBehaviour" />
public class ToggleOnNodeType : NotificationMonoBehaviour
{
    [SerializeField, Tooltip("Turn game object OFF if the type is listed. When it is unchecked it will turn gameobject ON if there is a match")]
    private bool excludeListedTypes;

    private bool isTypeWeCareAbout;

    private NodeTypeMetadata selectedNodeType;

    [SerializeField, Tooltip("The types of nodes that we should look to match (ex: nodeType_monster)")]
    private List<string> typesCaredAbout = new List<string>();

    public bool IsTypeWeCareAbout
    {
        get
        {
            return this.isTypeWeCareAbout;
        }

        set
        {
            this.SetProperty(ref this.isTypeWeCareAbout, value, nameof(IsTypeWeCareAbout));
            // SetActive is called on every set, even when the value is unchanged.
            base.gameObject.SetActive(value);
        }
    }

    public NodeTypeMetadata SelectedNodeType
    {
        get
        {
            return this.selectedNodeType;
        }
    }

    private bool CheckIfIsType(string nodeType)
    {
        foreach (string typeCaredAbout in typesCaredAbout)
        {
            if (typeCaredAbout.Equals(nodeType))
            {
                return true;
            }
        }

        return false;
    }
}
