/*
 * Plays HUD feedback for power and item changes. PowerChangeBox is a pooled label that shows a
 * signed power change and tweens from where it spawned to HUDPowerDisplay.Current's particle
 * location. When the tween ends, it hands the change to the HUD, which refreshes displayed power
 * through PowerModel and fires a Green or Red animator trigger. The box then goes back to its
 * pool. HUDPowerDisplay and HUDItemDisplay each publish themselves through a static Current set in
 * Awake and cleared on destroy. Initialize therefore needs this object's Awake to have run and
 * HUDPowerDisplay.Current to be set.
 */
using UnityEngine;
using Turbine;
using Turbine.Unity;
using System.Collections.Generic;

public class PowerChangeBox: NotificationMonoBehaviour
{
    private PositionTween tween;

    public bool Positive
    {
        get { return positive; }
        private set { SetProperty(ref positive, value); }
    }

    public string Amount
    {
        get { return amount; }
        private set { SetProperty(ref amount, value); }
    }

    private void Awake()
    {
        tween = GetComponent<PositionTween>();
    }

    public void Initialize(float change)
    {
        // Adding the handler here and removing it in the completion handler's finally block pairs
        // each pooled use with one subscription.
        tween.OnComplete += PositionTween_OnComplete;

        changeAmount = change;

        // Zero takes the else branch, so a change of 0 shows "0" with Positive false. N0 rounds to
        // a whole number with group separators, so 1234.6 shows as "+1,235" in a comma-separated
        // culture.
        if (change > 0)
        {
            Amount = string.Format("+{0:N0}", change);
            Positive = true;
        }
        else
        {
            Amount = string.Format("{0:N0}", change);
            Positive = false;
        }

        tween.From = gameObject.transform.position;
        // The target position is copied at this moment, so the tween does not follow the HUD if it
        // moves afterwards.
        tween.To = HUDPowerDisplay.Current.ParticleLocation.transform.position;
        gameObject.SetActive(true);
    }

    public void PositionTween_OnComplete()
    {
        // The finally block drops the handler even if the HUD is gone and the call on Current
        // throws.
        try
        {

            HUDPowerDisplay.Current.TriggerHUDAnimator(changeAmount);
            GetComponent<PooledGameObject>().Pool.ReturnObject(this.gameObject);
            gameObject.SetActive(false);
        }
        finally
        {
            tween.OnComplete -= PositionTween_OnComplete;
        }
    }

    private bool positive;
    private string amount;
    private float changeAmount;
}

public class HUDPowerDisplay : NotificationMonoBehaviour
{
    private Animator animator;
    [SerializeField]
    private GameObject upParticles, downparticles;
    [SerializeField]
    private Transform particleLocation;
    private List<GameObject> downParticleGOs = new List<GameObject>();
    private List<GameObject> upParticleGOs = new List<GameObject>();
    private bool positive;

    /// <summary>
    /// The last HUDPowerDisplay to run Awake wins, and any instance's OnDestroy resets this to
    /// null.
    /// </summary>
    public static HUDPowerDisplay Current { get; private set; }

    public Transform ParticleLocation
    {
        get{return particleLocation;}
    }

    public bool Positive
    {
        get{ return positive; }

        set{ SetProperty(ref positive, value); }
    }

    private void Awake()
    {
        Current = this;
        animator = GetComponent<Animator>();
    }

    public void TriggerHUDAnimator(float change)
    {
        // Any change of zero or less plays the Red trigger and sets Positive to false.
        ServiceProvider.Current.GetRequiredService<PowerModel>().StartUpdateDisplayedPower();
        if (change > 0)
        {
            Positive = true;
            animator.SetTrigger("Green");
        }
        else
        {
            Positive = false;
            animator.SetTrigger("Red");
        }
    }

    /// <summary>
    /// Reuses the first inactive burst in the list. Only when every burst is active does it
    /// instantiate a new one under particleLocation, keeping the prefab's local transform, and add
    /// it to the list.
    /// </summary>
    public void TriggerUpParticles()
    {
        foreach (GameObject particles in upParticleGOs)
        {
            if (particles.activeSelf == false)
            {
                particles.SetActive(true);
                return;
            }
        }
        GameObject resourceBurst = GameObject.Instantiate(upParticles, particleLocation, false) as GameObject;
        upParticleGOs.Add(resourceBurst);
    }

    public void TriggerDownParticles()
    {
        foreach (GameObject particles in downParticleGOs)
        {
            if (particles.activeSelf == false)
            {
                particles.SetActive(true);
                return;
            }
        }
        GameObject resourceBurst = GameObject.Instantiate(downparticles, particleLocation, false) as GameObject;
        downParticleGOs.Add(resourceBurst);
    }

    protected override void OnDestroy()
    {
        HUDPowerDisplay.Current = null;
    }
}

public class HUDItemDisplay : NotificationMonoBehaviour
{
    private GameObjectPool itemParticles;

    private Animator animator;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private int poolSize;

    public static HUDItemDisplay Current { get; private set; }


    private void Awake()
    {
        Current = this;
        animator = GetComponent<Animator>();
        // The particle pool is sized by the serialized poolSize and owned by this component.
        this.itemParticles = new GameObjectPool(this, false, false, poolSize);
    }

    public void TriggerHUDAnimator()
    {
        animator.SetTrigger("ItemGained");
    }

    public void TriggerParticles()
    {
        // The pool can hand back null, in which case no particles play for this call.
        GameObject particles = itemParticles.RequestObject(itemPrefab);
        if (null != particles)
        {
            particles.SetActive(true);
        }
    }


    protected override void OnDestroy()
    {
        HUDItemDisplay.Current = null;
    }
}
