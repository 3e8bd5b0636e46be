/*
 * Forwards pointer events on a UI object to onLongPress. With bPressUpdate off, the event fires
 * once on pointer down and again on pointer up. With it on, the down and up handlers stay silent,
 * and Update fires the event every frame while bPress is set; pointer up or exit clears bPress.
 */
using UnityEngine.EventSystems;

namespace PelreLin
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    
    public class ButtonLongPress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField] [Tooltip("How long must pointer be down on this object to trigger a long press")]
        public bool bPressUpdate = false;
        public bool bPress = false;

        public UnityEvent onLongPress = new UnityEvent();

        public void OnPointerDown(PointerEventData eventData)
        {
            bPress = true;

            if (bPressUpdate == false)
                onLongPress.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            bPress = false;

            if (bPressUpdate == false)
                onLongPress.Invoke();
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            bPress = false;
        }

        void OnLongPress()
        {
        }

        private void Update()
        {
            // Invokes once per frame, so listeners run repeatedly for as long as the pointer stays
            // down over the object.
            if (bPressUpdate == true && bPress == true)
                onLongPress.Invoke();
        }
    }
}
