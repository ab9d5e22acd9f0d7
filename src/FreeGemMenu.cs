/*
 * Drives the free-gem screen: rewarded video ads, social-page follows, gift codes and referral
 * codes, each ending in a server call that grants gems and shows a dialog. Social rewards use a
 * two-step handshake: openSocialPage records the pending package, and the claim is sent only when
 * the app regains focus in OnApplicationPause. RefreshFreePackages rebuilds prize labels and used
 * markers from the catalog and user data, and runs again after each claim. Video buttons appear
 * only when the catalog allows at least one ad and remote config enables them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.RemoteConfig;
using RALVORIA.Common;
using GameAnalyticsSDK;
using RALVORIAStandalone.Core.ClientMessage;
using static Norvenex.Entity.Catalog;
using Norvenex.MetaMessage;
using Norvenex.NewsModule.Messages;
using UnityEngine;
using UnityEngine.UI;

public class FreeGemMenu : MonoBehaviour
{
    /// <summary>
    /// Every entry is shown or hidden together, based on IsVideoAdAvailable.
    /// </summary>
    public GameObject[] videoButtons;
    public Button dailyButton;
    public Transform refGiftWindow;
    public InputField giftCode;
    public InputField referralCode;
    public Animator refGiftWinAnim;
    public Text refGiftText;
    public Transform FreeGemCurrencyItem;
    public PersianText videoPrize;
    public PersianText instagramPrize;
    public PersianText twitterPrize;
    public PersianText telegramPrize;
    public PersianText referPrize;
    /// <summary>
    /// Indexed in step with the prize labels in RefreshFreePackages, so element i must belong to
    /// the package cast from i; socialBtn follows the same order.
    /// </summary>
    public GameObject[] usedGO;
    public Button[] socialBtn;

    /// <summary>
    /// App links that openSocialPage tries first; every package passed there needs an entry here
    /// and in WebLinks, since the dictionary indexer throws KeyNotFoundException for a missing key.
    /// </summary>
    [Header("Social Pages")]
    public Dictionary<FreeGemPackage, string> DeepLinks = new Dictionary<FreeGemPackage, string>
    {
        { FreeGemPackage.Instagram, "instagram://user?username=example_page" },
        { FreeGemPackage.Twitter, "twitter://user?user_id=example_page" },
        { FreeGemPackage.Telegram, "https://t.me/example_page" }
    };

    /// <summary>
    /// Pages opened instead when the deep link has not taken the player out of the game within one
    /// second.
    /// </summary>
    public Dictionary<FreeGemPackage, string> WebLinks = new Dictionary<FreeGemPackage, string>
    {
        { FreeGemPackage.Instagram, "https://instagram.com/example_page" },
        { FreeGemPackage.Twitter, "https://twitter.com/example_page" },
        { FreeGemPackage.Telegram, "https://t.me/example_page" }
    };

    /// <summary>
    /// Set when a social page is opened and cleared as soon as its claim is sent, so each opening
    /// leads to at most one claim.
    /// </summary>
    private FreeGemPackage? pendingSocialRewardIndex = null;
    /// <summary>
    /// Set by OnApplicationPause(true); openSocialPage reads it to tell whether the deep link
    /// opened another app.
    /// </summary>
    private bool leftGame;

    /// <summary>
    /// Re-evaluates the video and daily buttons every time the menu is shown; Init then repeats the
    /// video check and refreshes the prize labels.
    /// </summary>
    private void OnEnable()
    {
        CheckVideoAdButton(videoButtons);
        CheckDailyButton();
        Init();
    }

    public void Init()
    {
        foreach (var element in videoButtons)
            element.SetActive(IsVideoAdAvailable());
        RefreshFreePackages();
    }

    /// <summary>
    /// The int comes from a UI event and is cast straight to FreeGemPackage, so it must equal the
    /// enum value of the wanted package.
    /// </summary>
    public void OpenSocialPage(int index)
    {
        StartCoroutine(openSocialPage((FreeGemPackage) index));
    }

    [ContextMenu("Test")]
    public void teset()
    {
        OpenDialogRefGift(0);
    }

    /// <summary>
    /// Index 0 shows the gift-code field and any other index shows the referral-code field;
    /// LockBack stays true until the dialog is closed.
    /// </summary>
    public void OpenDialogRefGift(int index)
    {
        MenuManager.Instance.LockBack = true;
        refGiftWindow.gameObject.SetActive(true);
        // Moving the window to the last sibling draws it above the other children of its parent.
        refGiftWindow.transform.SetAsLastSibling();
        refGiftWinAnim.SetTrigger("Open");
        AudioManager.PlayPopup();
        if(index == 0) 
        {
            refGiftText.text = "در صورتیکه کد هدیه معتبر در اختیار دارید. کد را در کادر زیر وارد کنید و دکمه دریافت جایزه را بزنید";
            giftCode.transform.parent.gameObject.SetActive(true);
            referralCode.transform.parent.gameObject.SetActive(false);
        } 
        else 
        {
            refGiftText.text = "لطفا کد معرفی دوست خود را وارد کنید و دکمه تایید را بزنید";
            giftCode.transform.parent.gameObject.SetActive(false);
            referralCode.transform.parent.gameObject.SetActive(true);
        }
    }

    public void CloseDialogRefGift()
    {
        StartCoroutine(CloseDialogRefGiftRoutine());
    }

    IEnumerator CloseDialogRefGiftRoutine()
    {
        MenuManager.Instance.LockBack = false;
        refGiftWinAnim.SetTrigger("Close");
        // Waits for the length of the clip playing on layer 0 so the close animation can finish
        // before the window is hidden; layer 0 must have a clip at that moment.
        yield return new WaitForSeconds(refGiftWinAnim.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        refGiftWindow.gameObject.SetActive(false);
    }

    IEnumerator openSocialPage(FreeGemPackage index)
    {
        OverlayCanvas.setLoading(true);
        // Cleared before launching, so only a pause that follows this launch counts as leaving the
        // game.
        leftGame = false;
        // Try to launch deeplink app first
        Application.OpenURL(DeepLinks[index]);
        pendingSocialRewardIndex = index;
        // Realtime wait keeps the one-second check independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(1);
        //Go to website if deeple link app not installed.
        if (!leftGame)
        {
            Application.OpenURL(WebLinks[index]);
        }
        OverlayCanvas.setLoading(false);
    }

    /// <summary>
    /// For each package, a negative catalog prize destroys the whole entry several parents up; a
    /// used package hides its prize label, shows its used marker and disables its button; otherwise
    /// the label shows the prize. Example: a prize of 20 on an unused package sets the label to
    /// "20".
    /// </summary>
    private void RefreshFreePackages()
    {
        var prizeTexts = new [] { instagramPrize, twitterPrize, telegramPrize, referPrize };
        for (int i = 0; i < prizeTexts.Length; i++)
        {
            FreeGemPackage package = (FreeGemPackage) i;
            int value = CatalogManager.GetCatalog().GetFreePackagePrize(package);
            // A missing label skips the package entirely, including its used marker and button.
            if (prizeTexts[i] == null)
                continue;
            if (value < 0)
                Destroy(prizeTexts[i].transform.parent.transform.parent.transform.parent.parent.gameObject);
            if (UserDataManager.getMyUserData().IsFreePackageUsed(package))
            {
                prizeTexts[i].transform.parent.gameObject.SetActive(false);
                usedGO[i].SetActive(true);
                socialBtn[i].interactable = false;
                socialBtn[i].GetComponent<Image>().raycastTarget = false;
            } 
            else
            {
                prizeTexts[i].text = CatalogManager.GetCatalog().GetFreePackagePrize(package).ToString();
            }
        }
    }

    /// <summary>
    /// With fewer than one allowed ad the buttons are hidden, otherwise the ad wrapper is
    /// initialised; the last loop then sets every button from IsVideoAdAvailable in both cases.
    /// </summary>
    public void CheckVideoAdButton(GameObject[] buttons)
    {
        if(CatalogManager.GetCatalog().availbeAddVideoCount < 1)
        foreach(var button in buttons)
            button.SetActive(false);
        
        else 
        {
            VideoAdWrapper.Init();
        }
        foreach (var element in buttons)
            element.SetActive(IsVideoAdAvailable());
    }

    private void CheckDailyButton()
    {
        if (dailyButton != null)
            dailyButton.gameObject.SetActive(IsDailyRewardAvailable());
    }

    /// <summary>
    /// Checks only that the catalog has a daily rewards entry; its contents are not examined.
    /// </summary>
    private bool IsDailyRewardAvailable()
    {
        if (CatalogManager.GetCatalog().dailyRewards != null)
            return true;
        return false;
    }

    /// <summary>
    /// Both the catalog count and the VideoAdAvailable remote config flag must allow ads.
    /// </summary>
    private bool IsVideoAdAvailable()
    {
        return CatalogManager.GetCatalog().availbeAddVideoCount >= 1 && FirebaseRemoteConfig.GetValue("VideoAdAvailable").BooleanValue;
    }

    /// <summary>
    /// Refuses once the watched count reaches the catalog limit, e.g. 3 watched of 3 allowed.
    /// Otherwise plays an ad with game audio muted and reports a successful view to the server,
    /// whose reply sets the gem amount; ismainMenu picks which currency icon the gem animation
    /// flies to.
    /// </summary>
    public void PlayVideo(bool ismainMenu)
    {
        if (UserDataManager.getMyUserData().videoWatchedCount >= CatalogManager.GetCatalog().availbeAddVideoCount)
        {
            Dialog.OpenDefault("تعداد دفعات تماشای ویدیوی روزانه شما به پایان رسیده است");
            return;
        }
        OverlayCanvas.setLoading(true);
        AudioManager.SetMute(true);
        VideoAdWrapper.PlayVideo((RALVORIA.Common.Error message, VideoAdProvider meta, bool success) =>
        {
            UserDataManager.getMyUserData().animationActive = false;
            OverlayCanvas.setLoading(false);
            // Restores the player's saved mute setting rather than simply unmuting.
            AudioManager.SetMute(PlayerPrefs.GetInt("isMute") == 1);
            if (success)
            {
                OverlayCanvas.setLoading(true);
                RalbeZa.RalbeZa.Instance.videoSeen(meta ,(er,res) =>
                {
                    OverlayCanvas.setLoading(false);
                    // Buttons are re-evaluated after every server reply, whether or not gems were
                    // added.
                    CheckVideoAdButton(videoButtons);
                    // Zero or negative gems are handled like an error: no animation or dialog, and
                    // animationActive is turned back on.
                    if (er != null || res.addedGem <= 0) 
                    {
                        UserDataManager.getMyUserData().animationActive = true;
                        return;
                    }
                    Debug.Log("--------------video add onresult-------------- " + res.addedGem);
                    if (res.addedGem > 0)
                    {
                         AnalyticsHandler.SetResource(GAResourceFlowType.Source, res.addedGem, "VideoAd", "Ad");
                         Debug.Log("Video Seen"+ res.addedGem);
                         Vector3 moveToPosition = ismainMenu ? MenuManager.Instance.mainCurrencyItem.transform.position : MenuManager.Instance.freeGemCurrencyItem.transform.position;
                         // The coin refresh and reward dialog wait until the gem animation has
                         // finished.
                         MenuManager.Instance.StartCoroutine(MenuManager.Instance.SpinGem(Vector3.zero, moveToPosition, res.addedGem, () =>
                         {
                             UserDataManager.getMyUserData().animationActive = true;
                             UserDataManager.getMyUserData().triggerCoinChange();
                             Dialog.OpenDefault(Localize.Get("You got {0} gems", res.addedGem));
                         }));
                         // Analytics exceptions are swallowed so they cannot interrupt the reward
                         // flow.
                         try
                         {
                             AnalyticsHandler.EarnedGems(res.addedGem, AnalyticsHandler.GemEarnChannel.video_ad);
                             AnalyticsHandler.WatchedVideoAd(meta.ToString());
                         }
                         catch { }
                    }
                });
            }
            else
            {
                UserDataManager.getMyUserData().animationActive = true;
                Dialog.OpenDefault(Localize.Get(message.message));
            }
        });
        // Runs as soon as PlayVideo returns, which can be before its callback fires.
        UserDataManager.getMyUserData().animationActive = true;
    }

    /// <summary>
    /// Focus changes go through the pause handler, so losing focus counts as leaving the game.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        OnApplicationPause(!hasFocus);
    }

    /// <summary>
    /// Returning to the app sends the claim for a pending social package; pausing only marks
    /// leftGame.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (!isPaused)
        {
            if (pendingSocialRewardIndex != null)
            {
                FreeGemPackage claimedPackage = pendingSocialRewardIndex.Value;
                // Cleared before the request so a second focus or pause event cannot send the same
                // claim again.
                pendingSocialRewardIndex = null;
                OverlayCanvas.setLoading(true);
                RalbeZa.RalbeZa.Instance.claimFreePackage(claimedPackage, (RPCError er, FreeGemPackUseResponse res) =>
                {
                    OverlayCanvas.setLoading(false);
                    // Labels are refreshed on every reply, including errors, and once more after a
                    // successful claim.
                    RefreshFreePackages();
                    if (er != null)
                    {
                        Dialog.OpenDefault(er.message ?? "", "باشه");
                        return;
                    }
                    if (!res.res)
                    {
                        Dialog.OpenDefault(res.msg ?? "", "باشه");
                        return;
                    }
                    AnalyticsHandler.SetResource(GAResourceFlowType.Source, res.gem, "SocialMedia", claimedPackage.ToString());
                    Dialog.OpenDefault(res.gem + " الماس دریافت کردید.", closeAction: () =>
                    {
                        try
                        {
                            // The package is cast to GemEarnChannel, so both enums must use the
                            // same numbers for the social packages.
                            AnalyticsHandler.EarnedGems(res.gem, (AnalyticsHandler.GemEarnChannel)claimedPackage);
                        }
                        catch { }
                    });
                    RefreshFreePackages();
                });
            }
        }
        else
        {
            leftGame = true;
        }
    }

    /// <summary>
    /// Asks for confirmation with the user's id and the referral prize put in place of the # and $
    /// placeholders, then shares an invitation that carries the same id; LockBack is released after
    /// either answer.
    /// </summary>
    public void ShareWithFriends()
    {
        MenuManager.Instance.LockBack = true;
        Dialog.OpenDefaultYesNo("هنگامی که دوست شما بازی مارکرفت را نصب کند و با کد معرف # ثبت‌نام نماید، شما و او هر کدام $ الماس دریافت می‌کنید. آیا می‌خواهید متن دعوت را با دوست خود به اشتراک بگذارید؟".Replace("#", UserDataManager.getMyUserData().id).Replace("$", CatalogManager.GetCatalog().GetFreePackagePrize(FreeGemPackage.Referal).ToString()), delegate ()
        {
            string invitation = "سلام! بازی مارکرفت رو نصب کن، ماروپله آنلاین بازی کن و با کد معرف # الماس جایزه بگیر! ".Replace("#", UserDataManager.getMyUserData().id);
            string link = "http://gamestudio.example/norvenex";
            SharingHandler.Share(invitation + link);
            MenuManager.Instance.LockBack = false;
        }, delegate ()
        {
            MenuManager.Instance.LockBack = false;
        });
    }

    /// <summary>
    /// Converts Persian digits to ASCII before sending, writes the converted code back into the
    /// field, and does nothing when it is empty.
    /// </summary>
    public void RedeemGift()
    {
        
        string result = "";
        string typedCode = giftCode.text;

        for(int i = 0; i < typedCode.Length; i++) {
            
            char current = typedCode[i];

            if(current >= '۰' && current <= '۹') {
                // Example: '۷' minus '۰' is 7, and adding '0' gives '7'; every other character is
                // copied unchanged.
                result += ((char)(current - '۰' + '0')).ToString();
            }
            else {    
                result += current.ToString();
             }
        }
        giftCode.text = result;
        if (string.IsNullOrEmpty(result))
            return;
        OverlayCanvas.setLoading(true);
        // Sends the field's text, which now equals result.
        EmailNewsApi.Instance.useGiftShortCode(giftCode.text, (err, res) =>
        {
            OverlayCanvas.setLoading(false);
            MenuManager.Instance.LockBack = true;
            if (err != null)
            {
                Dialog.OpenDefault(err.message ?? "", "باشه");
                return;
            }
            if (res.res)
            {
                AnalyticsHandler.SetResource(GAResourceFlowType.Source, res.addedGem, "GiftCode", "Gift");
                Dialog.OpenDefault(res.addedGem.ToString() + " الماس دریافت کردید.", "باشه", closeAction: () =>
                {
                    try
                    {
                        AnalyticsHandler.EarnedGems(res.addedGem, AnalyticsHandler.GemEarnChannel.gift_code);
                    }
                    catch (Exception)
                    {
                    }
                }); 
            }
            else
            {
                // Each error type has its own message; an error type not listed here shows no
                // dialog.
                if (res.errorType == UseGitCardResponse.ErrorType.NotExist)
                {
                    Dialog.OpenDefault(Localize.Get("Gift code does not exist"));
                }
                if (res.errorType == UseGitCardResponse.ErrorType.ExpiredForTime)
                {
                    Dialog.OpenDefault(Localize.Get("Gift code is expired"));
                }
                if (res.errorType == UseGitCardResponse.ErrorType.ExpiredForUse)
                {
                    Dialog.OpenDefault("Giftcode used out of number");
                }

                if (res.errorType == UseGitCardResponse.ErrorType.NotStarted)
                {
                    Dialog.OpenDefault("Giftcode not started");
                }
                if (res.errorType == UseGitCardResponse.ErrorType.UseBefor)
                {
                    Dialog.OpenDefault(Localize.Get("Gift code is used before"));
                }
                if (res.errorType == UseGitCardResponse.ErrorType.CustomError)
                {
                    Dialog.OpenDefault(res.msg);
                }
            }
        });
    }

    /// <summary>
    /// Converts digits the same way as RedeemGift but sends the code even when it is empty; the
    /// dialog closes only from the close action of the reward dialog.
    /// </summary>
    public void RedeemReferralCode()
    {
        OverlayCanvas.setLoading(true);
        string result = "";
        string typedCode = referralCode.text;

        for(int i = 0; i < typedCode.Length; i++) {
            
            char current = typedCode[i];

            if(current >= '۰' && current <= '۹') {
                result += ((char)(current - '۰' + '0')).ToString();
            }
            else {    
                result += current.ToString();
             }
        }
        
        referralCode.text = result;
        RalbeZa.RalbeZa.Instance.UseReferralCode(referralCode.text,
        (err, res) =>
        {
            OverlayCanvas.setLoading(false);
            MenuManager.Instance.LockBack = true;
            if (err != null)
            {
                Dialog.OpenDefault(err.message ?? "", "باشه", () =>
                {
                });
                return;
            }
            if (!res.res)
            {
                Dialog.OpenDefault(res.msg, "باشه", () =>
                {
                });
                return;
            }
                Dialog.OpenDefault(res.gem + " الماس دریافت کردید.", "باشه", closeAction: () =>
                {
                    try
                    {
                        AnalyticsHandler.SetResource(GAResourceFlowType.Source, res.gem, "Refferal", "Ref");
                        CloseDialogRefGift();
                        AnalyticsHandler.EarnedGems(res.gem, AnalyticsHandler.GemEarnChannel.used_referral_code);
                    }
                    catch { }
                });
                // Refreshes the labels so a used referral entry shows as used.
                RefreshFreePackages();
        });
    }
}
