using System.Collections;
using Norvenex.GameLogic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GameScene's tutorial object (GameSceneManager.tutObject), shown only to users who have not
/// passed the tutorial. It starts the scripted match on the tutorial terminal and shows one hint
/// per step: roll, select a die, meet the opponent. Past the opponent step the match is played
/// freely and the steps are counted by turns (see tutorialhandler).
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public enum TutorialStep
    {
        Roll = 1, SelectDie = 2, Opponent = 3, Play = 6
    }

    public static TutorialManager Instance;

    public Button IKonwBtn;
    public GameObject rollHint;
    public GameObject selectHint;
    public GameObject oppHint;

    [HideInInspector] public TutorialStep tutorialStep;
    [HideInInspector] public bool rolledOnce;
    [HideInInspector] public bool selectOnce;

    GameTutorialTerminal terminal;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Waits one frame so GameController.Start has given the terminal its controller and board,
    /// which StartTutorial needs to build the match.
    /// </summary>
    IEnumerator Start()
    {
        terminal = AbstractGameTerminal.terminal as GameTutorialTerminal;
        if (terminal == null) yield break;
        yield return null;
        AnalyticsHandler.FirebaseBeginTut();
        IKonwBtn.onClick.AddListener(IKnow);
        terminal.StartTutorial();
        SetStep(TutorialStep.Roll, rollHint);
    }

    /// <summary>
    /// A chosen die ends the select step: the logic then leaves WToMove.
    /// </summary>
    void Update()
    {
        if (tutorialStep == TutorialStep.SelectDie && terminal.gameLogic.state != GameLogic.State.WToMove)
            selectHint.SetActive(false);
    }

    /// <summary>
    /// Called by the tutorial terminal after the player's first roll.
    /// </summary>
    public void WToSelectDie()
    {
        rolledOnce = true;
        rollHint.SetActive(false);
        SetStep(TutorialStep.SelectDie, selectHint);
        foreach (var die in GameController.Instance.boardManager.getActiveDiece())
            if (die.target.state == GameLogic.Dice.State.WToPlay)
                die.WtoSelect();
    }

    /// <summary>
    /// Called by the tutorial bot when the turn first comes to it; the bot plays once the player
    /// presses IKonwBtn.
    /// </summary>
    public void OppIntroduce()
    {
        selectOnce = true;
        selectHint.SetActive(false);
        SetStep(TutorialStep.Opponent, oppHint);
        IKonwBtn.gameObject.SetActive(true);
    }

    public void IKnow()
    {
        IKonwBtn.gameObject.SetActive(false);
        oppHint.SetActive(false);
        tutorialStep = TutorialStep.Play;
        StartCoroutine(terminal.tbot.botFirstAction());
    }

    void SetStep(TutorialStep step, GameObject hint)
    {
        tutorialStep = step;
        hint.SetActive(true);
        AnalyticsHandler.TutorialStep((int)step, step.ToString());
    }
}
