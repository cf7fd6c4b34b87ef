/*
 * Item view generator that builds every view from one template and recycles views through a queue.
 * DisposeItemView deactivates and queues views; GetOrCreateItemView first reuses a queued view,
 * reparenting it when needed, and only instantiates a new copy when the queue is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameClient
{
	public class SimpleItemViewGenerator : ItemViewGenerator
	{
		[SerializeField] private GameObject template;

		protected Queue<GameObject> itemQueue = new Queue<GameObject>();

		protected virtual void Start()
		{
		}

		public override void DisposeItemView(GameObject itemView)
		{
			// A view is pooled only when its name equals the template's name; any other view is
			// left active and untouched.
			if(itemView.name != template.name)
			{
				return;
			}
			itemView.SetActive(false);
			itemQueue.Enqueue(itemView);
		}

		public override GameObject GetOrCreateItemView(object item, GameObject parent)
		{
			// A parent is required even when a pooled view is available, because reused views are
			// attached to it.
			if(null == parent)
			{
				throw new Exception(
				  string.Format(@"Error: Simple object generator requires a parent to be passed in. 
                                            If you don't want to pass in a parent, please use a different Item generator. 
                                            Tried to create item: {0}", item));
			}

			if(itemQueue.Count > 0)
			{
				GameObject inst = itemQueue.Dequeue();
				inst.SetActive(true);

				if(inst.transform.parent != parent.transform)
				{ 
					inst.transform.SetParent(parent.transform);
				}

				return inst;
			}

			return InstantiateItemView(template, parent);
		}

		public override bool IsItemMatchForGameObject(object item, GameObject gameObjectInstance)
		{
			// Matching compares the prefab reference stored on the view's GeneratedItemView
			// component with this generator's template.
			return gameObjectInstance.GetComponent<GeneratedItemView>().prefab == template;
		}

		public override GameObject GetPrefabForItem(object item)
		{
			return template;
		}
	}
}
