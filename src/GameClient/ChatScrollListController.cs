using UnityEngine;
using System;
using GameClient;
using Turbine.Unity.UI;
using Turbine.Unity.Bindings;
using Turbine.Unity;
using GameClient.UI;
using System.Linq;

namespace GameClient
{
	/// <summary>
	/// Virtualised chat list; each index gets a pooled view built from the prefab for its sender
	/// side.
	/// </summary>
	public class ChatScrollListController : GenericScrollListController<ChatMessage> 
	{
		public GameObject myChatPrefab;
		public GameObject otherChatPrefab;
		
		[SerializeField] private Transform chatParent;
		[SerializeField] float estimatedItemSize = 200F;
		/// <summary>
		/// Upper bound passed to the pool for pooled chat rows.
		/// </summary>
		const int MaxPoolSize = 60;
		private GameObjectPool pool;
		
		private GameObjectPool Pool
		{get
			{
				if(pool == null)
				{
					GameObjectPoolOptions options = new GameObjectPoolOptions(chatParent,true,false,MaxPoolSize,true);

					pool = new GameObjectPool(options);
				}
				return pool;
			}
		}


		//Returns the speculative size of the item in the list at index specified.
		public override float GetEstimatedHeight(int index)
		{
			return estimatedItemSize;
		}

		public override float GetEstimatedWidth(int index)
		{
			return estimatedItemSize;
		}

		//Returns the empty (unbound) view for this index from a pool of views
		public override RectTransform GetViewForIndex(int index)
		{
			GameObject prefab = null;
			ChatMessage message = ItemList[index];
			
			// The same mine-or-other sender test as the item generator, so both always pick the
			// same kind of prefab.
			if(message.Sender.Equals(PlayerModel.Current.MyPlayer.PlayerId))
			{
				prefab = myChatPrefab;
			}
			else
			{
				prefab = otherChatPrefab;
			}
			
			GameObject go = Pool.RequestObject(prefab);
			return go.GetComponent<RectTransform>();
		}

		//Checks to see whether a view from the pool is valid for this index.  If not, return the view
		//to the pool and get a different one.
		public override bool IsViewValidForIndex(RectTransform rectTransform, int index)
		{
			GameObject prefab = null;
			ChatMessage message = ItemList[index];
			
			if(message.Sender.Equals(PlayerModel.Current.MyPlayer.PlayerId))
			{
				prefab = myChatPrefab;
			}
			else
			{
				prefab = otherChatPrefab;
			}
			
			GameObject targetPrefab = Pool.GetPrefabForObject(rectTransform.gameObject);
			
			// A view is reusable only if the pool made it from the prefab this message needs.
			if(prefab == targetPrefab)
			{
				return true;
			}
			return false;
		}

		//Return the view to the pool
		public override void ReturnView(RectTransform rectTransform)
		{
			Pool.ReturnObject(rectTransform.gameObject);
		}

		//Bind the model to the view
		public override void UpdateViewWithModel(RectTransform rectTransform, int index)
		{
			// The view is switched off while its DataContext changes and then switched on again,
			// so bound children refresh with the new message.
			rectTransform.gameObject.SetActive(false);
			
			Bindings bindings = rectTransform.gameObject.GetOrAddComponent<Bindings>();
			
			bindings.DataContext = ItemList[index];
			
			rectTransform.gameObject.SetActive(true);
		}
	}
}
