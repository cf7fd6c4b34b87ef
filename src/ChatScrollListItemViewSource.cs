using Turbine.Logging;
using GameClient;
using GameClient.UI;

// UI
using UnityEngine;
using UnityEngine.UI;

using Turbine.Unity.Bindings;

/// <summary>
/// Supplies chat message views to a scroll list, with every message sized like the generator's
/// other-item template.
/// </summary>
public class ChatScrollListItemViewSource: GenericScrollListItemViewSource<ChatMessage>
{
    public ChatEntryViewGenerator generator;
    /// <summary>
    /// All rows report the same template height, regardless of the message at the index.
    /// </summary>
    public override float GetPrefabHeight(int index)
    {
        return generator.otherItemTemplate.rect.height;
    }

    public override float GetPrefabWidth(int index)
    {
        return generator.otherItemTemplate.rect.width;
    }

    public override void ReturnItemView(ScrollListViewHolder viewContainer)
    {
        if(viewContainer.Transform != null)
        {
            generator.DisposeItemView(viewContainer.Transform.gameObject);

            //   Unset the reference to the transform
            viewContainer.Transform = null;
        }
    }

    public override void CreateOrUpdateItemViewForContainer(ScrollListViewHolder viewContainer, Transform parent)
    {
        //  If the container has a transform, check to make sure we should still be using it
        if(viewContainer.Transform != null && !generator.IsItemMatchForGameObject(ItemsSource[viewContainer.index], viewContainer.Transform.gameObject))
        {
            //  If this container no longer is viewing the correct item, return it and clear it
            viewContainer.Transform.name = "[-]";

            this.ReturnItemView(viewContainer);
            viewContainer.Transform = null;
        }

        //  If the view has no transform, get one and update it to the right view
        if(viewContainer.Transform == null)
        {
            viewContainer.Transform = generator.GetOrCreateItemView(ItemsSource[viewContainer.index], parent.gameObject).GetComponent<RectTransform>();
        }

        Bindings bindings = viewContainer.Transform.gameObject.GetOrAddComponent<Bindings>();

        if(bindings == null)
        {
            LogManager.GetLogger<ChatScrollListItemViewSource>().Error("Called get or add component but bindings component is null.");
            return;
        }

        if(ItemsSource == null)
        {
            LogManager.GetLogger<ChatScrollListItemViewSource>().Error("ItemsSource is null. We shouldn't be getting a view for an ItemsSource that is null.");
            return;
        }

        // The DataContext is assigned only when it differs, so bindings are not refreshed for an
        // unchanged message.
        if(bindings.DataContext != ItemsSource[viewContainer.index])
        {
            bindings.DataContext = ItemsSource[viewContainer.index];
        }
    }
}
