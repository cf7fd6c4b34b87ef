/*
 * Fills a progress bar linearly, reaching full after about loadTime seconds (2 by default). It
 * then requests a deferred switch to the Start game mode and disables itself, so the switch is
 * requested only once.
 */
using UnityEngine;
using UnityEngine.UI;
using GameClient;

namespace GameClient
{
    public class UpdateLoadProgress : MonoBehaviour
    {
        public Image progressBar;

        public float loadTime = 2f;

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            progressBar.fillAmount += (Time.deltaTime / loadTime);
            if (progressBar.fillAmount >= 1.0f)
            {
                GameModeManager.Current.TransitionToGameModeDeferred(eGameMode.Start);
                this.enabled = false;
            }
        }
    }
}
