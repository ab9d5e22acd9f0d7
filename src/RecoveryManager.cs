/*
 * Drives an account recovery and linking dialog with email and Telegram pages, and calls
 * DravoliaAuthentication for user lookups, recovery requests, login with a temporary password, and
 * linking. Progress lives in the shared Initializer.RecoveryStateData instance: methods set its
 * chosen user (alterUSer) and its state, call flush, and often reload the initializer afterwards.
 * A lookup by user id, email or Telegram username returns candidate users. The candidate matched
 * for the method wins, else the only candidate, else a "No user found" error is shown. A received
 * temporary password or code is exchanged for a login token, and then the recovery data is cleared
 * and the game reloaded. Linked status is written to PlayerPrefs for the profile menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RALVORIA.Common;
using RALVORIA.PrivelixGameCenter;
using UnityEngine;
using UnityEngine.UI;
public class RecoveryManager : MonoBehaviour
{
    public Text title;
    public GameObject connectTo;
    public GameObject connectToEmail;
    public Animator dialogeBoxAnim;
    public Image bgImage;
    public GameObject setEmail;
    public GameObject confirmEmail;
    public Text emailConfirmText;
    public InputField email;
    public InputField codeFromEmail;
    public InputField codeFromTelegram;
    public GameObject EmailConnected;
    public GameObject TelegramConnected;
    public Button EmailBtn;
    public Button TelegramBtn;
    public GameObject setTelegram;
    public InputField telegramUserName;
    /// <summary>
    /// PlayerPrefs key set to 1 whenever an email or Telegram option is found or linked. Each write
    /// is followed by MenuProfile.CheckForLinkedAcount.
    /// </summary>
    public const string LinkedAcount = "LinkedAccount";
    public MenuProfile menuProfile;
    public GameObject confirmtelegram;
    /// <summary>
    /// PlayerPrefs key recording which method a successful recovery request used: 1 for email, 2
    /// for Telegram.
    /// </summary>
    public const string RecoveyMethod = "RecoveryMethod";

    #region public method
    /// <summary>
    /// Pushes this object onto MenuManager's stack and moves it last among its siblings so it draws
    /// on top. CloseRecoveryPanel pops it, so the two must be used as a pair. The background alpha
    /// tweens to 0.6 over 0.5 s while the animator plays Open.
    /// </summary>
    public void OpenRecoveryPanel()
    {
        deactiveElements();
        connectTo.gameObject.SetActive(true);
        MenuManager.Instance.stack.Push(this.gameObject);
        MenuManager.Instance.stack.Peek().transform.SetAsLastSibling();
        this.gameObject.SetActive(true);
        dialogeBoxAnim.SetTrigger("Open");
        DOTween.ToAlpha(() => bgImage.color, x => bgImage.color = x, .6f, .5f);

    }
    /// <summary>
    /// Opens the dialog the same way as OpenRecoveryPanel but leaves the menu stack alone. It pairs
    /// with CloseRecoveryInStart, which also does not pop.
    /// </summary>
    public void OpenRecoveryInStart()
    {
        deactiveElements();
        connectTo.gameObject.SetActive(true);
        this.gameObject.SetActive(true);
        dialogeBoxAnim.SetTrigger("Open");
        DOTween.ToAlpha(() => bgImage.color, x => bgImage.color = x, .6f, .5f);

    }

    /// <summary>
    /// The stack is popped, and the background deactivated, only when the 0.2 s fade completes.
    /// Calling this without a matching push pops another entry.
    /// </summary>
    public void CloseRecoveryPanel()
    {
        dialogeBoxAnim.SetTrigger("Close");
        DOTween.ToAlpha(() => bgImage.color, x => bgImage.color = x, 0, .2f).OnComplete(() =>
        {
            bgImage.gameObject.SetActive(false);
            MenuManager.Instance.stack.Pop();
        });

    }
    public void CloseRecoveryInStart()
    {
        dialogeBoxAnim.SetTrigger("Close");
        DOTween.ToAlpha(() => bgImage.color, x => bgImage.color = x, 0, .2f).OnComplete(() =>
        {
            bgImage.gameObject.SetActive(false);
        });
    }
    /// <summary>
    /// Both buttons reload the initializer only when an instance exists. Try again keeps the stored
    /// recovery data, so the reload resumes from it. Cancel clears that data first. A null
    /// localized message falls back to an empty string.
    /// </summary>
    public void showRecoveryError(Error error)
    {
        Dialog.Open(
           new DialogElement[] {
            Dialog.GetTextElement(Localize.Get(error.message) ?? ""),
            Dialog.GetButtonElement(Localize.Get("Try again"), () => {
                if (Initializer.instance != null)
                {
                    Initializer.instance.ReloadInitializer();
                }
            }),
            Dialog.GetButtonElement(Localize.Get("Cancel"), () => {
                if (Initializer.instance != null)
                {
                    Initializer.RecoveryStateData.clearInstance();
                    Initializer.instance.ReloadInitializer();
                }
            })
           });
    }
    /// <summary>
    /// Hides connectTo, connectToEmail and TelegramConnected, the containers the page methods
    /// switch between, so each caller can show exactly one of them.
    /// </summary>
    private void deactiveElements()
    {
        connectTo.gameObject.SetActive(false);
        TelegramConnected.gameObject.SetActive(false);
        connectToEmail.gameObject.SetActive(false);
    }
    #endregion

    #region private method
    /// <summary>
    /// The chosen method is stored and flushed first. With no user chosen yet, an SSO-capable
    /// method goes straight to requestRecovery with no identifiers, and any other method sets the
    /// state to GetUserData and reloads. With a user already chosen, an SSO method requests
    /// recovery, stores the returned user id and logs in with the returned temporary password.
    /// Other methods request recovery for the stored user id.
    /// </summary>
    private void chooseRecoveryMethod(DravoliaAuthentication.RecoveryMethod method)
    {
        Initializer.RecoveryStateData rsd = Initializer.RecoveryStateData.getInstance();
        rsd.method = method;
        rsd.flush();

        if (rsd.alterUSer == null)
        {
            if (DravoliaAuthentication.IsSsoSupported(method))
            {
                this.requestRecovery(method, null, null, null);
                return;
            }

            rsd.state = Initializer.RecoveryStateData.State.GetUserData;
            rsd.flush();

            this.ReloadGame();
            return;
        }

        if (DravoliaAuthentication.IsSsoSupported(method))
        {
            DravoliaAuthentication.RequestSsoRecovery(method, (Error err, DravoliaAuthentication.RecoveryResponse resp) =>
            {
                if (err != null)
                {
                    showRecoveryError(err);
                    return;
                }

                rsd.alterUSer = new DravoliaAuthentication.RecoveryUser { userId = resp.userId };
                this.loginWithTempPass(resp.tempPass);
            });

            return;
        }

        this.requestRecovery(method, rsd.alterUSer.userId, null, null);
    }
    /// <summary>
    /// Callers set and flush RecoveryStateData before this, so the reload starts from that stored
    /// state.
    /// </summary>
    private void ReloadGame()
    {
        Initializer.instance.ReloadInitializer();
    }
    #endregion



    #region recovery game
    /// <summary>
    /// Recovery game
    /// </summary>
    public void CheckConnectedRecoveryMethods()
    {
        // Looks up recovery options by the current user's own id to show which methods are already
        // connected.
        CheckRecovery(UserDataManager.getMyUserData().id, null, null);
    }
    /// <summary>
    /// A loading overlay covers the request. On error, a dialog is shown and the panel stays
    /// closed. On success, the panel opens. For every option of every returned user, an Email
    /// option shows EmailConnected and a Telegram option shows TelegramConnected. Either one also
    /// stores LinkedAcount = 1 and refreshes the profile menu.
    /// </summary>
    public void CheckRecovery(string userId = null, string email = null, string telegramUserName = null)
    {
        OverlayCanvas.setLoading(true);
        DravoliaAuthentication.CheckRecovery(userId, email, telegramUserName, (Error error, List<DravoliaAuthentication.RecoveryUser> result) =>
        {
            OverlayCanvas.setLoading(false);
            if (error != null)
            {
                Dialog.OpenDefault(error.message, null, null);
                return;
            }

            OpenRecoveryPanel();

            foreach (var user in result)
            {
                foreach (var option in user.options)
                {
                    if (option.method == DravoliaAuthentication.RecoveryMethod.Email)
                    {
                        EmailConnected.SetActive(true);
                        PlayerPrefs.SetInt(RecoveryManager.LinkedAcount, 1);
                        PlayerPrefs.Save();
                        menuProfile.CheckForLinkedAcount();
                    }
                    if (option.method == DravoliaAuthentication.RecoveryMethod.Telegram)
                    {
                        TelegramConnected.SetActive(true);
                        PlayerPrefs.SetInt(RecoveryManager.LinkedAcount, 1);
                        PlayerPrefs.Save();
                        menuProfile.CheckForLinkedAcount();
                    }
                }
            }
        });
    }

    /// <summary>
    /// Has three paths. An SSO-capable method with an empty userId requests SSO recovery, stores
    /// the returned user and logs in with its temporary password. If a user is already stored, the
    /// request runs at once. Otherwise, candidates are first looked up by userId, email or Telegram
    /// username and one is chosen. Each callback turns the loading overlay off.
    /// </summary>
    private void requestRecovery(DravoliaAuthentication.RecoveryMethod method, string userId, string email, string telegramUsername)
    {
        OverlayCanvas.setLoading(true);

        Initializer.RecoveryStateData rsd = Initializer.RecoveryStateData.getInstance();

        if (DravoliaAuthentication.IsSsoSupported(method) && string.IsNullOrEmpty(userId))
        {
            DravoliaAuthentication.RequestSsoRecovery(method, (err, resp) =>
            {
                OverlayCanvas.setLoading(false);

                if (err != null)
                {
                    showRecoveryError(err);
                    return;
                }

                rsd.alterUSer = new DravoliaAuthentication.RecoveryUser { userId = resp.userId };
                rsd.flush();

                this.loginWithTempPass(resp.tempPass);
            });
            return;
        }

        // Requests recovery for the stored user, replaces its id with the one in the response and
        // flushes. An empty tempPass sets the state to GetTempPass and reloads so a code can be
        // entered later. A non-empty one logs in straight away.
        Action request = () =>
        {
            DravoliaAuthentication.RequestRecovery(rsd.alterUSer.userId, method, (err, resp) =>
            {
                OverlayCanvas.setLoading(false);

                if (err != null)
                {
                    showRecoveryError(err);
                    return;
                }

                rsd.alterUSer.userId = resp.userId;
                rsd.flush();

                if (string.IsNullOrEmpty(resp.tempPass))
                {
                    rsd.state = Initializer.RecoveryStateData.State.GetTempPass;
                    rsd.flush();

                    this.ReloadGame();
                    return;
                }

                this.loginWithTempPass(resp.tempPass);
            });
        };

        if (rsd.alterUSer != null)
        {
            request();
            return;
        }

        DravoliaAuthentication.CheckRecovery(userId, email, telegramUsername, (err, recUser) =>
        {
            OverlayCanvas.setLoading(false);

            if (err != null)
            {
                showRecoveryError(err);
                return;
            }
            Debug.Log("recUser ------------- " + recUser.ToJson());

            // Keeps only users offering this method. For example, candidates A (unmatched) and B
            // (matched) give B. A alone gives A. Two unmatched candidates make SingleOrDefault
            // throw InvalidOperationException.
            var candidates = recUser.FindAll((x) => x.options.Any((y) => y.method == method));

            // if there are many users and one of them is matched
            // for current method, pick that user
            rsd.alterUSer = candidates.Find((x) => x.options.Any((y) => y.matched && y.method == method))
                ?? candidates.SingleOrDefault();

            if (rsd.alterUSer == null)
            {
                showRecoveryError(Error.CreateLocalError(Localize.Get("No user found")));
                return;
            }

            request();
        });
    }
    /// <summary>
    /// Needs rsd.alterUSer to be set, since its userId and tempPass are exchanged for a login
    /// token. On success the dialog closes without touching the menu stack. With forRecovery, which
    /// the code-entry buttons pass, clearing and reloading wait for the success dialog's callback.
    /// Otherwise they happen at once.
    /// </summary>
    private void loginWithTempPass(string tempPass, bool forRecovery = false)
    {
        OverlayCanvas.setLoading(true);

        Initializer.RecoveryStateData rsd = Initializer.RecoveryStateData.getInstance();
        Debug.Log("rsd ------------------------------- " + rsd.ToJson());
        DravoliaAuthentication.GetLoginToken(rsd.alterUSer.userId, tempPass, (err, success) =>
        {
            OverlayCanvas.setLoading(false);

            if (err != null)
            {
                showRecoveryError(err);
                return;

            }
            CloseRecoveryInStart();

            if (forRecovery)
            {
                Dialog.OpenDefault("حساب مورد نظر با موفقیت بازیابی شد!", null,
                () =>
                {
                    Initializer.RecoveryStateData.clearInstance();
                    this.ReloadGame();
                });
            }
            else
            {
                Initializer.RecoveryStateData.clearInstance();
                this.ReloadGame();
            }
        });
    }
    #endregion


    #region BTNs
    public void GoToEmailSet()
    {
        deactiveElements();
        connectToEmail.gameObject.SetActive(true);
        setEmail.SetActive(true);
        confirmEmail.SetActive(false);
    }
    /// <summary>
    /// Copies the typed address into the confirmation text so the user sees where the code goes.
    /// </summary>
    public void GoToEmailConfirmationPage()
    {
        deactiveElements();
        connectToEmail.gameObject.SetActive(true);
        setEmail.SetActive(false);
        confirmEmail.SetActive(true);
        emailConfirmText.text = email.text;
    }
    /// <summary>
    /// An empty field returns silently, and an invalid address shows an error dialog. Candidates
    /// are picked by the same rule as in requestRecovery. The confirmation page appears before
    /// RequestRecovery replies. Only on success does the state become GetTempPass, get flushed, and
    /// RecoveyMethod get stored as 1.
    /// </summary>
    public void SetEmailToRecover()
    {
        if (string.IsNullOrEmpty(email.text))
            return;

        if (!WordChecker.IsEmailValid(email.text))
        {
            Dialog.OpenDefault("ایمیل وارد شده صحیح نیست!", null, null);
            return;
        }

        OverlayCanvas.setLoading(true);

        DravoliaAuthentication.CheckRecovery(null, email.text, null, (Error error, List<DravoliaAuthentication.RecoveryUser> result) =>
        {
            OverlayCanvas.setLoading(false);

            if (error != null)
            {
                Dialog.OpenDefault(error.message, null, null);
                return;
            }

            Initializer.RecoveryStateData rsd = Initializer.RecoveryStateData.getInstance();
            var candidates = result.FindAll((x) => x.options.Any((y) => y.method == DravoliaAuthentication.RecoveryMethod.Email));

            // if there are many users and one of them is matched
            // for current method, pick that user
            rsd.alterUSer = candidates.Find((x) => x.options.Any((y) => y.matched && y.method == DravoliaAuthentication.RecoveryMethod.Email))
                ?? candidates.SingleOrDefault();

            if (rsd.alterUSer == null)
            {
                showRecoveryError(Error.CreateLocalError(Localize.Get("No user found")));
                return;
            }
            GoToEmailConfirmationPage();
            //the email is acceptable and we can go to next step
            DravoliaAuthentication.RequestRecovery(rsd.alterUSer.userId, DravoliaAuthentication.RecoveryMethod.Email, (err, res) =>
            {
                if (err != null)
                {
                    Dialog.OpenDefault(err.message, null, null);
                    return;
                }

                rsd.state = Initializer.RecoveryStateData.State.GetTempPass;
                rsd.flush();
                PlayerPrefs.SetInt(RecoveryManager.RecoveyMethod, 1);
            });

        });
    }
    /// <summary>
    /// Runs the same input checks, then asks to link the address to the current account. The
    /// confirmation page opens only after the server accepts, and the code entered there is checked
    /// by ConfirmEmailCodeToLink.
    /// </summary>
    public void SetEmailToLink()
    {
        if (string.IsNullOrEmpty(email.text))
            return;

        if (!WordChecker.IsEmailValid(email.text))
        {
            Dialog.OpenDefault("ایمیل وارد شده صحیح نیست!", null, null);

            return;
        }

        OverlayCanvas.setLoading(true);
        DravoliaAuthentication.LinkEmail(email.text, true, (err, res) =>
        {
            OverlayCanvas.setLoading(false);

            if (err != null)
            {
                Dialog.OpenDefault(err.message, null, null);
                return;
            }
            GoToEmailConfirmationPage();
            AnalyticsHandler.LinkAcount("email");

        });
    }
    /// <summary>
    /// A false result without an error returns quietly and leaves the panel open. A true result
    /// closes it through CloseRecoveryPanel, which pops the stack, and records LinkedAcount.
    /// </summary>
    public void ConfirmTelegramToLink()
    {
        OverlayCanvas.setLoading(true);
        DravoliaAuthentication.LinkTelegram((err, res) =>
         {
             OverlayCanvas.setLoading(false);

             if (err != null)
             {
                 Dialog.OpenDefault(err.message, null, null);
                 return;
             }
             if (!res) return;
             CloseRecoveryPanel();
             Dialog.OpenDefault(Localize.Get("This Acount is Linked To Telegram Now!"), null, null);
             PlayerPrefs.SetInt(RecoveryManager.LinkedAcount, 1);
             menuProfile.CheckForLinkedAcount();
             AnalyticsHandler.LinkAcount("telegram");

         });
    }
    /// <summary>
    /// Telegram counterpart of SetEmailToRecover. Whatever the outcome, the reply first hides the
    /// Telegram page and shows the method choice page. The code page replaces it only once a user
    /// is found. A successful request stores RecoveyMethod as 2.
    /// </summary>
    public void SetTelegramUserNameToRecover()
    {
        OverlayCanvas.setLoading(true);
        DravoliaAuthentication.CheckRecovery(null, null, telegramUserName.text, (Error error, List<DravoliaAuthentication.RecoveryUser> result) =>
       {
           OverlayCanvas.setLoading(false);
           TelegramConnected.SetActive(false);
           connectTo.SetActive(true);

           if (error != null)
           {
               Dialog.OpenDefault(error.message, null, null);
               return;
           }

           Initializer.RecoveryStateData rsd = Initializer.RecoveryStateData.getInstance();
           var candidates = result.FindAll((x) => x.options.Any((y) => y.method == DravoliaAuthentication.RecoveryMethod.Telegram));

           // if there are many users and one of them is matched
           // for current method, pick that user
           rsd.alterUSer = candidates.Find((x) => x.options.Any((y) => y.matched && y.method == DravoliaAuthentication.RecoveryMethod.Telegram))
               ?? candidates.SingleOrDefault();

           if (rsd.alterUSer == null)
           {
               showRecoveryError(Error.CreateLocalError(Localize.Get("No user found")));
               return;
           }

           GoToTelegramConfirmCodePage();
           //the username is acceptable and we can go to next step
           DravoliaAuthentication.RequestRecovery(rsd.alterUSer.userId, DravoliaAuthentication.RecoveryMethod.Telegram, (err, res) =>
               {
                   if (err != null)
                   {
                       Dialog.OpenDefault(err.message, null, null);
                       return;
                   }

                   rsd.state = Initializer.RecoveryStateData.State.GetTempPass;
                   rsd.flush();
                   PlayerPrefs.SetInt(RecoveryManager.RecoveyMethod, 2);
               });

       });
    }
    public void GoToTelegramSetUsernamePage()
    {
        deactiveElements();
        TelegramConnected.SetActive(true);
        setTelegram.SetActive(true);
        confirmtelegram.SetActive(false);
    }
    /// <summary>
    /// Shows the code entry view inside the Telegram container in place of the username view.
    /// </summary>
    public void GoToTelegramConfirmCodePage()
    {
        deactiveElements();
        TelegramConnected.SetActive(true);
        setTelegram.SetActive(false);
        confirmtelegram.SetActive(true);
    }
    /// <summary>
    /// The code is used as the temporary password with forRecovery set, so a success dialog appears
    /// before the reload.
    /// </summary>
    public void ConfirmTelegramToRecover()
    {
        loginWithTempPass(codeFromTelegram.text, true);
    }
    public void ConfirmEmailCodeToRecover()
    {
        loginWithTempPass(codeFromEmail.text, true);
    }
    /// <summary>
    /// A false result without an error shows nothing. True shows a success dialog, records the
    /// link, refreshes the profile menu and closes with a stack pop.
    /// </summary>
    public void ConfirmEmailCodeToLink()
    {
        DravoliaAuthentication.VerifyEmail(codeFromEmail.text, (error, success) =>
        {
            OverlayCanvas.setLoading(false);

            if (error != null)
            {
                Dialog.OpenDefault($"{error}", null, null);
                return;
            }

            if (success)
            {
                print("verification done. account is linked");
                Dialog.OpenDefault("ایمیل شما با موفقیت متصل شد!", null, null);
                PlayerPrefs.SetInt(RecoveryManager.LinkedAcount, 1);
                menuProfile.CheckForLinkedAcount();
                CloseRecoveryPanel();
            }
        });
    }
    /// <summary>
    /// Closes without popping the stack and sets only the stored state to None, keeping the chosen
    /// user and method. Then it reloads.
    /// </summary>
    public void CancelRecovery()
    {
        CloseRecoveryInStart();
        Initializer.RecoveryStateData rsd = Initializer.RecoveryStateData.getInstance();
        rsd.state = Initializer.RecoveryStateData.State.None;
        rsd.flush();

        this.ReloadGame();
    }
#endregion

}
