/*
 * Animates a Transform's position or scale from its value when motion starts to a destination,
 * shaped by an AnimationCurve. The base class keeps the timer, destination, speed, curve and
 * setters; each subclass overrides Advance to move the timer and write the transform. Set
 * destination, speed and curve before play, then call Update repeatedly; it returns true while the
 * tween runs.
 */
using UnityEngine;

public class TransformItween
{
    protected bool autoChange = false;
    protected float timer = 0;
    protected float changeSpeed;
    protected AnimationCurve changeCurve;

    protected Vector2 from = Vector2.zero;
    protected Vector2 to = Vector2.zero;

    public bool Update()
    {
        if (autoChange)
        {
            timer = Advance(timer);
        }
        // Returns the flag after advancing, so the call that finishes the tween already returns
        // false.
        return autoChange;
    }

    protected virtual float Advance(float time)
    {
        return time;
    }

    protected bool fromCaptured = false;
    /// <summary>
    /// Restarts from zero and clears fromCaptured so the start value is read again.
    /// </summary>
    public void play()
    {
        timer = 0;
        fromCaptured = false;
        autoChange = true;
    }

    public void setDestination(Vector2 pos)
    {
        to = pos;
    }

    public void setAnimationCurve(AnimationCurve curve)
    {
        this.changeCurve = curve;
    }

    public void setSpeed(float speed)
    {
        changeSpeed = speed;
    }

    protected Transform refTransform;
}

public class PositionTween : TransformItween
{
    public PositionTween(Transform trans)
    {
        refTransform = trans;
    }

    protected override float Advance(float time)
    {
        // changeSpeed works as a duration in seconds: with 0.5 the timer goes from 0 to 1 in half
        // a second.
        time += Time.deltaTime / changeSpeed;
        float t = changeCurve.Evaluate(time);
        float z = refTransform.position.z;
        if (!fromCaptured)
        {
            // The start is read on the first Advance after play, not in play, so a position set
            // right after play still counts as the start.
            from = new Vector3(refTransform.position.x, refTransform.position.y, z);
            fromCaptured = true;
        }
        float dX = to.x - from.x;
        float dY = to.y - from.y;
        refTransform.position = new Vector3(from.x + t * dX, from.y + t * dY, z);

        // Ends only when the curve returns exactly 1; curves clamp past their last key, so one
        // ending at value 1 stops once the timer passes it.
        if (t == 1)
        {
            autoChange = false;
        }
        return time;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(from, to);
    }
}

public class ScaleTween : TransformItween
{
    public ScaleTween(Transform trans)
    {
        refTransform = trans;
    }

    protected override float Advance(float time)
    {
        time += Time.deltaTime / changeSpeed;
        float t = changeCurve.Evaluate(time);
        if (!fromCaptured)
        {
            from = new Vector2(refTransform.localScale.x, refTransform.localScale.y);
            fromCaptured = true;
        }

        float dX = to.x - from.x;
        float dY = to.y - from.y;

        // The Vector2 converts to a Vector3 with z 0, so the z scale is set to 0.
        refTransform.localScale = new Vector2(from.x + t * dX, from.y + t * dY);

        if (t == 1)
        {
            autoChange = false;
        }
        return time;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(refTransform.position + new Vector3(0, refTransform.localScale.y / 2, 0), refTransform.localScale);

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(refTransform.position + new Vector3(0, to.y / 2, 0), to);
    }
}
