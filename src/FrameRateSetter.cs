/*
 * Asks the engine for 60 frames per second at startup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FrameRateSetter : MonoBehaviour {

	void Start() {
		Application.targetFrameRate = 60;
	}
}
