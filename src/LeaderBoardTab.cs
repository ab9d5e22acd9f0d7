using Norvenex.Entity;
using Norvenex.MetaMessage;
using RalbeZa;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tab button for a leaderboard screen. lbId is the index used to select it and the value cast to a
/// board type.
/// </summary>
public class LeaderBoardTab : MonoBehaviour
{
    public int lbId;
    public GameObject offTab;
    public GameObject onTab;
    public Button tabButton;
    private LeaderBoardData.HeaderData.BoardType lboardType;
    private void Start()
    {
        lboardType = (LeaderBoardData.HeaderData.BoardType)lbId;
    }

    /// <summary>
    /// Switches between the two visuals so exactly one of offTab and onTab is active.
    /// </summary>
    public void ChangeStatus(bool turnningOn)
    {
        offTab.SetActive(!turnningOn);
        onTab.SetActive(turnningOn);
    }
}
