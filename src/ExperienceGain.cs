/*
 * Flies a pooled experience marker from where it was placed to the HUD experience display, then
 * adds its amount to the experience total and hands the object back to its pool. Awake must run
 * before Initialize, because Initialize uses the tween fetched there. Initialize subscribes the
 * completion handler and the finally block removes it, so each Initialize call is matched by one
 * completion. An exception during completion is only logged as a warning.
 */
using GameClient;
using System;
using Turbine;
using Turbine.Logging;
using Turbine.Unity;

public class ExperienceGain : NotificationMonoBehaviour
{

    private PositionTween posTween;

    private long amountGained;
    private ILogger log;


    void Awake()
    {
        posTween = GetComponent<PositionTween>();
        log = LogManager.Current.GetLogger<ExperienceGain>();
    }

    public void Initialize(long amount)
    {
        amountGained = amount;

        posTween.OnComplete += new Action(PositionTween_OnComplete);
        posTween.From = base.gameObject.transform.position;
        posTween.To = HUDExperienceDisplay.Current.transform.position;

        gameObject.SetActive(true);
    }

    public void PositionTween_OnComplete()
    {
        // tween has completed, trigger additional effects and remove this "particle"

        try
        {
            // add gained xp to the total
            ExperienceModel.Current.AddExperience(amountGained);

            HUDExperienceDisplay.Current.TriggerParticles();
            
            // Remove self
            GetComponent<PooledGameObject>().Pool.ReturnObject(this.gameObject);
            this.gameObject.SetActive(false);
        }
        catch (Exception ex)
        {
            log.Warn("{0}", ex);
        }
        finally
        {
            // Unsubscribing here matters because the object is reused from the pool; without it,
            // the next Initialize would add a second subscription and the amount would be credited
            // twice.
            posTween.OnComplete -= new Action(PositionTween_OnComplete);
        }
    }
}
