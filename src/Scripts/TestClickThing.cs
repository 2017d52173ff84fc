/*
 * Logs every pointer down and up, but logs a drag only once, because the flag is never cleared.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TestClickThing : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {
	private bool mouseDragged;

	public void OnPointerDown(PointerEventData eventData) {
		Debug.Log("Mouse down.");
	}

	public void OnDrag(PointerEventData eventData) {
		if (!mouseDragged) {
			Debug.Log("Mouse dragged.");
			mouseDragged = true;
		}
	}

	public void OnPointerUp(PointerEventData eventData) {
		Debug.Log("Mouse up.");
	}
}
