using GameClient;
using Turbine.Unity;
using UnityEngine;

/// <summary>
/// Scene-wide pool for experience gain and level-up particles, reached through Current while the
/// object exists.
/// </summary>
public class ExperiencePool : NotificationMonoBehaviour
{
    private GameObjectPool xpParticles;

    [SerializeField]
    private GameObject gainPrefab;

    [SerializeField]
    private GameObject levelPrefab;

    [SerializeField]
    private int poolSize;

    public static ExperiencePool Current { get; private set; }

    private void Awake()
    {
        Current = this;
        // poolSize comes from the inspector, so Awake needs it set before it runs.
        xpParticles = new GameObjectPool(this, true, false, poolSize, true);
    }

    /// <summary>
    /// Request an object from the pool, add it to the experience particles and initialize it.
    /// </summary>
    /// <param name="startPosition">Transform position origin of the particles effect.</param>
    /// <param name="amount">The amount of experience theis gain effect is representing.</param>
    public void RequestGainParticles(Vector3 startPosition, long amount)
    {
        // The pool can return null, for example when it is exhausted, so that case is handled
        // below.
        GameObject particles = xpParticles.RequestObject(gainPrefab);

        if (particles == null)
        {
            this.Logger.Warn("NULL 'particles' GameObject in ExperiencePool, early out");
            return;
        }

        // The position is set before Initialize because Initialize reads it as the tween's start
        // point.
        particles.transform.position = startPosition;

        ExperienceGain gain = particles.GetComponent<ExperienceGain>();
        gain.Initialize(amount);
    }

    public void TriggerLevelParticles()
    {
        // Nothing is spawned while the object is inactive. As in RequestGainParticles, a null
        // return is checked here.
        if (this.gameObject.activeInHierarchy)
        {
            GameObject particles = xpParticles.RequestObject(levelPrefab);

            if (particles == null)
            {
                this.Logger.Warn("NULL 'particles' GameObject in ExperiencePool, early out");
                return;
            }

            particles.transform.position = this.transform.position;
            particles.SetActive(true);
        }
    }

    protected override void OnDestroy()
    {
        // Clears the static reference so the destroyed object cannot be reached.
        Current = null;
    }
}
