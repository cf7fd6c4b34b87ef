/*
 * Fires OnClickAndPointerOver on pointer down and again whenever the pointer enters while a press
 * is active. It fires OnPointerReleased on pointer up. The press flag is static, so a press on any
 * instance arms every instance's enter handling, and a release on any instance disarms all of
 * them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace GameClient
{
    internal class ClickAndPointerOverHandler : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerUpHandler, IDragHandler
    {
        [SerializeField]
        private UnityEvent OnClickAndPointerOver;

        [SerializeField]
        private UnityEvent OnPointerReleased;

        private static bool performActionOnEnter = false;

        public void OnPointerDown(PointerEventData eventData)
        {
            performActionOnEnter = true;
            OnClickAndPointerOver.Invoke();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (performActionOnEnter)
            {
                OnClickAndPointerOver.Invoke();
            }
        }

        public void OnPointerUp (PointerEventData eventData)
        {
            performActionOnEnter = false;

            if (OnPointerReleased != null)
            {
                OnPointerReleased.Invoke();
            }
        }

        /// <summary>
        /// This method is intentionally empty. Implementing IDragHandler makes this object the drag
        /// target for presses that start on it, rather than an ancestor that handles drags.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        
        }
    }
}
