/*
 * Shows one blocked user as a row with avatar and name, and lets the player unblock them. Init
 * must run first, because UnblockUser reads the stored user data only after the player confirms.
 */
using Norvenex.Entity;
using Norvenex.MetaMessage;
using UnityEngine;
using UnityEngine.UI;

public class BlockUserItem : MonoBehaviour
{
    public Image avatar;
    public Text displayName;
    UserDataEsencial userData;


    public void Init(UserDataEsencial userData)
    {
        avatar.sprite = ResourceManager.LoadAvatar(userData.avatarId);
        displayName.text = userData.displayName;
        this.userData = userData;
    }

    public void UnblockUser()
    {
        Dialog.OpenDefaultYesNo(Localize.Get("Are you sure to unblock this user?"), () =>
        {
            // Runs only after the player taps Yes. A transport error or a refusal from the server
            // each show their message in a dialog.
            PwfApi.Instance.sendBlockRequest(userData.id, false,
                (er, res) =>
                {
                    if (er != null)
                    {
                        Dialog.OpenDefault(Localize.Get(er.message));
                        return;
                    }

                    if (!res.res)
                    {
                        Dialog.OpenDefault(Localize.Get(res.msg));
                        return;
                    }
                });
        });
    }
}
