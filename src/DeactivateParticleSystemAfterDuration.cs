using UnityEngine;

/// <summary>
///  Simple script to disable a particle system after some time
/// </summary>
public class DeactivateParticleSystemAfterDuration : MonoBehaviour
{
    [SerializeField]
    private float duration = 0f;

    // Update is called once per frame
    void Update()
    {
        // Counts down in scaled seconds and deactivates the object at zero or below.
        if (this.duration > 0f)
        {
            this.duration -= Time.deltaTime;
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }
}
