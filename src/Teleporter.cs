/*
 * Builds and animates one board teleporter, a snake or a ladder depending on type. InitSnake
 * instantiates a snake prefab, then scales, turns and places it so its head sits on end and its
 * head-to-tail span matches start to end. InitLadder stacks steps above and below a centre step,
 * keys them 1 to 2N-1 in stepLadders, then turns the object along the path and centres it between
 * start and end. UpLadder and its helpers walk those keys in order.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Teleporter : MonoBehaviour
{
    public enum TeleportType { Snake, Ladder }
    public TeleportType type;

    [HideInInspector()]
    public int textureIndSnake = 0;

    //ladder
    public Step[] ladderStep;
    public Snake[] snakeVisual;

    public GameObject LadderEffect;
    /// <summary>
    /// For N iterations the centre step has key N, the steps above count up from N+1, and the steps
    /// below count down to 1.
    /// </summary>
    Dictionary<int, Step> stepLadders = new Dictionary<int, Step>();
    public Snake snake;

    const float OFFSET = 0.54f;
    const float BITETIME = 0.708f;

    public IEnumerator UpLadder(float moveTime)
    {
        LadderEffect.SetActive(false);
        LadderEffect.transform.localScale = stepLadders.Count * Vector3.one * 0.5f;
        // Key 1 exists only after InitLadder. During the climb the steps are raised 5 sorting
        // places and the ladder grows by 0.1; both are restored afterwards.
        var initialSortingOrder = stepLadders[1].spr.sortingOrder;
        transform.localScale += new Vector3(.1f, .1f, .1f);

        SetLaddreStepsDefault(false, initialSortingOrder + 5);
        // The per-step wait is moveTime split evenly: 2.5 s over 5 steps gives 0.5 s each.
        yield return StartCoroutine(HighlightLadderSteps(moveTime / stepLadders.Count, 0.1f));
        SetLaddreStepsDefault(false, initialSortingOrder);

        transform.localScale -= new Vector3(.1f, .1f, .1f);
        LadderEffect.SetActive(true);
    }

    public void InitSnake(Vector2 start, Vector2 end, int indSType = 1, int textureInd = 0, int flip = 0, int layerOrder = 0)
    {
        if (type == TeleportType.Snake)
        {
            Snake snakeView = Instantiate(snakeVisual[indSType], transform.position, transform.rotation, transform);

            snakeView.snakeMesh.sortingOrder = layerOrder;
            float baseDistance = Vector2.Distance(snakeView.headPos.transform.position, snakeView.tailPos.transform.position);

            // flip 0 tilts the snake -45° around its head; any other value tilts it -135° and
            // mirrors it through the negative x scale below.
            if (flip == 0)
                snakeView.transform.RotateAround(snakeView.headPos.transform.position, new Vector3(0, 0, 1), -45);
            else
                snakeView.transform.RotateAround(snakeView.headPos.transform.position, new Vector3(0, 0, 1), -135);

            // For example, a prefab span of 4 and a path of 6 give objSize 1.5, so a prefab scale
            // of 1 becomes 1.5.
            float objSize = Vector2.Distance(start, end) / baseDistance;
            float scale = snakeView.transform.localScale.x;

            if (flip == 0)
                snakeView.transform.localScale = new Vector3(objSize * scale, objSize * scale, 0);
            else
                snakeView.transform.localScale = new Vector3(-objSize * scale, objSize * scale, 0);

            // Offset from the head to the root, so placing the root at end plus this puts the head
            // exactly on end; the later turn is around the head and keeps it there.
            var initialObjpos = snakeView.transform.position - snakeView.headPos.position;

            snakeView.transform.position = end + (Vector2)initialObjpos;

            float dynamicAngle = Vector2.Angle(end - start, Vector2.right);
            snakeView.transform.RotateAround(snakeView.headPos.transform.position, new Vector3(0, 0, 1), dynamicAngle);

            baseDistance = Vector2.Distance(snakeView.headPos.transform.position, snakeView.tailPos.transform.position);

            snakeView.snakeLength = baseDistance;
            snakeView.SetSnakeTexture(textureInd);
            snake = snakeView;
        }
    }

    public void InitLadder(Vector2 start, Vector2 end, int layerOrder = 0)
    {
        if (type == TeleportType.Ladder)
        {
            float distance = Vector2.Distance(end, start);
            Vector2 _dir = (end - start) / distance;
            Vector2 _right = Vector2.right;

            // Unsigned angle between the path and the x axis. Subtracting 90 turns the vertical
            // column of steps onto the path, so a straight-up path needs no turn.
            float _acos = Mathf.Acos(Vector2.Dot(_dir, _right));
            float _acosDegree = Mathf.Rad2Deg * _acos;

            Vector3 adjustAngle = new Vector3(0, 0, _acosDegree - 90);
            // One step per 1.08 units plus the centre: a distance of 2.2 gives 3 iterations and 5
            // steps, keyed 1 to 5.
            var iterations = ((int)(distance / 1.08f)) + 1;
            Debug.Log("steps >>>>" + iterations);

            for (int i = 0; i < iterations; i++)
            {
                var nextPos = new Vector2(transform.position.x, transform.position.y + (OFFSET * i));
                Step step;
                // The topmost step uses ladderStep[2], the bottom one ladderStep[0], and all
                // others ladderStep[1].
                if (i != iterations - 1)
                    step = Instantiate(ladderStep[1], nextPos, transform.rotation);
                else
                    step = Instantiate(ladderStep[2], nextPos, transform.rotation);

                step.transform.SetParent(transform, false);
                step.spr.sortingOrder = layerOrder;
                step.num = i + iterations;
                stepLadders.Add(step.num, step);

                var downPos = new Vector2(transform.position.x, transform.position.y - (OFFSET * i));
                // For i = 0 both positions coincide, so the centre step is created only once.
                if (downPos != nextPos)
                {
                    if (i != iterations - 1)
                        step = Instantiate(ladderStep[1], downPos, transform.rotation);
                    else
                        step = Instantiate(ladderStep[0], downPos, transform.rotation);

                    step.transform.SetParent(transform, false);
                    step.spr.sortingOrder = layerOrder;
                    step.num = -i + iterations;
                    stepLadders.Add(step.num, step);
                }
            }

            transform.Rotate(adjustAngle);
            transform.position = (end + start) / 2;
        }
    }

    IEnumerator HighlightLadderSteps(float wTime, float opc)
    {
        // Step i is lit together with its neighbours, and after the wait only the previous step is
        // switched off. The pitch rises by 0.1 per step, so step 5 plays at 1.5.
        for (int i = 1; i <= stepLadders.Count; i++)
        {
            stepLadders[i].highlight.SetActive(true);
            changeOpacity(stepLadders[i].spr.color, 1);
            AudioManager.Instance.ladderStep.pitch = 1 + (i * .1f);
            AudioManager.Instance.ladderStep.Play();
            if (i - 1 > 0)
            {
                stepLadders[i - 1].highlight.SetActive(true);
                changeOpacity(stepLadders[i - 1].spr.color, opc);
            }
            if (i + 1 < stepLadders.Count)
            {
                stepLadders[i + 1].highlight.SetActive(true);
                changeOpacity(stepLadders[i + 1].spr.color, opc);
            }
            yield return new WaitForSeconds(wTime);

            if (i - 1 > 0)
            {
                stepLadders[i - 1].highlight.SetActive(false);
                changeOpacity(stepLadders[i - 1].spr.color, 0.1f);
            }
        }
    }

    void SetLaddreStepsDefault(bool isOn, int sortingOrder)
    {
        for (int i = 1; i <= stepLadders.Count; i++)
        {
            stepLadders[i].highlight.SetActive(isOn);
            stepLadders[i].spr.sortingOrder = sortingOrder;
        }
    }

    Color changeOpacity(Color clr, float alpha)
    {
        clr = new Color(clr.r, clr.g, clr.b, alpha);
        return clr;
    }

    IEnumerator PlayStepSounds()
    {
        // Plays twice as many notes as there are step prefabs, spread over about 0.4 s, with the
        // pitch rising by 0.1 on each note.
        var count = ladderStep.Length * 2;
        for (int i = 0; i < count; i++)
        {
            AudioManager.Instance.ladderStep.pitch = 1 + (i * .1f);
            AudioManager.Instance.ladderStep.Play();
            yield return new WaitForSeconds(0.4f / count);
        }
    }
}
