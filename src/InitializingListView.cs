/*
 * A list view that initializes each spawned child with its item and the serialized panel type.
 * Children without an IInitializable component are logged and left uninitialized.
 */
using GameClient;
using GameShared;
using UnityEngine;

public class InitializingListView : ListView
{
    [SerializeField]
    private PanelType panelTypeInitializeValue;

    protected override void SetUpSpawnedChild(GameObject child, object item)
    {
        IInitializable initItem = child.GetComponent<IInitializable>();
        if (initItem == null)
        {
            Logger.Error("InitializingListView attempting to create an item with no IInitializable component attached!");
            return;
        }

        initItem.Initialize(item, panelTypeInitializeValue);
    }
}
