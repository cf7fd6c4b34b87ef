/*
 * Defines a yellow gizmo attachment point for resource owner indicators, and a behaviour that
 * shows at most one indicator object for the resource's alignment to the player. Setting Owner
 * hides all four indicators, then activates the one that matches the new alignment.
 */
using Turbine.Unity;
using UnityEngine;
using GameShared;
using GameShared.Map;
using GameShared.Player;

namespace GameClient.Map
{
	public class ResourceOwnerIndicatorAttachmentPoint : AttachmentPoint
	{
		public ResourceOwnerIndicatorAttachmentPoint()
		{
			
		}

		protected override Color GizmoColor {
			get {
				return Color.yellow;
			}
		}

		public override string GetGizmoColorString()
		{
			return "Yellow";
		}
	}

	public class ResourceOwnerIndicatorController : NotificationMonoBehaviour
	{
		[SerializeField]
		GameObject UnoccupiedIndicator;
		[SerializeField]
		GameObject PlayerOwnedIndicator;
		[SerializeField]
		GameObject FriendlyOwnedIndicator;
		[SerializeField]
		GameObject EnemyOwnedIndicator;
		AlignmentToPlayer owner;

		public ResourceOwnerIndicatorController()
		{
			
		}

		public AlignmentToPlayer Owner
		{
			get
			{
				return owner;
			}
			set
			{
				this.SetProperty(ref owner, value);

				// The sprites are refreshed on every assignment, whether or not the value changed.
				DisplaySpriteForOwner();
			}
		}

		void DisplaySpriteForOwner()
		{
			// The unoccupied indicator may be left unassigned; in that case neutral ownership
			// shows no indicator at all.
			if (null != UnoccupiedIndicator) 
			{
				UnoccupiedIndicator.SetActive(false);
			}
			PlayerOwnedIndicator.SetActive(false);
			FriendlyOwnedIndicator.SetActive(false);
			EnemyOwnedIndicator.SetActive(false);

			switch (Owner)
			{
				case AlignmentToPlayer.Neutral:
					if (UnoccupiedIndicator != null) {
						UnoccupiedIndicator.SetActive(true);
					}
					break;
				case AlignmentToPlayer.Mine:
					PlayerOwnedIndicator.SetActive(true);
					break;
				case AlignmentToPlayer.Friendly:
					FriendlyOwnedIndicator.SetActive(true);
					break;
				case AlignmentToPlayer.Enemy:
					EnemyOwnedIndicator.SetActive(true);
					break;
				default:
					UnoccupiedIndicator.SetActive(true);
					break;
			}
		}
	}
}
