/*
 * Builds chat entry views from two templates, one for messages sent by the local player and one
 * for everyone else, and reuses disposed views instead of destroying them. A disposed view is
 * hidden by setting its CanvasGroup alpha to 0 and queued according to the template it came from.
 * GetOrCreateItemView picks a queue by sender, dequeues and re-shows a view if one is waiting, and
 * otherwise instantiates the template. IsItemMatchForGameObject and GetPrefabForItem use the same
 * sender rule.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using GameClient;
using Turbine;
using Turbine.Logging;

namespace GameClient
{
	public class ChatEntryViewGenerator : ItemViewGenerator {

		public RectTransform myItemTemplate;

		public RectTransform otherItemTemplate;

		protected GameObject unusedObjects;

		protected Queue<GameObject> myItemQueue = new Queue<GameObject>();
		protected Queue<GameObject> otherItemQueue = new Queue<GameObject>();

		protected virtual void Start() 
		{
			// Creates a child object named "Unused Items" under this generator.
			unusedObjects = new GameObject();
			unusedObjects.transform.SetParent(transform);
			unusedObjects.name = "Unused Items";
		}

		public override void DisposeItemView(GameObject gobj) 
		{
			// Alpha 0 hides the view while leaving it active; GetOrAddComponent guarantees the
			// CanvasGroup that the reuse path later reads with plain GetComponent.
			GameObjectExtensions.GetOrAddComponent<CanvasGroup>(gobj).alpha = 0;
			
			GeneratedItemView itemView = gobj.GetComponent<GeneratedItemView>();
			
			// The view's source is found by comparing its recorded prefab with each template; a
			// view from neither is logged and not queued.
			if(itemView.prefab == myItemTemplate.gameObject)
			{
				myItemQueue.Enqueue(itemView.gameObject);
			}
			else if(itemView.prefab == otherItemTemplate.gameObject)
			{
				otherItemQueue.Enqueue(itemView.gameObject);
			}
			else
			{
				LogManager.GetLogger<ChatEntryViewGenerator>().Error("Chat entry view generator disposed an item view that doesn't match its templates");
			}
		}	
		
		
		public override GameObject GetOrCreateItemView(object item, GameObject parent = null) {
			
			ChatMessage model = item as ChatMessage;
			Guid player = PlayerModel.Current.MyPlayer.PlayerId;
			
			Queue<GameObject> itemQueue = null;
			GameObject targetTemplate = null;
			
			if(model.Sender.Equals(player))
			{
				itemQueue = myItemQueue;
				targetTemplate = myItemTemplate.gameObject;
			}
			else
			{
				itemQueue = otherItemQueue;
				targetTemplate = otherItemTemplate.gameObject;
			}
			
			if(itemQueue.Count > 0) 
			{
				GameObject go = itemQueue.Dequeue();
				// Reactivating and restoring alpha 1 undoes DisposeItemView; on this path the
				// parent argument is not used.
				go.SetActive(true);
				go.GetComponent<CanvasGroup>().alpha = 1;
				return go;
			}
			
			// The parent argument is only used when a new view is instantiated.
			return this.InstantiateItemView(targetTemplate, parent);
		}

		public override bool IsItemMatchForGameObject(object item, GameObject gameObjectInstance) {
			
			ChatMessage model = item as ChatMessage;
			Guid player = PlayerModel.Current.MyPlayer.PlayerId;
			GeneratedItemView view = gameObjectInstance.GetComponent<GeneratedItemView>();
			
			// A view matches only when its prefab is the template for the message's side, mine or
			// other.
			if(model.Sender.Equals(player) && view.prefab == myItemTemplate.gameObject)
			{
				return true;
			}
			else if(!model.Sender.Equals(player) && view.prefab == otherItemTemplate.gameObject)
			{
				return true;
			}
			return false;
		}

public override GameObject GetPrefabForItem(object item) {
			
			ChatMessage model = item as ChatMessage;
			Guid player = PlayerModel.Current.MyPlayer.PlayerId;
			
			if(model.Sender.Equals(player))
			{
				return myItemTemplate.gameObject;
			}
			else
			{
				return otherItemTemplate.gameObject;
			}
		}
	}
}
