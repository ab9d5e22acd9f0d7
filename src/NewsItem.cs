/*
 * Displays one news entry and wires up its optional action button. Init copies the title, body,
 * publish date and time into the texts and shows the icon for active news. When the news has
 * buttons, only the first one is used, and SetAction attaches either a link opener or a gift-code
 * redemption to it. Collected switches between the collected marker and the button container, and
 * the gift-code path keeps that state in step with the stored used-code record.
 */
using UnityEngine;
using UnityEngine.UI;
using Norvenex.Entity;

using DG.Tweening;
public class NewsItem : MonoBehaviour
{
    public Text timeTxt;
    public Text DateTxt;
    public Text Title;
    public Image IconBox;

    public Button button;
    public GameObject buttonContainer;
    public Text buttonTxt;

    public Text description;

    public GameObject CollectedObj;
    [HideInInspector]
    public Vector3 targetGem;
    public void Init(News newsData)
    {
        Title.text = newsData.title;
        description.text = newsData.body;
        DateTxt.text = newsData.publishDate.ToShortDateString();
        // "HH:mm" gives a 24-hour time, for example 14:05.
        timeTxt.text = newsData.publishDate.ToString("HH:mm");

        IconBox.gameObject.SetActive(newsData.active);
        // With no buttons, the button's parent keeps whatever active state the prefab gives it.
        if (newsData.buttons.Count > 0)
        {
            button.transform.parent.gameObject.SetActive(true);
            buttonTxt.text = newsData.buttons[0].text;
            SetAction(newsData.buttons[0].behaviour, newsData.buttons[0].data);
        }
        // This saves the whole news store once for every item initialised.
        EmailNewsApi.Instance.saveAll();
    }
    void SetAction(News.Behaviour behaviour, string data)
    {

        if (behaviour == News.Behaviour.OpenLink)
        {
            string url = data;
            button.onClick.AddListener(() =>
            {
                Application.OpenURL(url);
            });
        }
        if (behaviour == News.Behaviour.openGiftCard)
        {

            string code = data;
            // The starting state comes from the locally stored used-code record, before any click.
            Collected(EmailNewsApi.Instance.getCodeUsed(code));
            button.onClick.AddListener(() =>
            {
                EmailNewsApi.Instance.useGiftCode(code,(er , msg) =>
                {
                    // A request error shows its message unlocalised and leaves the collected state
                    // unchanged.
                    if (er != null)
                    {
                        Dialog.OpenDefault(er.message);
                        return;
                    }

                    // UseBefor counts as collected, so the code is recorded and the button hides even
                    // though res is false.
                    if (msg.res || msg.errorType == Norvenex.NewsModule.Messages.UseGitCardResponse.ErrorType.UseBefor)
                    {
                        EmailNewsApi.Instance.setCodeUsed(code);
                        Collected(true);
                    }
                    // Each failure type gets its own dialog. Only some messages go through
                    // Localize, and CustomError shows the server's own text.
                    if (!msg.res)
                    {
                        if (msg.errorType == Norvenex.NewsModule.Messages.UseGitCardResponse.ErrorType.NotExist)
                        {
                            Dialog.OpenDefault(Localize.Get("Gift code does not exist"));
                        }
                        if (msg.errorType == Norvenex.NewsModule.Messages.UseGitCardResponse.ErrorType.ExpiredForTime)
                        {
                            Dialog.OpenDefault(Localize.Get("Gift code is expired"));
                        }
                        if (msg.errorType == Norvenex.NewsModule.Messages.UseGitCardResponse.ErrorType.ExpiredForUse)
                        {
                            Dialog.OpenDefault("Giftcode used out of number");
                        }
                        if (msg.errorType == Norvenex.NewsModule.Messages.UseGitCardResponse.ErrorType.NotStarted)
                        {
                            Dialog.OpenDefault("Giftcode not started");
                        }
                        if (msg.errorType == Norvenex.NewsModule.Messages.UseGitCardResponse.ErrorType.UseBefor)
                        {
                            Dialog.OpenDefault(Localize.Get("Gift code is used before"));
                        }
                        if (msg.errorType == Norvenex.NewsModule.Messages.UseGitCardResponse.ErrorType.CustomError)
                        {
                            Dialog.OpenDefault(msg.msg);
                        }

                        return;
                    }

                    // This is reached only on success, after Collected(true) has already hidden
                    // the button container.
                    buttonTxt.text = "used";
                });
            });
        }
    }
    
    public void ReadItem(bool isRead)
    {
        IconBox.gameObject.SetActive(isRead);
    }
    /// <summary>
    /// After each call, exactly one of the collected marker and the button container is active.
    /// </summary>
    public void Collected(bool collected)
    {
        CollectedObj.SetActive(collected);
        buttonContainer.gameObject.SetActive(!collected);
    }
}
