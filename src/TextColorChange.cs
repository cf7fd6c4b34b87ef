/*
 * Chooses between two inspector-set style names for the Styles component on the same object, by
 * comparing how many of something the player has with how many are needed.
 */
using Turbine.Unity.Styling;
using GameClient;
using Turbine.Unity;
public class TextColorChange : NotificationMonoBehaviour
{
	private int requiredNumber;
	private int numberPlayerHas;
	[UnityEngine.TooltipAttribute("The style to use if you have a sufficient number of something.")]
	[UnityEngine.SerializeField]
	private string sufficientStyle= "";
	[UnityEngine.TooltipAttribute("The style to use if you have an insufficient number of something.")]
	[UnityEngine.SerializeField]
	private string insufficientStyle= "";
	#region Properties
	// The amount that the player needs.
	public int RequiredNumber
	{
		get
		{
			return this.requiredNumber;
		}
		set
		{
			this.SetProperty( ref this.requiredNumber, value, "RequiredNumber" );
			this.UpdateStyle();
		}
	}

	// The amount that the player has.
	public int NumberPlayerHas
	{
		get
		{
			return this.numberPlayerHas;
		}
		set
		{
			this.SetProperty( ref this.numberPlayerHas, value, "NumberPlayerHas" );
			this.UpdateStyle();
		}
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Rebuilds the style list on each change of either number, leaving exactly one name; having
	/// exactly the required amount counts as sufficient, for example 5 of 5.
	/// </summary>
	private void UpdateStyle()
	{
		Styles styles = GetComponent<Styles>();
		styles.StyleNames.Clear();
		if( this.numberPlayerHas < this.requiredNumber )
		{
			styles.StyleNames.Add( insufficientStyle );
		}
		else
		{
			styles.StyleNames.Add( sufficientStyle );
		}
	}
	#endregion
}
