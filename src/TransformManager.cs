/*
 * Gives each step an index into parallel inspector arrays: a path point with its speed and curve
 * for moves, and a size reference with its speed and curve for scaling. It starts the matching
 * tween on the required Itween component. Every call sets destination, speed and curve and then
 * plays, and an index past any of the arrays throws.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Itween))]
public class TransformManager : MonoBehaviour
{
    /// <summary>
    /// Filled on the first OnEnable; until then every method except the first SetMovement overload
    /// throws on it.
    /// </summary>
    Itween itween;

    [Header("Position")] public Transform[] path;
    public float[] movementSpeed;
    public AnimationCurve[] movementCurve;

    [Header("Scale")] public Transform[] size;
    public float[] resizeSpeed;
    public AnimationCurve[] resizeCurve;

    void OnEnable()
    {
        if (itween == null)
        {
            itween = this.GetComponent<Itween>();
        }
    }

    public bool GetOnWork()
    {
        return itween.enabled;
    }

    /// <param name="index">تغییر خواهد کرد speed  و curve  و position مرحله‌ای که</param>
    /// <param name="deactivate">خاموش می شود Gameobject این</param>
    /// <param name="onEnd">تمام میشمد event بعد از اینکه</param>
    public void SetMovement(int index, bool deactivate, System.Action onEnd = null)
    {
        // Activating first, when the parents are active, runs OnEnable on an object never enabled,
        // which fills itween before the check below.
        if (!deactivate && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (itween == null)
        {
            return;
        }

        // nextStep gets onEnd even when it is null, while the FromTo overloads call nextStep only
        // for a non-null action.
        itween.nextStep(onEnd);
        itween.activate(deactivate);
        itween.refPositionTween.setDestination(path[index].position);
        itween.refPositionTween.setSpeed(movementSpeed[index]);
        itween.refPositionTween.setAnimationCurve(movementCurve[index]);
        itween.refPositionTween.play();
    }

    public void SetMovement(int index)
    {
        itween.activate(false);
        itween.refPositionTween.setDestination(path[index].position);
        itween.refPositionTween.setSpeed(movementSpeed[index]);
        itween.refPositionTween.setAnimationCurve(movementCurve[index]);
        itween.refPositionTween.play();
    }

    public void SetMovementFromTo(int indexFrom, int indexTo, System.Action action = null)
    {
        itween.activate(false);
        // The jump happens before play, so the tween starts from path[indexFrom]; speed and curve
        // come from the destination step, so moving 0 to 2 uses movementSpeed[2].
        itween.transform.position = path[indexFrom].position;
        if (action != null)
        {
            itween.nextStep(action);
        }

        itween.refPositionTween.setDestination(path[indexTo].position);
        itween.refPositionTween.setSpeed(movementSpeed[indexTo]);
        itween.refPositionTween.setAnimationCurve(movementCurve[indexTo]);
        itween.refPositionTween.play();
    }

    public void SetMovementFromToPosition(int indexFrom, Vector2 target, System.Action action = null)
    {
        itween.activate(false);
        if (action != null)
        {
            itween.nextStep(action);
        }

        // Speed and curve come from indexFrom here, since the target is a free position with no
        // step of its own.
        itween.transform.position = path[indexFrom].position;
        itween.refPositionTween.setDestination(target);
        itween.refPositionTween.setSpeed(movementSpeed[indexFrom]);
        itween.refPositionTween.setAnimationCurve(movementCurve[indexFrom]);
        itween.refPositionTween.play();
    }

    public void SetMovementFromToPositionWithSpeed(int indexFrom, Vector2 target, float speed)
    {
        itween.activate(false);

        itween.transform.position = path[indexFrom].position;
        itween.refPositionTween.setDestination(target);
        // The given speed replaces movementSpeed and keeps its duration meaning: 2 gives a
        // two-second move.
        itween.refPositionTween.setSpeed(speed);
        itween.refPositionTween.setAnimationCurve(movementCurve[indexFrom]);
        itween.refPositionTween.play();
    }

    public void SetResize(int index)
    {
        itween.activate(false);
        // The scale target is copied from the localScale of that step's reference transform.
        itween.refScaleTween.setDestination(size[index].localScale);
        itween.refScaleTween.setSpeed(resizeSpeed[index]);
        itween.refScaleTween.setAnimationCurve(resizeCurve[index]);
        itween.refScaleTween.play();
    }

    public void SetResize(int index, bool deactive)
    {
        // Same as SetResize(index), except that the flag is passed through to activate.
        itween.activate(deactive);
        itween.refScaleTween.setDestination(size[index].localScale);
        itween.refScaleTween.setSpeed(resizeSpeed[index]);
        itween.refScaleTween.setAnimationCurve(resizeCurve[index]);
        itween.refScaleTween.play();
    }
}
