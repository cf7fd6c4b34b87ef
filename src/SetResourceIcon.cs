/*
 * Resolves the sprite for a resource node. Setting SelectedNode looks up the node's shared
 * resource data, takes its ResourceItem, finds that item in the item table and copies its
 * SpriteName into the bindable SpriteName property. An invalid node, or one missing from the
 * resource table, leaves SpriteName unchanged.
 */
using UnityEngine;
using GameClient;
using Turbine.Unity;
using GameShared;

public class SetResourceIcon : NotificationMonoBehaviour
{
    private string spriteName;
	private DataID selectedNode;

    public string SpriteName
    {
        get { return spriteName; }
        set
        {
            SetProperty(ref spriteName, value);
        }
    }

    public DataID SelectedNode
    {
        get { return selectedNode; }
        set
        {
            SetProperty(ref selectedNode, value);

            ResourceSharedData resourceSharedData;
            if (selectedNode != DataID.Invalid && StaticDataProvider.Get<ResourcesSharedDataTable>().TryGet(selectedNode, out resourceSharedData))
            {
                Item res;
                StaticDataProvider.Get<ItemTable>().TryGet(resourceSharedData.ResourceItem, out res);
                SpriteName = res.SpriteName;
            }
			
        }
    }

}
