using GameClient;
using GameShared;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using UnityEngine;

/// <summary>
/// Plays the expected animation and sfx when a monster on the map is selected
/// </summary>
public class MonsterSelectionPlayAnimation : MonoBehaviour
{
    private Animator monsterAnimator;

    /// <summary>
    /// Caches the first Animator found on this object or its children, since the model sits under
    /// the prefab root.
    /// </summary>
    void Awake()
    {
        // The prefab for a monster contains both the model and the mod selection computer.
        // Therefore we need to find the Animator component for the model from the socket prefab
        monsterAnimator = GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Public method for the Animation Event to call. Animation events require a single signature argument which can be pulled by the animation event
    /// </summary>
    /// <param name="dataID"></param>
    public void PlayMonsterAnimationWithSfx(DataID dataID)
    {
        PlayMonsterAnimation();
        PlaySfx(dataID);
    }

    /// <summary>
    /// Unity's implicit bool check on the Animator covers both a missing component and a destroyed
    /// one.
    /// </summary>
    public void PlayMonsterAnimation()
    {
        if (!monsterAnimator)
        {
            return;
        }

        monsterAnimator.SetTrigger("Fidget");
    }

    private void PlaySfx(DataID dataID)
    {
        // DataID.Invalid means the animation event carried no sound, so only the animation plays.
        if (dataID == DataID.Invalid)
        {
            return;
        }

        // For now everything will default to the Select Sfx.
        ServiceProvider.Current.GetService<AudioService>().PlayAssociatedSoundDeferred(dataID, "Select", false, 0.2f).Catch(exception =>
        {
            // Failures from the deferred sound load are only logged, so a missing sound never
            // stops the animation.
            LogManager.GetLogger<TroopTrainingManager>().Error("{0}", exception);
        });
    }
}
