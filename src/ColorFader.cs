/*
 * Fades a sprite's alpha in, out, or in then out, using a coroutine helper. FadeIn and FadeInOut
 * record the sprite's current color as the target; the renderer is enabled before fading in and
 * disabled after fading out. A call made while a fade runs is ignored, not queued.
 */
using UnityEngine;

public class ColorFader : MonoBehaviour {

	public SpriteRenderer target;
	private Color defaultColor = Color.white;

	private bool fading = false;

	public void FadeIn(float duration) {
		if (fading)
			return;
		// Taking the current color lets the fade end at the sprite's own alpha rather than full
		// opacity.
		defaultColor = target.color;
		fading = true;
		target.enabled = true;
		StartCoroutine(Utils.DoOverTime(duration, (float dt) => {
			Color c = defaultColor;
			c.a = Mathf.Lerp(0, defaultColor.a, dt);
			target.color = c;
		}, () => {
			fading = false;
			target.color = defaultColor;
		}));
	}

	public void FadeOut(float duration) {
		if (fading)
			return;
		fading = true;
		StartCoroutine(Utils.DoOverTime(duration, (float dt) => {
			// Fades from the color last recorded by a fade-in (white if there was none), not from
			// the sprite's present color.
			Color c = defaultColor;
			c.a = Mathf.Lerp(defaultColor.a, 0, dt);
			target.color = c;
		}, () => {
			fading = false;
			target.enabled = false;
			// The full color is put back after disabling, so the next fade-in reads the real alpha
			// instead of zero.
			target.color = defaultColor;
		}));
	}

	public void FadeInOut(float inTime, float remainTime, float outTime) {
		if (fading)
			return;
		defaultColor = target.color;
		fading = true;
		target.enabled = true;
		StartCoroutine(Utils.DoOverTime(inTime, (float dt) => {
			Color c = defaultColor;
			c.a = Mathf.Lerp(0, defaultColor.a, dt);
			target.color = c;
		}, () => {
			target.color = defaultColor;
			// The sprite holds full alpha for remainTime before the fade-out begins.
			StartCoroutine(Utils.DoDelayed(remainTime, () => {
				StartCoroutine(Utils.DoOverTime(outTime, (float dt) => {
					Color c = defaultColor;
					c.a = Mathf.Lerp(defaultColor.a, 0, dt);
					target.color = c;
				}, () => {
					fading = false;
					target.enabled = false;
					target.color = defaultColor;
				}));
			}));
		}));
	}
}
