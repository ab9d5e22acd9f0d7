/*
 * Fills one leaderboard row from server row data: name, win count, avatar, rank badge and an
 * optional prize. When cached user data is passed in, the name and avatar follow later changes
 * through a change-handler subscription, which OnDestroy removes. The row that belongs to the
 * signed-in player is given an extra border and that player's own avatar.
 */
using Norvenex;
using Norvenex.Entity;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    private UserDataEsencial userData;

    [System.Serializable]
    public class LeaderBoardData
    {
        public Text username;
        public Text score;
        public Text rank;
        public Image avatar;
        public Sprite[] rankSprite;
        public Image rankImage;
        public GameObject border;
        public Image avatarBorder;
        public Sprite[] avatarBorderSpr;
        public Sprite[] PrizeSprs;
        public GameObject prizeContainer;
        public Image prizeIm;
        public Text prizeTxt;
        public Text winTxt;
        public Image tokenIcon;

    }

    /// <summary>
    /// Tint for the rank badge of rows below the top three, parsed from a hex color code.
    /// </summary>
    [HideInInspector]
    public Color rankColor = ColorSetter.CodeToColor("ffad50");
    public LeaderBoardData lbData;
    public int lbId;

    /// <summary>
    /// The sprite arrays are indexed by rank. rankSprite and PrizeSprs need at least 4 entries, and
    /// avatarBorderSpr needs at least 5, with index 4 used for the player's own row.
    /// </summary>
    public void Init(Norvenex.Entity.LeaderBoardData.LeaderBoardRow leaderBoardItem, Norvenex.Entity.LeaderBoardData leaderBoardData, UserDataEsencial userData = null)
    {
        lbData.username.text = leaderBoardItem.displayName;
        this.lbData.score.text = leaderBoardItem.win.ToString();
        lbData.avatar.sprite = ResourceManager.LoadAvatar(leaderBoardItem.avatarId);
        lbData.border.SetActive(false);

        // When user data is given, it replaces the row's name and avatar. The row subscribes for
        // updates and keeps the reference so OnDestroy can unsubscribe.
        if (userData != null)
        {
            this.lbData.username.text = userData.displayName;
            var sprite = ResourceManager.LoadAvatar(userData.avatarId);
            lbData.avatar.sprite = null;
            lbData.avatar.sprite = sprite;
            userData.changeHandler += OnChangeUserData;
            this.userData = userData;
        }

        // Ranks 1 to 3 map to sprite indexes 0 to 2, and index rank-1 in the prize list. For
        // example, rank 2 uses rankSprite[1] and priz[1].
        if (leaderBoardItem.rank <= 3)
        {
            lbData.rankImage.sprite = lbData.rankSprite[leaderBoardItem.rank - 1];
            lbData.avatarBorder.sprite = lbData.avatarBorderSpr[leaderBoardItem.rank - 1];
            if (leaderBoardData.priz != null)
            {
                lbData.prizeContainer.SetActive(true);
                lbData.prizeIm.sprite = lbData.PrizeSprs[leaderBoardItem.rank - 1];
                lbData.prizeTxt.text = leaderBoardData.priz[(int)(leaderBoardItem.rank - 1)].ToString();
                lbData.winTxt.gameObject.SetActive(false);
            }
            else
            {
                lbData.winTxt.gameObject.SetActive(true);
            }
            lbData.rank.gameObject.SetActive(false);
            // On a Friends board the prize is always hidden for top-three rows, even when a prize
            // list is present.
            if(leaderBoardData.headerData.type == Norvenex.Entity.LeaderBoardData.HeaderData.BoardType.Friends)
            {
                lbData.prizeContainer.SetActive(false);
                lbData.winTxt.gameObject.SetActive(true);
            }
        }
        else
        {
            lbData.rankImage.sprite = lbData.rankSprite[3];
            lbData.avatarBorder.sprite = lbData.avatarBorderSpr[3];
            lbData.rank.text = leaderBoardItem.rank.ToString();
            lbData.rankImage.color = rankColor;
            lbData.winTxt.gameObject.SetActive(true);
            // Below the top three, a prize is shown only on a League board with enough entries.
            // For example, rank 7 needs at least 7 prizes and shows priz[6].
            if (leaderBoardData.headerData.type == Norvenex.Entity.LeaderBoardData.HeaderData.BoardType.League && leaderBoardData.priz.Count >= leaderBoardItem.rank)
            {
                lbData.prizeContainer.SetActive(true);
                lbData.prizeIm.sprite = lbData.PrizeSprs[3];
                lbData.prizeTxt.text = leaderBoardData.priz[(int)(leaderBoardItem.rank - 1)].ToString();
            }
        }

        // The player's own row is marked last, so its border sprite overrides the rank-based one
        // set above.
        if (leaderBoardItem.userId == UserDataManager.getMyUserData().id)
        {
            var sprite = ResourceManager.LoadAvatar(UserDataManager.getMyUserData().avatarId);
            lbData.avatar.sprite = null;
            lbData.avatar.sprite = sprite;
            lbData.border.SetActive(true);
            lbData.avatarBorder.sprite = lbData.avatarBorderSpr[4];
            if (leaderBoardItem.rank > 3)
            {
                // Below the top three, the player's own badge is white instead of rankColor.
                lbData.rankImage.color = Color.white;
            }
        }
    }

    private void OnDestroy()
    {
        if (userData != null)
        {
            userData.changeHandler -= OnChangeUserData;
        }
    }

    public void OnChangeUserData(UserDataEsencial userData, System.EventArgs args)
    {
        var sprite = ResourceManager.LoadAvatar(userData.avatarId);
        lbData.avatar.sprite = null;
        lbData.avatar.sprite = sprite;
        lbData.username.text = userData.displayName;
    }
}
