/*
 * Displays a map node's quantity as it changes over time, extrapolating between server updates
 * once per second. Assigning CurrentNode triggers Refresh, which subscribes to map cache updates
 * and, for a seat of power, to its model entry. Refresh then recomputes the quantity and starts a
 * coroutine on a shared host while the node is still changing. The quantity is clamped and drives
 * a percentage from 0 to 1, and that percentage decides whether the health bar shows. Disabling
 * the component or clearing the node unsubscribes and stops the coroutine.
 */
using Turbine;
using Turbine.Unity;
using UnityEngine;
using System.Collections;
using GameShared.Map;
using Turbine.Logging;
using GameShared;
using System;
using GameClient.SeatsOfPower;

public class ResourceQuantityTicker : NotificationMonoBehaviour
{
	const float TickerFrequencyInSeconds = 1f;
	const long MinimumNodeQuantity = 0;
	/// <summary>
	/// Subtracted from the elapsed seconds in GetModifier, so the extrapolated value runs one
	/// second behind.
	/// </summary>
	const double TimeOffsetBuffer = -1;

	Turbine.Logging.ILogger log = LogManager.GetLogger<ResourceQuantityTicker>();
	Coroutine quantityTickerRoutine;
	GameClient.MapSearchCache mapCache;
	SeatsOfPowerModelEntry sopEntry;
	IQuantifiedMapNode currentNode;
	string quantityDisplayBinding;
	long currentQuantity;
	float currentPercentage;
	bool showHealthBar;

	public IQuantifiedMapNode CurrentNode 
	{
		get 
		{ 
			return currentNode; 
		}
		set 
		{ 
			currentNode = value;
			// Clearing the node stops ticking and map cache updates; a new node goes through
			// Refresh.
			if (null == CurrentNode) 
			{
				if (null != quantityTickerRoutine) 
				{
					MonoBehaviourHost.Instance.StopCoroutine(quantityTickerRoutine);
					quantityTickerRoutine = null; 
				}
				mapCache.Updated -= MapCache_Updated;
				return;
			} 
			Refresh(); 
		}
	}
	
	public string QuantityDisplayBinding 
	{
		get 
		{ 
			return quantityDisplayBinding; 
		}
		set 
		{
			// For these node types the assigned value is replaced: seats of power and keeps show a
			// health percentage, and resource nodes show the clamped quantity. Other node types
			// keep the value passed in.
			if (CurrentNode is SeatOfPowerNode || CurrentNode is PlayerKeepNode) 
			{
				value = GetHealthPercentageForDisplay(); 
			} 
			else if (CurrentNode is ResourceNode) 
			{
				value = CurrentQuantity.ToString(); 
			}
			this.SetProperty(ref quantityDisplayBinding, value); 
		}
	}
	
	public long CurrentQuantity 
	{
		get { return currentQuantity; }
		set 
		{	
			if (value < MinimumNodeQuantity) {	value = MinimumNodeQuantity; }
			// Extrapolation may not overshoot the server value in the direction of the rate.
			// Example: with quantity 500 and rate -2, a computed 498 is kept and a computed 503
			// becomes 500; a rising node is never shown below its reported quantity.
			if (CurrentNode.ChangeRatePerSecond < 0 && value > CurrentNode.Quantity ) { value = CurrentNode.Quantity; }
			if (CurrentNode.ChangeRatePerSecond > 0 && value < CurrentNode.Quantity ) { value = CurrentNode.Quantity; }
			// The value is capped at MaxQuantity last, after the zero floor and the rate-direction
			// checks.
			if (value > CurrentNode.MaxQuantity) {	value = CurrentNode.MaxQuantity; }
			this.SetProperty(ref currentQuantity, value);
			CurrentPercentage = GetCurrentPercentage();
		}
	}

	public float CurrentPercentage
	{
		get 
		{ 
			return currentPercentage; 
		}
		set
		{
			if (value < 0) { value = 0; } 
			if (value > 1) { value = 1; }
			this.SetProperty(ref currentPercentage, value);
			// An unowned seat of power, or one with an active bubble, hides the bar. Any other
			// node shows the bar whenever it is below full.
			if (CurrentNodeIsSOPAndHasNoOwner()) 
			{
				ShowHealthBar = false;
			} 
			else 
			{
				ShowHealthBar = (CurrentPercentage < 1);
			}
		}
	}

	public bool ShowHealthBar 
	{
		get
		{
			return showHealthBar;
		}
		set
		{
			this.SetProperty(ref showHealthBar, value);
		}
	}

	void Awake()
	{
		mapCache = ServiceProvider.Current.GetRequiredService<GameClient.MapSearchCache>();
	}
	
	void OnEnable()
	{
		if (null != CurrentNode)
		{
			Refresh();
		}
	}
	
	void OnDisable()
	{	
		if (null != sopEntry) {
			sopEntry.OnUpdated -= SeatsOfPowerModelEntry_OnUpdated;
		}
		mapCache.Updated -= MapCache_Updated;
		if (null != quantityTickerRoutine)
		{
			MonoBehaviourHost.Instance.StopCoroutine(quantityTickerRoutine);
			quantityTickerRoutine = null;
		}
	}
	
	void MapCache_Updated (object sender, GameClient.MapSearchCacheUpdatedEventArgs args)
	{
		// Resets to the server's quantity, then clamps it, and restarts ticking if the node has
		// begun changing again.
		CurrentQuantity = CurrentNode.Quantity; 
		SeatOfPowerHandling();
		if (null == quantityTickerRoutine && NeedsToTick())
		{
			StartTicking();
		}
	}
	
	public void Refresh()
	{
		if (null != sopEntry) {
			sopEntry.OnUpdated -= SeatsOfPowerModelEntry_OnUpdated;
		}
		
		var searchCache = ServiceProvider.Current.GetRequiredService<GameClient.MapSearchCache>();
		SeatOfPowerNode seatNode;
		if (searchCache.TryGetSeatOfPower(currentNode.InstanceID, out seatNode))
		{
			sopEntry = SeatsOfPowerModel.Current.GetOrCreateEntry(seatNode.TypeID);
			sopEntry.OnUpdated += SeatsOfPowerModelEntry_OnUpdated;
		}
		// Any earlier subscription is removed first, so only one handler stays attached.
		mapCache.Updated -= MapCache_Updated;
		mapCache.Updated += MapCache_Updated;
		if (null != CurrentNode)
		{
			SeatOfPowerHandling();
			UpdateQuantity();
		}
		if (null == quantityTickerRoutine && NeedsToTick())
		{
			StartTicking();
		}
	}
	
	void SeatsOfPowerModelEntry_OnUpdated (SeatsOfPowerModelEntry seatEntry)
	{
		SeatOfPowerHandling();
	}
	
	string GetHealthPercentageForDisplay () 
	{
		if (CurrentNodeIsSOPAndHasNoOwner()) 
		{
			return 0 + "%";
		}
		
		// Rounded up, so any partial point shows: a ratio of 0.951 becomes 96%.
		return (int)Math.Ceiling(GetCurrentPercentage()*100) + "%";
	}
	
	float GetCurrentPercentage() 
	{
		return (float)CurrentQuantity / (float)CurrentNode.MaxQuantity;
	}
	
	void SeatOfPowerHandling ()
	{
		if (NotASeatOfPowerNode()) 
		{
			sopEntry = null;
		} else {
			// The QuantityDisplayBinding setter substitutes the health percentage for seats of
			// power, so this assignment refreshes the displayed percentage.
			QuantityDisplayBinding = CurrentQuantity.ToString();
		}
	}
	
	bool CurrentNodeIsSOPAndHasNoOwner()
	{
		if (NotASeatOfPowerNode()) 
		{
			return false;
		}
		
		if (null == sopEntry) 
		{
			// A seat of power without a model entry counts as unowned.
			return true;
		}
		
		return BubbleIsActivated();
	}
	
	bool NotASeatOfPowerNode () 
	{
		return !(CurrentNode is SeatOfPowerNode);
	}
	
	bool BubbleIsActivated()
	{
		return sopEntry.BubbleExpirationTime > DateTimeService.Current.UtcNow;
	}
	
	bool NeedsToTick()
	{
		if (null != CurrentNode && 
		    CurrentNode.ChangeRatePerSecond != 0 &&
		    ( DateTimeService.Current.UtcNow < CurrentNode.ChangeRateEnd
		 	|| CurrentNode.ChangeRateEnd.Equals(DateTime.MinValue) ))
		{
			// A full node keeps ticking only while it is draining; a filling node stops at
			// capacity. A ChangeRateEnd of MinValue means the change has no end.
			if (CurrentQuantity >= CurrentNode.MaxQuantity)
			{
				return (CurrentNode.ChangeRatePerSecond < 0);
			}
			
			return true;
		}
		
		return false;
	}

	void StartTicking()
	{
		quantityTickerRoutine = MonoBehaviourHost.Instance.StartCoroutine(QuantityTicker());
	}
	
	IEnumerator QuantityTicker() 
	{
		while (NeedsToTick())
		{
			UpdateQuantity();
			yield return new WaitForSeconds(TickerFrequencyInSeconds);
		}
		// Cleared when the loop ends, so a later map cache update or Refresh can start a new
		// coroutine.
		quantityTickerRoutine = null;
	}

	void UpdateQuantity()
	{
		CurrentQuantity = (long)(CurrentNode.Quantity + GetModifier());
	}
	
	Double GetModifier()
	{
		try {
			double currRate =  CurrentNode.ChangeRatePerSecond;
			TimeSpan timeDiff = GetCurrentTime() - GetStartTime();
			// Example: with a rate of 2 per second and 10 seconds elapsed since the start time,
			// the modifier is 2 × (10 − 1) = 18, added to the reported quantity.
			return currRate * (timeDiff.TotalSeconds + TimeOffsetBuffer);
		} catch (Exception e) {
			log.Error("Received a null change rate when expecting it to be not null. \n{0}",e.Message);
		}
		return 0;
	}

	DateTime GetCurrentTime() 
	{
		if (CurrentNode.ChangeRateEnd.Equals(DateTime.MinValue))
		{
			return DateTimeService.Current.UtcNow;
		}
		// Elapsed time stops at ChangeRateEnd once that moment has passed; a MinValue end means
		// the current time is always used.
		return CurrentNode.ChangeRateEnd < DateTimeService.Current.UtcNow ? CurrentNode.ChangeRateEnd : DateTimeService.Current.UtcNow;
	}
	
	DateTime GetStartTime()
	{
		// Counting starts from whichever is later: the last quantity update from the server or the
		// start of the change rate.
		return CurrentNode.QuantityUpdatedTime > CurrentNode.ChangeRateStart ? CurrentNode.QuantityUpdatedTime : CurrentNode.ChangeRateStart;
	}
}
