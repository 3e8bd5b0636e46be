/*
 * Tracks whether a UI pointer is held on this object through EventSystem down and up events, and
 * calls SetDirection every frame while it is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DirectionButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public bool pressing = false;
	
	public void SetDirection() { }
	
	public void OnPointerDown(PointerEventData eventData) {
		pressing = true;
	}
	
	public void OnPointerUp(PointerEventData eventData) {
		pressing = false;
	}
	
	void Update() {
		if (pressing) { SetDirection(); }
	}
}
