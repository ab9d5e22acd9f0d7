/*
 * Shows one match table in the lobby and starts matchmaking when it is tapped. Init fills texts
 * and skin sprites from the room's match and grays the item out when the room is disabled or the
 * user fails its requirements, keeping the reason for ShowInfo. onClick checks gems, opens the
 * solo or coop waiting panel and passes the server's reply to the game terminal.
 */
using System;
using System.Collections;
using Norvenex.Entity;
using static Norvenex.Entity.Catalog;
using Norvenex.MetaMessage;
using UnityEngine;
using UnityEngine.UI;

public class TableItem : MonoBehaviour
{

	public TableItem.SpritesData[] spritesData;

	public Text TableTitle;

	public Text EntryTxt;

	public Text PrizeTxt;

	public Image BadgeImage;

	public Image GemImage;

	public GameObject SpecialOffer;

	public Text OnlineNumbers;

	public Image LockImage;

	public Image FrameImage;

	public Button infoButton;

	public Color greyTxtColor;

	public Color yellowTxtColor;

	public GrayoutEffect[] gerayObjects;

	/// <summary>
	/// Set by Init and read by onClick, so Init must run before the item is tapped.
	/// </summary>
	private Match roomData;

	/// <summary>
	/// Reason filled by isAvailabe during Init and shown by ShowInfo.
	/// </summary>
	private string err;

	public void Init(RoomData room)
	{
		roomData = room.match;
		TableTitle.text = roomData.title;
		EntryTxt.text = "ورودی " + roomData.enterFee;
		PrizeTxt.text = "جایزه " + roomData.prize;
		// mapSkin is cast to an index, so spritesData needs an entry for every skin value.
		FrameImage.sprite = spritesData[(int)roomData.mapSkin].Farames;
		BadgeImage.sprite = spritesData[(int)roomData.mapSkin].Badges;
		GemImage.sprite = spritesData[(int)roomData.mapSkin].GemSprites;
		// A null mapTittle hides the whole label group.
		if (roomData.mapTittle == null)
		{
			OnlineNumbers.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			OnlineNumbers.text = Localize.Get(roomData.mapTittle);
		}
		SpecialOffer.SetActive(room.isSpecial);
		// Init only ever grays out and never calls SetColor, so restoring colours is left to
		// SetColor.
		if (!room.availabe)
		{
			SetGray();
		}
		if (!room.isAvailabe(UserDataManager.getMyUserData(), out err))
		{
			SetGray();
		}
	}

	[ContextMenu("SetGeray")]
	public void SetGray()
	{
		for (int i = 0; i < gerayObjects.Length; i++)
		{
			gerayObjects[i].GrayOut = true;
		}
		PrizeTxt.color = greyTxtColor;
		TableTitle.color = greyTxtColor;
		EntryTxt.color = greyTxtColor;
		GetComponent<Button>().interactable = false;
		BadgeImage.gameObject.SetActive(false);
		LockImage.gameObject.SetActive(true);
		infoButton.gameObject.SetActive(true);
	}

	[ContextMenu("SetColor")]
	public void SetColor()
	{
		for (int i = 0; i < gerayObjects.Length; i++)
		{
			gerayObjects[i].GrayOut = false;
		}
		PrizeTxt.color = Color.white;
		TableTitle.color = Color.white;
		EntryTxt.color = yellowTxtColor;
		GetComponent<Button>().interactable = true;
		BadgeImage.gameObject.SetActive(true);
		LockImage.gameObject.SetActive(false);
		infoButton.gameObject.SetActive(false);
	}

	public void ShowInfo()
	{
		MenuManager.Instance.ShowInfoNotice(err, infoButton.transform.position); 
	}

	public void onClick()
	{
		// check if gem is enough.
		if (UserDataManager.getMyUserData().gem < roomData.enterFee)
		{
			// A fee above the current gems offers the shop instead of matchmaking, e.g. 40 gems
			// against a fee of 50.
			Dialog.OpenDefaultYesNo("الماس کافی نداری میخوای بریم فروشگاه؟", delegate ()
			{
				MenuManager.Instance.PushMenu(MenuManager.Instance.shop);
			}, null);
			return;
		}
		// show MM or coop waiting
		GameObject mmpanel = (roomData.teamMode == Match.TeamMode.Normal) ? MenuManager.Instance.MMWaiting : MenuManager.Instance.MMCoopWaiting;
		MenuManager.Instance.PushMenu(mmpanel);
		MenuManager.Instance.BlockTouch();
		AnalyticsHandler.SelectTable(roomData);
		// send match request
		MatchFindingApi.Instance.sendMatchRequest(roomData.id,null,
		(err, result) => {
			// On an error or a refusal, the waiting panel pushed above is popped again.
			if (err!=null) {
				Dialog.OpenDefault(Localize.Get("خطایی پیش آمده!"));
				MenuManager.Instance.PopMenu(mmpanel);
				return;
			}
			if (result.res) {
				// The shared terminal is cast to GemTerminalFinal's type GameTerminalFinal; any
				// other terminal type makes the cast throw.
				GameTerminalFinal terminal = (GameTerminalFinal) AbstractGameTerminal.terminal;
				if (roomData.teamMode == Match.TeamMode.Normal) {
					terminal.searchMMManager = MenuManager.Instance.MMWaiting.GetComponent<SearchMMManager>();
					terminal.searchMMManager.Init(result,roomData);
				}else{
					terminal.searchMMManager = MenuManager.Instance.MMCoopWaiting.GetComponent<CoopManager>();
					terminal.searchMMManager.InitCoop(result, roomData);
				}
				// updateState runs only after the waiting manager has been initialised with the
				// same result.
				terminal.updateState(result);
			}else{
				if (!string.IsNullOrEmpty(result.msg)) {
					Dialog.OpenDefault(Localize.Get(result.msg));
				}
				MenuManager.Instance.PopMenu(mmpanel);
			}
			return;
		});
	}

	/// <summary>
	/// Simulates matchmaking with no server: installs a new terminal and passes one growing
	/// response to updateState, adding players in one-second steps and ending with an end estimate
	/// ten seconds after the current UTC time.
	/// </summary>
	private IEnumerator testCo()
	{
		MenuManager.Instance.PushMenu(MenuManager.Instance.MMWaiting);
		var terminal = new GameTerminalFinal();
		AbstractGameTerminal.terminal = terminal;
		terminal.searchMMManager = MenuManager.Instance.MMWaiting.GetComponent<SearchMMManager>();
		var response = new MatchRequestResponse();
		response.users.Add(new MatchRequestResponse.JoinData
		{
			role = 3,
			userId = RALVORIA.PrivelixGameCenter.DravoliaAuthentication.cachedUserId
		});
		yield return StartCoroutine(Utils.DoDelayed(1f, () =>
		{
			terminal.updateState(response);
		}));
		response.users.Add(new MatchRequestResponse.JoinData
		{
			role = 0,
			userId = "a2aa"
		});
		yield return StartCoroutine(Utils.DoDelayed(1f, () =>
		{
			terminal.updateState(response);
		}));
		response.users.Add(new MatchRequestResponse.JoinData
		{
			role = 1,
			userId = "a2aa"
		});
		yield return StartCoroutine(Utils.DoDelayed(1f, () =>
		{
			terminal.updateState(response);
		}));
		response.endStimate = MainApi.CurrentUtc.AddSeconds(10);
		yield return StartCoroutine(Utils.DoDelayed(1f, () =>
		{
			terminal.updateState(response);
		}));
	}

	[Serializable]
	public class SpritesData
	{
		public Sprite Badges;
		public Sprite Farames;
		public Sprite GemSprites;
	}

	/// <summary>
	/// Starts testCo, because a coroutine has to be started from a component.
	/// </summary>
	public void test()
	{
		StartCoroutine(testCo());
	}

}
