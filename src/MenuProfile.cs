/*
 * Drives the profile menu. It fills the header and profile widgets from the stored user data,
 * validates and submits display-name changes, and switches between the recovery and edit panels
 * using a saved linked-account flag. Start writes the user id into the referral text and picks the
 * panel, while Init fills the name, avatar and win count. A new name must pass a local prefix
 * check, then the shared word checker, then a length check, before a server request goes out. Its
 * callback restores or refreshes both name fields from the stored data.
 */
using UnityEngine;
using DG.Tweening;
using Norvenex.Entity;
using UnityEngine.UI;
using Norvenex;
using RALVORIAStandalone.Core.ClientMessage;
using UnityEngine.Events;
using Norvenex.MetaMessage;
public class MenuProfile : MonoBehaviour
{
    public Image avatar;
    public Text displayName;

    public Image avatarProfile;
    public InputField displayNameProfile;
    public Text winNum;
    public Text refCode;
    

    public GameObject recoveryContainer;
    public GameObject EditContainer;

    public GameObject infoFrame;
    public GameObject infoFrame1;
    public GameObject infoFrame2;
    void Start()
    {
        refCode.text = UserDataManager.getMyUserData().id;
        CheckForLinkedAcount();
    }
    public void Init()
    {
        SetAvatar();
        displayName.text = UserDataManager.getMyUserData().displayName;
        displayNameProfile.text = UserDataManager.getMyUserData().displayName;
        winNum.text = UserDataManager.getMyUserData().win.ToString();
        
    }
    public void ActiveInputField()
    {
        displayNameProfile.ActivateInputField();
    }
    /// <summary>
    /// Loads the sprite once from the stored avatar id and assigns it to both the header and
    /// profile images, so both show the same picture.
    /// </summary>
    public void SetAvatar()
    {
        Sprite sprite = ResourceManager.LoadAvatar(UserDataManager.getMyUserData().avatarId);

        avatar.sprite = null;
        avatarProfile.sprite = null;

        avatar.sprite = sprite;
        avatarProfile.sprite = sprite;
    }
    /// <summary>
    /// The name is lowercased first, so "Guest1" is rejected just like "guest1". Any name starting
    /// with either reserved prefix counts as a bad word, and everything else is left to the shared
    /// checker.
    /// </summary>
    WordChecker.WordState ManualWordChecker(string st)
    {
        st = st.ToLower();
        if (st.StartsWith("guest") || st.StartsWith("privelix"))
        {
            return WordChecker.WordState.BadWord;
        }
        
        return WordChecker.WordState.Usable;
    }
    public void ChangeDisplayName()
    {

        var newName = displayNameProfile.text;
        var currentName = UserDataManager.getMyUserData().displayName;
        // An unchanged name returns here, with no dialog and no server call.
        if (currentName.Equals(newName)) return;

        var state = ManualWordChecker(newName);
        if (state == WordChecker.WordState.Usable)
        {
            // The shared checker runs only when the prefix check passed, so it can never override
            // a reserved-prefix rejection.
            state = WordChecker.CheckWord(newName);
        }
        
        if (state == WordChecker.WordState.InvalidFormat || state== WordChecker.WordState.BadWord)
        {

            Dialog.OpenDefault("نام کاربری انتخابی صحیح نیست", null,
                () =>
                {
                    displayName.text = UserDataManager.getMyUserData().displayName;
                    displayNameProfile.text = UserDataManager.getMyUserData().displayName;
                });
            return;
        }
        // This runs after the word checks. A name of three characters or fewer, such as "abc", is
        // rejected, while "abcd" passes.
        if (newName.Length <= 3)
        {
            Dialog.OpenDefault("نام کاربری باید حداقل چهار حرف باشد!", null,
                () =>
                {
                    displayName.text = UserDataManager.getMyUserData().displayName;
                    displayNameProfile.text = UserDataManager.getMyUserData().displayName;
                });
            return;
        }

        // The loading overlay stays up until the server callback, which clears it first on every
        // path.
        OverlayCanvas.setLoading(true);
        RalbeZa.RalbeZa.Instance.changeName(newName, (err, args) =>
        {
            OverlayCanvas.setLoading(false);
            if (err != null)
            {
                Dialog.OpenDefault(Localize.Get(err.message));
                return;
            }
            // A refused change restores both fields from the stored name, discarding the typed
            // text.
            if (!args.done)
            {
                Dialog.OpenDefault(Localize.Get(args.msg));
                displayName.text = UserDataManager.getMyUserData().displayName;
                displayNameProfile.text = UserDataManager.getMyUserData().displayName;
                return;
            }
            Dialog.OpenDefault(args.msg);
            AnalyticsHandler.EditUsername();
            displayName.text = UserDataManager.getMyUserData().displayName;
            displayNameProfile.text = UserDataManager.getMyUserData().displayName;
        });
    }
    public void AskForRecoverOldAccount()
    {
        Dialog.OpenDefaultYesNo("آیا مطمئن هستید که میخواهید از حساب کاربری خود خارج شوید؟", () =>
        {
            Initializer.StartChangeAccount();
        });
    }
    public void CheckForLinkedAcount()
    {
        // A missing key reads as 0, so an account never marked as linked shows the recovery panel.
        if (PlayerPrefs.GetInt(RecoveryManager.LinkedAcount,0) == 1)
        {
            recoveryContainer.SetActive(false);
            EditContainer.SetActive(true);
        }
        else
        {
            recoveryContainer.SetActive(true);
            EditContainer.SetActive(false);
        }
        
    }
    public void OpenInfo(bool info1)
    {
        infoFrame.SetActive(true);
        infoFrame1.SetActive(info1);
        infoFrame2.SetActive(!info1);
    }
    public void CloseInfo()
    {
        infoFrame.SetActive(false);
    }
}
