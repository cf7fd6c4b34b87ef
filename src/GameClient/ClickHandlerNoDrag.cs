/*
 * Counts a press as a click only if no drag happened before release. Pointer down sets
 * SelectMeOnPointerUp, any drag clears it, and pointer up invokes OnClickedWithoutDrag if it is
 * still set before clearing it. Every assignment to the flag raises SelectMeOnPointerUpChanged,
 * even when the value does not change.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace GameClient
{
    public class ClickHandlerNoDrag : MonoBehaviour,
        IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        bool selectMeOnPointerUp;
        public event UnityAction<bool> SelectMeOnPointerUpChanged;
        public bool SelectMeOnPointerUp {
            get {
                return selectMeOnPointerUp;
            }
            set {
                selectMeOnPointerUp = value;

                if (null != SelectMeOnPointerUpChanged) {
                    SelectMeOnPointerUpChanged( value );
                }
            }
        }

        [Tooltip( "The event to call when this object clicked. This cannot be removed at runtime-- see Add and RemoveListener in code instead." )]
        public UnityEvent OnClickedWithoutDrag = new UnityEvent();

        /// <summary>
        /// Unity sends drag events only after the pointer moves past the event system's drag
        /// threshold, so small jitter still counts as a click.
        /// </summary>
        public void OnDrag( PointerEventData pe )
        {
            SelectMeOnPointerUp = false;
        }

        public void OnPointerUp( PointerEventData pe )
        {
            if( SelectMeOnPointerUp && null != OnClickedWithoutDrag )
            {
                OnClickedWithoutDrag.Invoke();
            }

            // Clearing the flag after release means a later pointer up without a new press cannot
            // fire the event again.
            SelectMeOnPointerUp = false;
        }

        public void OnPointerDown( PointerEventData pe )
        {
            SelectMeOnPointerUp = true;
        }
    }
}
