using System.Collections;
using UnityEngine;

namespace GameClient
{
    // Forces the GameObject to Scroll to the topmost location when it is made active.
    class DefaultToTop : MonoBehaviour
    {
        // Tween that scrolls the aforementioned list
        private PositionTween tween;

        void OnEnable()
        {
            tween = GetComponent<PositionTween>();
            StartCoroutine("EndOfFrameDelay");
        }

        private void ScrollToTop()
        {
            Vector3 posTarget = transform.localPosition;

            RectTransform parentTransform = transform.parent.transform as RectTransform; // we need the rectTransform for the height
            float targetHeight = parentTransform.rect.height;
            // A zero height means layout has not run yet; the tween is skipped rather than aimed
            // at a wrong target.
            if (targetHeight <= 0.0f)
            {
                // if we somehow don't have a height yet, don't give the target position a value yet as it would be wrong
                return;
            }
            // Moving the content down half the parent's height shows its top edge.
            posTarget.y = targetHeight / 2;

            //Run the tween
            this.tween.From = transform.localPosition;
            this.tween.To = posTarget;
            this.tween.Play();
        }

        private IEnumerator EndOfFrameDelay()
        {
            yield return new WaitForEndOfFrame();
            ScrollToTop();
        }
    }
}
