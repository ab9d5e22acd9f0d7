/*
 * Delays a button's click actions so a press animation and sound play first. Start moves the
 * existing onClick listeners aside and puts a single handler in their place. After 0.15 s that
 * handler runs the saved actions, and the button stays non-interactable for one more second.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DoAfterIntraction : MonoBehaviour
{
    Button button;
    Animator animator;
    Button.ButtonClickedEvent actions;

    public bool open;


    public void PlaySound(bool isoppening)
    {
        if (isoppening)
        {
            AudioManager.PlayClickOpen();
        }
        else
        {
            AudioManager.PlayClickClose();
        }

    }
    // Start is called before the first frame update
    void Start()
    {
        
        button = GetComponent<Button>();

        animator = GetComponent<Animator>();


        actions = button.onClick;
        // A new event object replaces the old one, so listeners registered before Start now fire
        // only through the delayed call.
        button.onClick = new Button.ButtonClickedEvent();

        button.onClick.AddListener(() =>
        {
         
            HandleClick(open);
        });



    }

    void PlayClickAnimation()
    {
        animator.SetBool("OnClick", true);
    }

    void HandleClick(bool oppening)
    {
        print("Going in 3 seconds");

        PlayClickAnimation();
        PlaySound(oppening);
        // Disabling the button blocks repeat clicks while the delay and the one-second cooldown
        // run.
        button.interactable = false;

        StartCoroutine(Utils.DoDelayed(.15f, () =>
        {
            print("Going!");
            animator.SetBool("OnClick", false);
            actions.Invoke();

            DOTween.To(x => { }, 0, 1, 1f).OnComplete(() => button.interactable= true);
        }));
    }
}
