using GameClient;
using Turbine.Unity;
using UnityEngine;

/// <summary>
/// HUD target the experience particles fly to. Each arrival triggers a particle effect here.
/// </summary>
public class HUDExperienceDisplay : NotificationMonoBehaviour
{

    private GameObjectPool itemParticles;

    [SerializeField]
    private GameObject itemPrefab;

    /// <summary>
    /// the size of the pool of item particle effects
    /// </summary>
    [SerializeField]
    private int poolSize;

    private Animator animator;

    public static HUDExperienceDisplay Current { get; private set; }

    /// <summary>
    /// Current is set in Awake, so ExperienceGain can only find this object once it has woken.
    /// </summary>
    void Awake()
    {
        Current = this;
        animator = this.GetComponent<Animator>();
        itemParticles = new GameObjectPool(this, false, false, poolSize, true);
    }

    public void TriggerHUDAnimator()
    {
        animator.SetTrigger("ItemGained");
    }

    public void TriggerParticles()
    {
        //can't trigger an instant destroy effect if the game object is inactive, therefore we have to not create it in the first place
        if (this.gameObject.activeInHierarchy)
        {
            GameObject itemParticleEffect = itemParticles.RequestObject(itemPrefab);
            itemParticleEffect.SetActive(true);
        }
    }

    protected override void OnDestroy()
    {
        // Clears the static reference so the destroyed object cannot be reached.
        Current = null;
    }
}
