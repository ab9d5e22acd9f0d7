/*
 * Static helpers, mostly coroutines to be run by a MonoBehaviour, that animate position, rotation,
 * scale or image alpha frame by frame, or delay an action by time, frames or a condition. The
 * timed animations record a start time, step once per end of frame, and then snap to the exact
 * target before calling an optional onEnd callback. Most use scaled Time.time, so they slow or
 * stop with Time.timeScale; DoDelayed, DoOverUnscaledTime and WaitForSecondsUnscaled use real time
 * instead. Other helpers convert Unix timestamps, format a TimeSpan, upsert into a non-generic
 * dictionary and draw debug crosses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using DG.Tweening;

public static class Utils {
    /// <summary>
    /// Moves each items[i] toward targets[i], so targets needs at least as many entries as items. A
    /// duration of zero or less skips the loop and jumps straight to the targets.
    /// </summary>
    public static IEnumerator MoveItems(Transform[] items, Vector3[] targets, float duration, Action onEnd = null, bool smooth = false) {
        float startT = Time.time;
        float t = 0;
        Vector3[] starts = new Vector3[items.Length];
        for (int i = 0; i < items.Length; i++)
        {
            starts[i] = items[i].position;
        }
        if(smooth) {
            while (t < duration) {
                for (int i = 0; i < items.Length; i++)
                {
                    // The square root eases out: at a quarter of the duration Sqrt(0.25) = 0.5, so
                    // items are already halfway.
                    items[i].position = Vector3.Lerp(starts[i], targets[i], Mathf.Sqrt(t / duration));
                }
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        else {
            while (t < duration) {
                for (int i = 0; i < items.Length; i++)
                {
                    items[i].position = Vector3.Lerp(starts[i], targets[i], t / duration);
                }
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        // Elapsed time rarely lands exactly on duration, so this final assignment makes the end
        // positions exact.
        for (int i = 0; i < items.Length; i++)
        {
            items[i].position = targets[i];
        }
        if(onEnd != null)
            onEnd();
    }

    /// <summary>
    /// Extension coroutine for a single transform. A non-null curve overrides smooth and maps the
    /// linear fraction to the blend amount.
    /// </summary>
    public static IEnumerator MoveItem(this Transform item, Vector3 target, float duration, Action onEnd = null, bool smooth = false, Func<float, float> curve = null) {
        float startT = Time.time;
        float t = 0;
        Vector3 start = item.position;
        if(smooth && curve == null) {
            while (t < duration) {
                item.position = Vector3.Lerp(start, target, Mathf.Sqrt(t / duration));
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        else {
            while (t < duration) {
                float value = curve == null ? (t / duration) : curve(t / duration);
                // LerpUnclamped lets a curve return values below 0 or above 1, so the item can
                // overshoot and come back before the final snap.
                item.position = Vector3.LerpUnclamped(start, target, value);
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        item.position = target;
        if(onEnd != null)
            onEnd();
    }

    /// <summary>
    /// Lerps position and rotation with the same fraction, so both arrive together; smooth applies
    /// the square-root ease to both.
    /// </summary>
    public static IEnumerator MoveAndRotateItem(Transform item, Vector3 target, Quaternion targetRotation, float duration, Action onEnd = null, bool smooth = false) {
        float startT = Time.time;
        float t = 0;
        Vector3 start = item.position;
        var startRot = item.rotation;
        if(smooth) {
            while (t < duration) {
                item.position = Vector3.Lerp(start, target, Mathf.Sqrt(t / duration));
                item.rotation = Quaternion.Lerp(startRot, targetRotation, Mathf.Sqrt(t / duration));
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        else {
            while (t < duration) {
                item.position = Vector3.Lerp(start, target, t / duration);
                item.rotation = Quaternion.Lerp(startRot, targetRotation, t / duration);
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        item.position = target;
        item.rotation = targetRotation;
        if(onEnd != null)
            onEnd();
    }

    /// <summary>
    /// Rotation-only version of the same timed loop; position is never changed.
    /// </summary>
    public static IEnumerator RotateItem(Transform item, Quaternion targetRotation, float duration, Action onEnd = null, bool smooth = false) {
        float startT = Time.time;
        float t = 0;
        Vector3 start = item.position;
        var startRot = item.rotation;
        if(smooth) {
            while (t < duration) {
                item.rotation = Quaternion.Lerp(startRot, targetRotation, Mathf.Sqrt(t / duration));
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        else {
            while (t < duration) {
                item.rotation = Quaternion.Lerp(startRot, targetRotation, t / duration);
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        item.rotation = targetRotation;
        if(onEnd != null)
            onEnd();
    }

    /// <summary>
    /// Waits in real seconds, so the action still runs while Time.timeScale is zero.
    /// </summary>
    public static IEnumerator DoDelayed(float delay, System.Action action) {
        yield return new WaitForSecondsRealtime(delay);
        action();
    }

    /// <summary>
    /// Same timed loop as MoveItem, applied to localScale, which is relative to the parent.
    /// </summary>
    public static IEnumerator ScaleItem(this Transform item, Vector3 targetScale, float duration, Action onEnd = null, bool smooth = false) {
        float startT = Time.time;
        float t = 0;
        Vector3 start = item.localScale;
        if(smooth) {
            while (t < duration) {
                item.localScale = Vector3.Lerp(start, targetScale, Mathf.Sqrt(t / duration));
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        else {
            while (t < duration) {
                item.localScale = Vector3.Lerp(start, targetScale, t / duration);
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        item.localScale = targetScale;
        if(onEnd != null)
            onEnd();
    }

    /// <summary>
    /// Reports progress as t / duration, in the range 0 to just under 1; a value of 1 is never
    /// passed, so onEnd is where final state belongs. Both branches pass the same linear fraction.
    /// </summary>
    public static IEnumerator DoOverTime(float duration, Action<float> onChange, Action onEnd = null, bool smooth = false) {
        float startT = Time.time;
        float t = 0;
        if(smooth) {
            while (t < duration) {
                if(onChange != null)
                    onChange(t / duration);
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
        else {
            while (t < duration) {
                if(onChange != null)
                    onChange(t / duration);
                yield return new WaitForEndOfFrame();
                t = Time.time - startT;
            }
        }
         if(onEnd != null)
            onEnd();
    }

    /// <summary>
    /// onStart runs synchronously on the first step; the wait uses scaled time, unlike DoDelayed.
    /// </summary>
    public  static IEnumerator DoAfterTime(float duration, Action onEnd = null, Action onStart = null) {
         if(onStart != null)
            onStart();
         yield return new WaitForSeconds(duration);
         if(onEnd != null)
            onEnd();
    }

    /// <summary>
    /// Same as DoOverTime but measured with Time.unscaledTime, so progress continues while the game
    /// is paused by timeScale.
    /// </summary>
    public static IEnumerator DoOverUnscaledTime(float duration, Action<float> onChange, Action onEnd = null, bool smooth = false) {
        float startT = Time.unscaledTime;
        float t = 0;
        if(smooth) {
            while (t < duration) {
                if(onChange != null)
                    onChange(t / duration);
                yield return new WaitForEndOfFrame();
                t = Time.unscaledTime - startT;
            }
        }
        else {
            while (t < duration) {
                if(onChange != null)
                    onChange(t / duration);
                yield return new WaitForEndOfFrame();
                t = Time.unscaledTime - startT;
            }
        }
         if(onEnd != null)
            onEnd();
    }

    /// <summary>
    /// Pulses the scale through four phases of frames steps each: with start 1 and offset 0.2 it
    /// goes to 1.2, down to 0.8, up to 1.1 and back to 1, taking 12 frames with the default count.
    /// </summary>
    public static IEnumerator JollyEffect(Transform transform, float offset, Action action = null, int frames = 3)
    {
        var startScale = transform.localScale;
        var target1Scale = new Vector3(startScale.x + offset, startScale.y + offset);
        var target2Scale = new Vector3(startScale.x - offset, startScale.y - offset);
        var target3Scale = new Vector3(startScale.x + (offset / 2), startScale.y + (offset / 2));
        for (int i = 0; i < frames; i++)
        {
            // The fraction reaches only (frames - 1) / frames, so each phase stops short of its
            // target and the next phase begins from that target.
            transform.localScale = Vector3.Lerp(startScale, target1Scale, (float)i / frames);
            yield return new WaitForEndOfFrame();
        }
        for (int i = 0; i < frames; i++)
        {
            transform.localScale = Vector3.Lerp(target1Scale, target2Scale, (float)i / frames);
            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < frames; i++)
        {
            transform.localScale = Vector3.Lerp(target2Scale, target3Scale, (float)i / frames);
            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < frames; i++)
        {
            transform.localScale = Vector3.Lerp(target3Scale, startScale, (float)i / frames);
            yield return new WaitForEndOfFrame();
        }
        
        // Restores the exact starting scale after the last phase.
        transform.localScale = startScale;
        if(action != null)
            action();
    }


    /// <summary>
    /// Each frame adds a fresh random offset in [-magnitude/2, magnitude/2) to the current
    /// position, so offsets build up until the original position is restored at the end.
    /// </summary>
    public static IEnumerator Shake( Transform trns, float duration = 0.3f, float magnitude = 0.1f) {
        float elapsed = 0.0f;

        Vector3 originalPos = trns.position;

        while (elapsed < duration) {
            // Counts scaled frame time, so a zero timeScale keeps the shake running until time
            // resumes.
            elapsed += Time.deltaTime;          
            float x = UnityEngine.Random.value * magnitude - magnitude / 2;
            float y = UnityEngine.Random.value * magnitude - magnitude / 2;
            trns.position = new Vector3(trns.position.x + x, trns.position.y + y, trns.position.z);
            yield return new WaitForEndOfFrame();
        }
        trns.position = originalPos;
    }

    /// <summary>
    /// Fades image alpha over 30 frames. Fading in activates the object first; fading out
    /// deactivates it only after reaching zero.
    /// </summary>
    public static IEnumerator TintCoroutine(this Image image, bool isFadingIn, float fadeMaxValue = 1, Action onEnd = null) {
        Color newColor = image.color;
        int fadeOutframes = 30;
        int fadeInframes = 30;

        if (isFadingIn) {
            newColor.a = 0;
            image.color = newColor;
            image.gameObject.SetActive(isFadingIn);
            for (int i = 0; i < fadeInframes; i++) {
                // Each step adds 1/30 and clamps to fadeMaxValue, so with a maximum of 0.5 the
                // alpha peaks after 15 frames and stays there for the rest.
                newColor.a += 1f / fadeInframes;
                newColor.a = Mathf.Clamp(newColor.a, 0, fadeMaxValue);
                image.color = newColor;
                yield return new WaitForEndOfFrame();
            }
        }
        else {
            // Fading out always starts from fadeMaxValue, whatever the current alpha is.
            newColor.a = fadeMaxValue;
            image.color = newColor;
            for (int i = 0; i < fadeOutframes; i++) {
                newColor.a -= 1f / fadeOutframes;
                newColor.a = Mathf.Clamp(newColor.a, 0, fadeMaxValue);
                image.color = newColor;
                yield return new WaitForEndOfFrame();
            }
            image.gameObject.SetActive(isFadingIn);
        }

        if(onEnd != null)
            onEnd.Invoke();
    }

    /// <summary>
    /// Yields null, so it checks once per frame against unscaled time and still finishes during a
    /// timeScale pause.
    /// </summary>
    public static IEnumerator WaitForSecondsUnscaled(float duration) {
        float startT = Time.unscaledTime;
        while(Time.unscaledTime - startT < duration)
        {
            yield return null;
        }
    }

    /// <summary>
    /// The condition is tested before the first yield, so when it is already true the action runs
    /// on the first step.
    /// </summary>
    public static IEnumerator DoAfterCondition(Action action, Func<bool> condition) {
        while(!condition()) {
            yield return null;
        }
        action();
    }

    public static IEnumerator DoNextFrame(Action action) {
        yield return new WaitForEndOfFrame();
        action();
    }

    /// <summary>
    /// A frameCount of zero or less runs the action immediately, with no frame wait.
    /// </summary>
    public static IEnumerator DoAfterFrames(Action action, int frameCount) {
        for (int i = 0; i < frameCount; i++)
            yield return new WaitForEndOfFrame();
        action();
    }

    /// <summary>
    /// Adds Unix seconds to the epoch; the result has DateTimeKind.Unspecified, so no time-zone
    /// conversion happens. For example, 86400 gives one day after the epoch.
    /// </summary>
    public static DateTime TimeStampToDateTime(long sec) {
		DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		dateTime = dateTime.AddSeconds(sec);
		return dateTime;
	}

    public static DateTime TimeStampMillisecondsToDateTime(long ms) {
		DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		dateTime = dateTime.AddMilliseconds(ms);

		return dateTime;
	}

    public static long ToTimeStamp(this DateTime dt) {
		// The cast truncates toward zero, so fractional seconds are dropped.
		return (long) (dt - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
	}

    public static long ToTimeStampMilliseconds(this DateTime dt) {
		return (long) (dt - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds;
	}

    /// <summary>
    /// Adds the span to DateTime's minimum value and formats that, so a format such as mm:ss turns
    /// 90 seconds into 01:30. Zero or negative spans format as midnight.
    /// </summary>
    public static String ToFormattedString(this TimeSpan ts, String format) {
        var dateTime = new DateTime();
        if (ts.TotalMilliseconds > 0)
            dateTime = dateTime.AddMilliseconds(ts.TotalMilliseconds);
        return dateTime.ToString(format);
    }

    /// <summary>
    /// Inserts or overwrites, so a key that is already present does not throw from Add.
    /// </summary>
    public static void UpdateValue(this IDictionary dct, object key, object val) {
        if(dct.Contains(key)) {
            dct[key] = val;
        }
        else {
            dct.Add(key, val);
        }
    }

    /// <summary>
    /// Returns defaultValue only when the key is missing; a stored null is returned as null.
    /// </summary>
    public static object Get(this IDictionary dct, object key, object defaultValue) {
        if(dct.Contains(key)) {
            return dct[key];
        }
        else {
            return defaultValue;
        }
    }

    /// <summary>
    /// Draws the two diagonals of a square of half-size len centered on point.
    /// </summary>
    public static void DebugDrawX(Vector2 point, Color? color = null, float? duration = null, float len = 0.5f)
    {
        Vector2 p1 = new Vector2(point.x - len, point.y + len);
        Vector2 p2 = new Vector2(point.x + len, point.y - len);
        Vector2 p3 = new Vector2(point.x + len, point.y + len);
        Vector2 p4 = new Vector2(point.x - len, point.y - len);

        // The overload depends on which optional values are given; a duration given without a
        // color falls through to the default call and is ignored.
        if (color != null && duration != null)
        {
            Debug.DrawLine(p1, p2, (Color)color, (float)duration);
            Debug.DrawLine(p3, p4, (Color)color, (float)duration);
        }
        else if (color != null)
        {
            Debug.DrawLine(p1, p2, (Color)color);
            Debug.DrawLine(p3, p4, (Color)color);
        }
        else
        {
            Debug.DrawLine(p1, p2);
            Debug.DrawLine(p3, p4);
        }
    }
}
