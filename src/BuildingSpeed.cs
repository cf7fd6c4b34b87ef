/*
 * Drives a building's child particle effects from its harvest progress. Setting LastHarvestTime or
 * HarvestModel recomputes how much currency has built up since the last harvest. Once that reaches
 * capacity, every particle system is paused; until then they play, and a recheck is scheduled for
 * the moment capacity will be reached. The particle array is filled in Awake, so the Speed setter
 * depends on Awake having run first.
 */
using System;
using UnityEngine;
using Turbine.Unity;

public class BuildingSpeed : NotificationMonoBehaviour
{
	//=========================================================================
	//	CONSTANTS
	//=========================================================================

    public float Speed_Multiplier = 1.0f;

	//=========================================================================
	//	FIELDS
	//=========================================================================

    private DateTime lastHarvestTime = DateTime.MinValue;
    public DateTime LastHarvestTime
    {
        get { return lastHarvestTime; }
        set { SetProperty(ref lastHarvestTime, value); CalculateSpeed(); }
    }

    private GameClient.BuildingHarvestingModel harvestModel;
    public GameClient.BuildingHarvestingModel HarvestModel
    {
        get { return harvestModel; }
        set { SetProperty(ref harvestModel, value); CalculateSpeed(); }
    }

    private ParticleSystem[] particles;

    private float speed = 1.0f;
    public float Speed
    {
        get { return speed; }
        set
        {
            // The stored value is the incoming value times Speed_Multiplier, so with a multiplier
            // of 0.5 setting 1 stores 0.5. Setting 0 always stores 0, which pauses the particles
            // below.
            SetProperty(ref speed, (value * Speed_Multiplier));

            foreach(ParticleSystem particle in particles)
            {
                if(Speed <= 0)
                {
                    particle.Pause();
                }
                else
                {
                    particle.Play();
                }
            }
        }
    }

	//=========================================================================
	//	METHODS
	//=========================================================================
    private void Awake()
    {
        particles = gameObject.GetComponentsInChildren<ParticleSystem>();
        // This writes the backing field directly, so Awake raises no change notification and
        // leaves the particle play state untouched.
        speed = Speed_Multiplier;
    }

    private void CalculateSpeed()
    {
        // CancelInvoke with no name drops every pending Invoke on this behaviour, so at most one
        // scheduled recheck is ever pending.
        CancelInvoke();
        if(HarvestModel == null)
        {
            return;
        }

        // With the default LastHarvestTime of DateTime.MinValue, this span is huge. Any positive
        // production rate then counts as full, and the speed is set to 0.
        float hoursToHarvest = (float)(DateTime.Now - LastHarvestTime).TotalHours;
        float produced = hoursToHarvest * HarvestModel.CurrencyProductionPerHour;

        if (produced >= HarvestModel.MaxCapacity)//complete
        {
            Speed = 0;
        }
        else
        {
            Speed = 1.0f;

            // Example: 2 hours since harvest at 50 per hour gives produced 100. With capacity 300,
            // that is (300-100)/50 = 4 hours, so the recheck runs 14400 seconds later.
            float hoursUntilFull = (HarvestModel.MaxCapacity - produced) / HarvestModel.CurrencyProductionPerHour;

            //Update again when we would be at max harvest
            Invoke("CalculateSpeed", hoursUntilFull * 3600f);
        }
    }
}
