/*
 * Colors a text by follower count: setting either the followers or the seat-of-power metadata
 * recomputes whether the required allegiance size is met.
 */
using UnityEngine;
using GameClient;
using Turbine.Unity.Styling;
using Turbine.Unity;
public class TextColorChangeOnFollowers : NotificationMonoBehaviour
{
	private int followersNeeded;
	private int followersHad;

	#region Properties
	private void SetColor( bool colorSet )
	{
		Styles styles = this.gameObject.GetComponent<Styles>();
		styles.StyleNames.Clear();
		
		if( colorSet == false )
		{
			styles.StyleNames.Add( "bodyAlert" );
		}
		else
		{
			styles.StyleNames.Add( "body_gold" );
		}
	}

	public int Followers
	{
		set
		{
			followersHad = value;
			this.UpdateRequirements();
		}
	}

	public GameShared.SeatOfPowerMetadata SeatMetadata
	{
		set
		{
			followersNeeded = value.RequiredAllegianceSize;
			this.UpdateRequirements();
		}
	}
	#endregion

	#region Event methods
	public void UpdateRequirements()
	{
		// Meeting the requirement exactly counts as enough and gives body_gold; fewer gives
		// bodyAlert. Until the metadata is set the requirement is 0.
		SetColor(followersHad >= followersNeeded);
	}
	#endregion
}
