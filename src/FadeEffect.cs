/*
 * Pulses the alpha of a sprite or UI graphic between minAlpha and maxAlpha every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeEffect : MonoBehaviour {

	public Component target;
	public float minAlpha = 0;
	public float maxAlpha = 1;
	public float speed = 1;

	private void Update () {
		Color c = getColor();
		// PingPong keeps the fraction between 0 and 1; at speed 1, one sweep from min to max takes
		// one second.
		c.a = Mathf.Lerp(minAlpha, maxAlpha, Mathf.PingPong(Time.time * speed, 1));
		setColor(c);
	}

	private void setColor(Color c) {
		if (target is SpriteRenderer)
			(target as SpriteRenderer).color = c;
		else if (target is Graphic)
			(target as Graphic).color = c;
	}

	private Color getColor() {
		if (target is SpriteRenderer)
			return (target as SpriteRenderer).color;
		if (target is Graphic)
			return (target as Graphic).color;
		// Any other target reads as white and is never written.
		return Color.white;
	}
}
