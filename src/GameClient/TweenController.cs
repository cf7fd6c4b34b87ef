/*
 * Exposes a bindable IsOpen flag that plays the assigned tween forward when set true and in
 * reverse when set false.
 */
using Turbine;
using Turbine.Unity;
using UnityEngine;
using Turbine.ComponentModel;

namespace GameClient
{
	public class TweenController : NotificationMonoBehaviour
	{	
		[SerializeField]
		protected AbstractTween tween;
		
		private bool isOpen = default(bool);
		public bool IsOpen {
			get { return isOpen; }
			set {
				SetProperty(ref isOpen, value);
				
				// The tween plays on every assignment, even when the value does not change.
				if(IsOpen) {
					tween.Play();
				}else{
					tween.PlayReverse();
				}
			}
		}	
	}
}
