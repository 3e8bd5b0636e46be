using UnityEngine;
using UnityEngine.EventSystems;

namespace PelreLin
{
    /// <summary>
    /// On-screen stick of the round screen; letting go puts the stick back in the middle.
    /// </summary>
    public class UIJoystick : MonoBehaviour, IEndDragHandler
    {
        [SerializeField] private Transform stick;

        public void OnEndDrag(PointerEventData eventData)
        {
            if (stick != null)
                stick.localPosition = Vector3.zero;
        }
    }
}
