/*
 * Shows one user found in a friend search and sends them a friend request. Init must run first,
 * because it stores the user that Add later sends. Add blocks the screen with a loading overlay
 * until the reply comes, then shows an error dialog or switches the row to status slot 1.
 */
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using UnityEngine;
using UnityEngine.UI;

public class FriendSearchItem : MonoBehaviour
{
    public Image          avatar;
    public Text           displayName;
    public GameObject[]   status;
    private UserDataEsencial userData;

    public void Init(UserDataEsencial userData)
    {
        avatar.sprite    = ResourceManager.LoadAvatar(userData.avatarId);
        displayName.text = userData.displayName;
        this.userData    = userData;
    }

    /// <summary>
    /// Turns every status object off, then turns only the one at ind back on; ind must be a valid
    /// index into status.
    /// </summary>
    public void SetStatus(int ind)
    {
        foreach (GameObject c in status) c.SetActive(false);
        status[ind].SetActive(true);
    }

    public void Add()
    {
        OverlayCanvas.setLoading(true);
        PwfApi.Instance.sendAddFreindRequest(userData.id, true, (RPCError er, BooleanRPCResult msg) =>
        {
            OverlayCanvas.setLoading(false);
            if (er != null)
            {
                Dialog.OpenDefault(Localize.Get(er.message), null, null);
                return;
            }

            if (msg.res)
            {
                AnalyticsHandler.AddFriend("menu");
                SetStatus(1);
            }
            else
            {
                Dialog.OpenDefault(Localize.Get(msg.msg), null, null);
                return;
            }
        });
    }
}
