/*
 * Shows one 3D die, spun freely while a roll is pending and then turned to the face for a given
 * value. StartRolling starts a free spin of up to 10 seconds. StopRotating waits, stops that spin,
 * eases the model to the face rotation from the rot table, plays the drop sound and calls back.
 * setValueWithouAnimation snaps straight to a face. When a range is set, a second mesh is used and
 * the value also appears as text once the die lands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GenericDie : MonoBehaviour
{
    [Header("Properties")]
    public Transform diceModel;
    public int diceValue = 1;
    public Text strangeNumTxt;
    [HideInInspector] public bool hasStrangeNums = false;
    [HideInInspector] protected bool rolling;
    public MeshRenderer meshRenderer;
    public Mesh[] meshes;
    public MeshFilter meshFilter;
    /// <summary>
    /// PlayerDie passes this to GameController.OnDieSelect when the die is touched.
    /// </summary>
    public int diceIndex;
    Coroutine scaler;


    private bool rotating;
    /// <summary>
    /// Multiplies randomRotation in RollingAnimation; at 3, the model turns 450, 900 and 180
    /// degrees per second around x, y and z.
    /// </summary>
    private int speed = 3;
    private int speedMultiplier = 100;
    /// <summary>
    /// Written by RollingToValueAnimation; setValueWithouAnimation uses a local of the same name
    /// instead.
    /// </summary>
    private Vector3 toRot = new Vector3(0, 0, 0);
    /// <summary>
    /// Euler rotation per face, indexed by value minus one.
    /// </summary>
    private List<Vector3> rot = new List<Vector3>(){
            new Vector3(270, 0, 0), //1
            new Vector3(0, 0, 0),   //2
            new Vector3(0, 270, 0),  //3y.270
            new Vector3(0, 90, 0),  //4y.90
            new Vector3(0, 180, 0), //5y.180 
            new Vector3(90, 0, 0) //6 x.90
        };
    private Vector3 randomRotation = new Vector3(150, 300, 60);

    public Norvenex.GameLogic.GameLogic.Dice target;
    public int ownerPlayerId;

    /// <summary>
    /// Clamps the index into the table: -1 gives the first entry and 7 gives the last.
    /// </summary>
    Vector3 getRot(int val)
    {
        if (val < 0)
        {
            return rot[0];
        }
        if (val > 5)
        {
            return rot[5];
        }
        return rot[val];
    }

    protected virtual void Start()
    {

        // meshes[1] is used when hasStrangeNums is set, so the array then needs two entries.
        meshFilter.mesh = hasStrangeNums ? meshes[1] : meshes[0];
    }

    /// <summary>
    /// Only whether range is null matters; its values are not read here. A null range switches back
    /// to meshes[0].
    /// </summary>
    public void setHasStrangeNums(int[] range)
    {
        hasStrangeNums = range != null;
        meshFilter.mesh = hasStrangeNums ? meshes[1] : meshes[0];
    }
    /// <summary>
    /// A value outside 1..6 falls back to diceValue, which is then clamped. For example, 0 with
    /// diceValue 4 gives 4, and 9 with diceValue 0 gives 1. The default -1 keeps the current value.
    /// It also cancels any free spin and clears rolling.
    /// </summary>
    public virtual void setValueWithouAnimation(int val = -1)
    {
        if (val <= 0)
        {
            val = diceValue;
        }

        if (val > 6)
        {
            val = diceValue;
        }

        if (val <= 0)
        {
            val = 1;
        }
        if (val > 6)
        {
            val = 6;
        }

        diceValue = val;

        Vector3 toRot = getRot(val - 1);
        diceModel.transform.rotation = Quaternion.Euler(toRot.x, toRot.y, toRot.z);
        rolling = false;
        if (unValueRollinganimation != null)
        {
            StopCoroutine(unValueRollinganimation);
            unValueRollinganimation = null;
        }
    }
    /// <summary>
    /// Rotates the model by a fixed Euler step scaled by frame time until time seconds pass. The
    /// strange-number label is hidden first, so it is not shown during the spin.
    /// </summary>
    private IEnumerator RollingAnimation(float time = 5f)
    {
        if (hasStrangeNums)
        {
            strangeNumTxt.gameObject.transform.parent.gameObject.SetActive(false);
        }
        float total_time = 0f;
        while (total_time < time)
        {
            total_time += Time.deltaTime;
            diceModel.transform.Rotate(randomRotation * Time.deltaTime * speed);
            yield return new WaitForEndOfFrame();
        }

    }
    /// <summary>
    /// Stores val before clamping, so a value below 1 is kept in diceValue but shown as the first
    /// face. Each frame lerps toward the target with t = elapsed / time. The last pass has t &gt;=
    /// 1, and because Quaternion.Lerp clamps t, the die lands exactly on the target.
    /// </summary>
    private IEnumerator RollingToValueAnimation(float time, int val)
    {
        diceValue = val;
        float total_time = 0f;
        if (val < 1)
        {
            val = 1;
        }
        toRot = getRot(val - 1);
        while (total_time < time)
        {
            total_time += Time.deltaTime;
            diceModel.transform.rotation = Quaternion.Lerp(diceModel.transform.rotation, Quaternion.Euler(toRot.x, toRot.y, toRot.z), total_time / time);
            yield return new WaitForEndOfFrame();
        }
        AudioManager.StopDieRoll();
        yield return null;
        // The label shows diceValue, the unclamped value.
        if (hasStrangeNums)
        {
            SetStrangeNum(diceValue);
        }

    }
    private void SetStrangeNum(int val)
    {
        strangeNumTxt.gameObject.transform.parent.gameObject.SetActive(true);
        strangeNumTxt.text = val.ToString();
    }
    /// <summary>
    /// Returns at once. The landing runs only if this component is active and enabled; otherwise it
    /// is skipped and onEnd is not invoked.
    /// </summary>
    public virtual void StopRotating(int val, Norvenex.GameLogic.GameLogic.Dice.State pstate, float waitTime = 1, System.Action onEnd = null)
    {
        Debug.Log("generic.StopRottating");
        diceValue = val;
        Debug.Log(">>>>>>>>>Die number>>>>>>>" + val);
        StartCoroutineSafe(SetRotation(val, waitTime, onEnd));
    }
    /// <summary>
    /// rolling stays true for the whole landing, which makes PlayerDie ignore touches. After
    /// waitTime it stops the free spin, runs a 0.1 second settle, then plays the sounds and calls
    /// onEnd.
    /// </summary>
    IEnumerator SetRotation(int val, float waitTime = 1, System.Action onEnd = null)
    {
        diceValue = val;
        rolling = true;
        yield return new WaitForSeconds(waitTime);
        if (unValueRollinganimation != null)
        {
            StopCoroutine(unValueRollinganimation);
            unValueRollinganimation = null;
        }


        yield return StartCoroutine(RollingToValueAnimation(0.1f, val));

        AudioManager.StopDieRoll();
        AudioManager.PlayDieDrop();
        if (onEnd != null)
        {
            onEnd.Invoke();
        }
        rolling = false;

    }

    /// <summary>
    /// Returns null without starting the routine when the component is inactive. Any exception
    /// thrown while starting is caught and also gives null.
    /// </summary>
    Coroutine StartCoroutineSafe(IEnumerator routine)
    {
        try
        {
            if (isActiveAndEnabled)
            {
                return StartCoroutine(routine);
            }
        }
        catch (System.Exception)
        {

        }
        return null;
    }
    /// <summary>
    /// Handle to the free spin, cleared by setValueWithouAnimation and SetRotation.
    /// </summary>
    private Coroutine unValueRollinganimation;
    /// <summary>
    /// Stops any earlier spin so only one runs, then spins for up to 10 seconds and starts the roll
    /// sound.
    /// </summary>
    public virtual void StartRolling()
    {
        if (unValueRollinganimation != null)
        {
            StopCoroutine(unValueRollinganimation);
            unValueRollinganimation = null;
        }
        unValueRollinganimation = StartCoroutineSafe(RollingAnimation(10f));
        AudioManager.PlayDieRoll();
    }
    /// <summary>
    /// Three shades per team: SetDiceColor uses the base and 2 sets, and PlayerDie's marker and
    /// highlights use the base, 1 and 2 sets.
    /// </summary>
    [HideInInspector] public Color blue = ColorSetter.CodeToColor("68f7ff");
    [HideInInspector] public Color green = ColorSetter.CodeToColor("1CFF25");
    [HideInInspector] public Color red = ColorSetter.CodeToColor("ff3f50");
    [HideInInspector] public Color yellow = ColorSetter.CodeToColor("FFAF09");

    [HideInInspector] public Color blue1 = ColorSetter.CodeToColor("51e7ff");
    [HideInInspector] public Color green1 = ColorSetter.CodeToColor("8dff51");
    [HideInInspector] public Color red1 = ColorSetter.CodeToColor("fe3d3b");
    [HideInInspector] public Color yellow1 = ColorSetter.CodeToColor("FF9F39");

    [HideInInspector] public Color blue2 = ColorSetter.CodeToColor("4980ff");
    [HideInInspector] public Color green2 = ColorSetter.CodeToColor("3cd474");
    [HideInInspector] public Color red2 = ColorSetter.CodeToColor("e6415d");
    [HideInInspector] public Color yellow2 = ColorSetter.CodeToColor("FF8300");


    /// <summary>
    /// teamIndex 0 to 3 select the red, green, blue and yellow fields; any other index changes
    /// nothing. Tints the first material and the strange-number label.
    /// </summary>
    public virtual void SetDiceColor(int teamIndex)
    {
        switch (teamIndex)
        {

            case 0:
                meshRenderer.materials[0].color = red;
                strangeNumTxt.color = red2;
                break;
            case 1:
                meshRenderer.materials[0].color = green;
                strangeNumTxt.color = green2;
                break;
            case 2:
                meshRenderer.materials[0].color = blue;
                strangeNumTxt.color = blue2;
                break;
            case 3:
                meshRenderer.materials[0].color = yellow;
                strangeNumTxt.color = yellow2;
                break;

        };
    }

    /// <summary>
    /// Skips when the x scale already equals coeff. Otherwise it replaces any running scale tween
    /// with a 0.2 second lerp, and the final callback sets the exact uniform scale.
    /// </summary>
    public void ScaleDice(float coeff)
    {
        if (transform.localScale.x == coeff) return;
        if (scaler != null)
        {
            StopCoroutine(scaler);
        }
        scaler = StartCoroutine(Utils.DoOverTime(0.2f, t =>
                   {
                       this.transform.localScale = Vector3.Lerp(this.transform.localScale, coeff * (Vector3.one), t);
                   }, () =>
                   {
                       this.transform.localScale = coeff * Vector3.one;

                   }));

    }

}
