/*
 * Activates its own GameObject and every descendant, either once at Start or on every OnEnable,
 * depending on the serialized mode.
 */
using UnityEngine;

namespace GameClient
{
	public class ActivateRecursive : MonoBehaviour
	{
		public enum Mode
		{
			JustOnce,
			Everytime,
		}

		[SerializeField]
		private Mode mode = Mode.JustOnce;
		void Start ()
		{
			if(mode == Mode.JustOnce)
				RecursiveActivate(this.gameObject);
		}

		void OnEnable ()
		{
			if(mode == Mode.Everytime)
				RecursiveActivate(this.gameObject);
		}

		void RecursiveActivate (GameObject go)
		{
			go.SetActiveRecursive(true);
		}
	}
}
