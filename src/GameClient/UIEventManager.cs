/*
 * Keeps one persistent instance that turns off the EventSystem on its object while any blocker is
 * registered, and turns it back on when the last blocker is removed. Block and Unblock are static
 * and only log a warning when no instance exists. Blockers are held in a set, so blocking twice
 * with the same object needs only one Unblock.
 */
using Turbine.Logging;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameClient
{
	public class UIEventManager : MonoBehaviour
	{
		private EventSystem eventSystem;
		private static UIEventManager current = null;
		public static UIEventManager Current { get { return UIEventManager.current; } }
		public EventSystem EventSystem
		{
			get
			{
				if (this.eventSystem == null)
					this.eventSystem = this.GetComponent<EventSystem>();
				return this.eventSystem;
			}
		}

		/// <summary>
		/// blockerList mirrors the set in the order blockers were added.
		/// </summary>
		private System.Collections.Generic.HashSet<object> blockers = new System.Collections.Generic.HashSet<object>();
		private System.Collections.Generic.List<object> blockerList = new System.Collections.Generic.List<object>();
		public static void Block(object blocker)
		{
			if (UIEventManager.current == null)
			{
				LogManager.GetLogger<UIEventManager>().Warn("Cannot block input. Input manager does not exist");
				return;
			}
			if (UIEventManager.current.blockers.Add(blocker))
				UIEventManager.current.blockerList.Add(blocker);

			UIEventManager.current.CheckBlocking();
		}
		public static void Unblock(object blocker)
		{
			if (UIEventManager.current == null)
			{
				LogManager.GetLogger<UIEventManager>().Warn("Cannot unblock input. Input manager does not exist");
				return;
			}
			if (UIEventManager.current.blockers.Remove(blocker))
				UIEventManager.current.blockerList.Remove(blocker);

			UIEventManager.current.CheckBlocking();
		}

		private void Awake()
		{
			// A later copy destroys its own GameObject, leaving the first instance in place across
			// scene loads.
			if (UIEventManager.current != null && UIEventManager.current != this)
			{
				GameObject.Destroy(this.gameObject);
				return;
			}
			UIEventManager.current = this;
			GameObject.DontDestroyOnLoad(this);
		}

		private void CheckBlocking()
		{
			this.EventSystem.enabled = this.blockers.Count == 0;
		}
	}
}
