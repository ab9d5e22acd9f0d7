/*
 * Renders one inbox entry and wires its single action button. Init fills the common texts and
 * hides the button, then passes claim items to ExtraInit and emails to the Email overload, which
 * attach the button listeners. The claim path asks the server for the reward and animates gems to
 * targetGem; the gift-code path redeems a code. Collected switches between the collected mark and
 * the button.
 */
using DG.Tweening;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;
using Norvenex.NewsModule.Messages;
using UnityEngine;
using UnityEngine.UI;

public class InboxItem : MonoBehaviour
{
    public   Text         timeTxt; // Assign in inspector
    public   Text         DateTxt; // Assign in inspector
    public   Text         Title; // Assign in inspector
    public   Text         description; // Assign in inspector
    public   Image        IconBox; // Assign in inspector
    public   Button       button; // Assign in inspector
    public   GameObject   buttonContainer; // Assign in inspector
    public   Text         buttonTxt; // Assign in inspector
    public   GameObject   CollectedObj; // Assign in inspector

    [HideInInspector]
    public Vector3        targetGem;

    public void Init(UserEmailData.UserInboxItem inboxItemData)
    {
        Title.text       = inboxItemData.title;
        description.text = inboxItemData.body;
        // The date uses the current culture's short date pattern, and the time uses 24-hour
        // format.
        DateTxt.text     = inboxItemData.ctime.ToShortDateString();
        timeTxt.text     = inboxItemData.ctime.ToString("HH:mm");
        IconBox.gameObject.SetActive(inboxItemData.active);
        CollectedObj.SetActive(false);
        button.gameObject.SetActive(false);

        if (inboxItemData is UserEmailData.ForClaim)
        {
            ExtraInit(inboxItemData as UserEmailData.ForClaim);
        }
        // The cast gives the argument the static type Email, so this calls the Email overload
        // rather than recursing.
        if (inboxItemData is UserEmailData.Email)
            Init(inboxItemData as UserEmailData.Email);
    }

    public void Init(UserEmailData.Email EmailData)
    {
        Title.text       = EmailData.title;
        description.text = EmailData.body;
        DateTxt.text     = EmailData.ctime.ToShortDateString();
        timeTxt.text     = EmailData.ctime.ToString("HH:mm");

        IconBox.gameObject.SetActive(EmailData.active);

        // There is only one Button: each entry adds its listener to it, and the label comes from
        // buttons[0]. An empty list leaves the button hidden, as Init set it.
        foreach (var emailButton in EmailData.buttons)
        {
            button.gameObject.SetActive(true);
            button.transform.parent.gameObject.SetActive(true);
            
            buttonTxt.text = EmailData.buttons[0].text;

            SetAction(emailButton.behaviour, emailButton.data);
        }
    }

    public void ExtraInit(UserEmailData.ForClaim forClaimData)
    {
        Title.text       = forClaimData.title;
        description.text = forClaimData.body;
        DateTxt.text     = forClaimData.ctime.ToShortDateString();
        timeTxt.text     = forClaimData.ctime.ToString("HH:mm");
        IconBox.gameObject.SetActive(forClaimData.active);

        button.transform.parent.gameObject.SetActive(true);
        buttonTxt.text = "دریافت جایزه";
        Collected(forClaimData.collected);
        // The listener captures this claim item, so a later click updates the same object.
        button.onClick.AddListener(() => { Claim(forClaimData); });
    }

    private void SetAction(Norvenex.Entity.News.Behaviour behaviour, string data)
    {
        if (behaviour == Norvenex.Entity.News.Behaviour.OpenLink)
        {
            var url = data;
            button.onClick.AddListener(() => { Application.OpenURL(url); });
        }

        if (behaviour == Norvenex.Entity.News.Behaviour.openGiftCard)
        {
            var gift = data;
            // The button starts hidden when the code is already recorded as used.
            Collected(EmailNewsApi.Instance.getCodeUsed(gift));
            button.onClick.AddListener(() =>
            {
                EmailNewsApi.Instance.useGiftCode(gift, (RPCError er, UseGitCardResponse msg) =>
                {
                    if (er != null)
                    {
                        Dialog.OpenDefault(er.message, null, null);
                        return;
                    }

                    // Only success or an already-used code records the code and hides the button.
                    if (msg.res || msg.errorType == UseGitCardResponse.ErrorType.UseBefor) { EmailNewsApi.Instance.setCodeUsed(gift); Collected(true); }
                    // Each failure type gets its own dialog; for UseBefor, the code is marked used
                    // above and the error is also reported.
                    if (msg.res == false)
                    {
                        if (msg.errorType == UseGitCardResponse.ErrorType.NotExist)
                            Dialog.OpenDefault(Localize.Get("Gift code does not exist"), null, null);
                        if (msg.errorType == UseGitCardResponse.ErrorType.ExpiredForTime)
                            Dialog.OpenDefault(Localize.Get("Gift code is expired"), null, null);
                        if (msg.errorType == UseGitCardResponse.ErrorType.ExpiredForUse)
                            Dialog.OpenDefault("Giftcode used out of number", null, null);
                        if (msg.errorType == UseGitCardResponse.ErrorType.NotStarted)
                            Dialog.OpenDefault("Giftcode not started", null, null);
                        if (msg.errorType == UseGitCardResponse.ErrorType.UseBefor)
                            Dialog.OpenDefault(Localize.Get("Gift code is used before"), null, null);
                        if (msg.errorType == UseGitCardResponse.ErrorType.CustomError)
                            Dialog.OpenDefault(msg.msg, null, null);
                    }
                });
            });
        }
    }

    private void Claim(UserEmailData.ForClaim forClaimData)
    {
        EmailNewsApi.Instance.claimClaimItem(forClaimData.id, (RPCError er, UseClaimResponse msg) =>
        {
            if (er != null)
            {
                Dialog.OpenDefault(er.message, null, null);
                return;
            }

            // A server refusal shows its message and leaves the item unclaimed.
            if (msg.res == false)
            {
                Dialog.OpenDefault(msg.msg, null, null);
                return;
            }

            // Marks the item claimed and inactive locally and hides the button. It then flies
            // msg.addedGem gems from the button to targetGem and asks EmailNewsApi to save all
            // emails.
            forClaimData.collected = true;
            forClaimData.active = false;
            Collected(true);

            StartCoroutine(MenuManager.Instance.SpinGem(button.transform.position, targetGem, msg.addedGem,
                null));
            EmailNewsApi.Instance.saveAllEmail();
        });
    }

    public void ReadItem(bool isRead)
    {
        // isRead true shows the icon box, the same object whose visibility Init sets from active.
        IconBox.gameObject.SetActive(isRead);
    }
    
    public void Collected(bool collected)
    {
        // collected true shows the mark and hides the button and its container; false does the
        // reverse.
        CollectedObj.SetActive(collected);
        buttonContainer.gameObject.SetActive(!collected);
        button.gameObject.SetActive(!collected);
    }
    

}
