/*
 * Plays a particle effect each time the player saves their banner and turns it off when the
 * particles finish. The event handler activates the target and runs DisableOnComplete on
 * MonoBehaviourHost rather than on this component. Disabling this component stops that coroutine
 * and hides the effect. The event subscription lasts from Start to OnDestroy.
 */
using Turbine;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;

namespace GameClient
{
    public class BannerVfxTrigger : MonoBehaviour
    {
        public ParticleSystem target;

        private Coroutine currentCoroutine;

        private void Start()
        {
            PlayerModel.Current.SavedMyBannerEvent += Current_SavedMyBannerEvent;
        }

        void OnDisable()
        {
            target.gameObject.SetActive(false);

            CancelCoroutine();
        }

        private void OnDestroy()
        {
            PlayerModel.Current.SavedMyBannerEvent -= Current_SavedMyBannerEvent;
        }

        private void Current_SavedMyBannerEvent()
        {
            CancelCoroutine();

            if (target == null)
            {
                LogManager.GetLogger<BannerVfxTrigger>().Error("Banner Vfx Trigger has no trigger.");
                return;
            }

            target.gameObject.SetActive(true);

            // Started on the shared host, so its lifetime follows the host. CancelCoroutine and
            // OnDisable stop it explicitly.
            currentCoroutine = MonoBehaviourHost.Instance.StartCoroutine(DisableOnComplete());
        }

        private void CancelCoroutine()
        {
            if (currentCoroutine != null)
            {
                MonoBehaviourHost.Instance.StopCoroutine(currentCoroutine);
                currentCoroutine = null;
            }
        }

        private System.Collections.IEnumerator DisableOnComplete()
        {
            // Waits for playback to start first, so a system that has not begun yet is not
            // mistaken for finished.
            while (!target.isPlaying)
            {
                yield return null;
            }

            // IsAlive(true) includes child systems, so this waits until all of them have no live
            // particles.
            while (target.IsAlive(true))
            {
                yield return null;
            }

            target.gameObject.SetActive(false);
        }
    }
}
