/*
 * Raises the UI drag threshold in proportion to screen density above 160 dpi, never lowering it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragThresholdSetter : MonoBehaviour {

	void Start() {
		int dragThreshold =  EventSystem.current.pixelDragThreshold;
		// A threshold of 10 at 480 dpi becomes 30; an unknown dpi of 0 leaves it at 10.
		EventSystem.current.pixelDragThreshold = Mathf.Max (dragThreshold, (int)(dragThreshold * Screen.dpi / 160f));
	}
}
