/*
 * Runs once at start: on a screen narrower than ReferenceRatio, it enlarges the camera's
 * orthographic size so the reference width stays in view, and turns the canvas to world space
 * sized to that ratio.
 */
using UnityEngine;

public class AspectFixer : MonoBehaviour {

	public Vector2 ReferenceRatio = new Vector2(9,16);

	private void Start() {
		float currentRatio = (float)Screen.width / Screen.height;
		float referenceRatio = ReferenceRatio.x / ReferenceRatio.y;

		if (currentRatio < referenceRatio) {
			// A 1080x2340 screen gives about 0.4615 against 9/16 = 0.5625, so scale is about
			// 1.219; wider screens skip this block entirely.
			float scale = referenceRatio / currentRatio;

			Camera cam = GetComponent<Camera>();
			if (cam != null)
				cam.orthographicSize *= scale;

			Canvas canvas = GetComponent<Canvas>();
			if (canvas != null) {
				canvas.renderMode = RenderMode.WorldSpace;
				RectTransform trans = canvas.transform as RectTransform;
				Vector2 newSize = trans.sizeDelta;
				// The width is rebuilt from the height, so the canvas keeps the reference ratio
				// whatever screen shape it started from.
				newSize.x = newSize.y * referenceRatio;
				trans.sizeDelta = newSize;
			}
		}
	}
}
