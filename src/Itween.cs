using UnityEngine;

/// <summary>
/// Runs the PositionTween and ScaleTween of its own transform each frame; TransformManager sets
/// them up and starts them. It stays enabled while a tween runs (TransformManager.GetOnWork).
/// When both have ended it disables itself, hides the GameObject if activate(true) asked for it,
/// and then calls the callback queued by nextStep, once.
/// </summary>
public class Itween : MonoBehaviour
{
    public PositionTween refPositionTween;
    public ScaleTween refScaleTween;

    System.Action onEnd;
    bool deactivate;

    void Awake()
    {
        refPositionTween = new PositionTween(transform);
        refScaleTween = new ScaleTween(transform);
    }

    /// <summary>
    /// Queues the callback for the end of the running tweens, in place of any queued before.
    /// </summary>
    public void nextStep(System.Action onEnd)
    {
        this.onEnd = onEnd;
    }

    /// <summary>
    /// true hides the GameObject when the tweens end; false shows a hidden GameObject now. Either
    /// way the tweens are run from this frame on. A queued callback stays.
    /// </summary>
    public void activate(bool deactivate)
    {
        this.deactivate = deactivate;
        if (!deactivate && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        enabled = true;
    }

    void Update()
    {
        // Both tweens are advanced every frame, so a move and a resize run side by side.
        if (refPositionTween.Update() | refScaleTween.Update())
        {
            return;
        }

        enabled = false;
        var action = onEnd;
        onEnd = null;
        if (deactivate)
        {
            gameObject.SetActive(false);
        }
        // Called last, so the callback may start the next step on this same Itween.
        action?.Invoke();
    }
}
