/*
 * Moves a group of TransformManagers between their resting places and path step 0. transit(false)
 * sends them to step 0, and transit(true) brings them back to the positions recorded on the first
 * call. Helpers in preTransit go to step 0 first, and only the first of them is waited on; action
 * runs once every transform has finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TransitionHelper : MonoBehaviour
{
    public TransitionHelper[] preTransit;
    public TransformManager[] transforms;
    List<Vector2> startPositions = new List<Vector2>();
    bool alreadyOut;

    public void transit(bool status, System.Action action = null)
    {
        // Recorded once, on whichever call comes first, so that call must happen while the
        // transforms sit at their resting places.
        if (startPositions.Count == 0)
        {
            foreach (var t in transforms)
            {
                startPositions.Add(t.gameObject.transform.position);
            }
        }

        if (!status)
        {
            // A second out call with no in call between returns at once and never runs its action.
            if (alreadyOut)
            {
                return;
            }

            alreadyOut = true;
            // Like the move back, action runs once, after the last transform's move ends.
            int outCount = 0;
            System.Action onTransformEnd = () =>
            {
                // With an empty transforms array the count never matches, so action never runs.
                if (++outCount == transforms.Length)
                {
                    if (action != null)
                    {
                        action();
                    }
                }
            };
            if (preTransit.Length > 0)
            {
                // Index 0 is skipped here because it gets the callback below.
                for (int i = 1; i < preTransit.Length; i++)
                {
                    preTransit[i].transit(false);
                }

                preTransit[0].transit(false, () =>
                {
                    foreach (var t in transforms)
                    {
                        t.SetMovement(0, false, onTransformEnd);
                    }
                });
            }
            else
            {
                foreach (var t in transforms)
                {
                    t.SetMovement(0, false, onTransformEnd);
                }
            }
        }
        else
        {
            alreadyOut = false;
            // The elements stay out, but a later out call must move them and wait for them again.
            foreach (var p in preTransit)
            {
                p.alreadyOut = false;
            }
            int endCount = 0;
            int transformCount = startPositions.Count;
            System.Action onTransformEnd = () =>
            {
                if (++endCount == transformCount)
                {
                    if (action != null)
                    {
                        action();
                    }
                }
            };
            for (int i = 0; i < startPositions.Count; i++)
            {
                // Each transform returns from step 0 to its recorded place with step 0's speed and
                // curve; preTransit helpers are not brought back.
                transforms[i].SetMovementFromToPosition(0, startPositions[i], onTransformEnd);
            }
        }
    }

    [ContextMenu("backward")]
    public void back()
    {
        transit(false, null);
    }

    [ContextMenu("forward")]
    public void forward()
    {
        transit(true, null);
    }
}
