/*
 * Sends gameplay, economy, social and tutorial events to up to three analytics backends: Unity
 * Analytics, Firebase Analytics and GameAnalytics. The first component to run Awake becomes the
 * shared instance; it initializes GameAnalytics and opens a session. Its Start coroutine waits for
 * login and user data, tags the backends with the user id and segment, and then releases any
 * pending sign-up event. Most public static methods read the current user data for segment, wins
 * and gems, log a Firebase event through wrapFirebase, and build a colon-joined design event for
 * GameAnalyticsWrap. Firebase availability is checked once and cached in a static field, and the
 * static session start time is kept until OnApplicationQuit reports the session length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using RALVORIA.PrivelixGameCenter;
using GameAnalyticsSDK;
using Firebase;
using Firebase.Messaging;
using Norvenex.Entity;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class AnalyticsHandler : MonoBehaviour
{
    /// <summary>
    /// Set by the first component to run Awake. SignUp and its coroutine use it to host the wait
    /// and to read canSendSignup, so they need Awake to have run first.
    /// </summary>
    private static AnalyticsHandler instance;
    
    /// <summary>
    /// Null until wrapFirebase first completes a dependency check, then holds that result for the
    /// rest of the process. A false result stops every later Firebase call without checking again.
    /// </summary>
    private static Boolean? firebaseAvailable;
    
    /// <summary>
    /// Becomes true at the end of Start, after the user id and segment are set.
    /// sendSignUpWhenPossible waits on it, so sign_up is recorded only after the user is
    /// identified.
    /// </summary>
    private bool canSendSignup;

    /// <summary>
    /// Static guard shared by startSession and endSession, so a session is opened and closed at
    /// most once each, however many times they are called.
    /// </summary>
    private static bool sessionStarted;
    /// <summary>
    /// Start time read in startSession; endSession subtracts it from the same clock to get the
    /// session length.
    /// </summary>
    private static DateTime sessionStartDate;

    private void Awake()
    {
        // Only the first component becomes the shared instance and survives scene loads. A later
        // one skips this block, so GameAnalytics setup and session_start happen once.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            
            GameAnalytics.Initialize();
            
            startSession();
        }
    }

    /// <summary>
    /// Gate for the Firebase calls in this class: the action runs only when Firebase dependencies
    /// were reported available.
    /// </summary>
    private static void wrapFirebase(Action action)
    {
        try
        {
            // The dependency check runs only while the cached value is null. If the check throws,
            // the value stays null and the next call tries again.
            if (firebaseAvailable == null)
                firebaseAvailable = FirebaseApp.CheckDependencies() == DependencyStatus.Available;

            if (firebaseAvailable.Value)
            {
                // Any exception from the check or from the action is caught below and dropped, so
                // callers never see Firebase failures. An action that fails partway leaves its
                // event unsent, with no retry.
                action();
            }
        }
        catch { }
    }

    /// <summary>
    /// Logs Firebase's standard tutorial-begin event; nothing is sent to the other backends.
    /// </summary>
    public static void FirebaseBeginTut()
    {
        try
        {
            wrapFirebase(() =>
            {
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialBegin);
            });
        }
        catch (Exception)
        {
        }
    }
    
    /// <summary>
    /// Unity runs this as a coroutine, and each loop yields one frame. The setup below therefore
    /// polls every frame until the user is logged in and user data is loaded, since the segment
    /// lookups need that data.
    /// </summary>
    private IEnumerator Start()
    {
        while (!DravoliaAuthentication.IsLoggedIn)
            yield return null;
        while (UserDataManager.getMyUserData() == null)
            yield return null;
        
        Analytics.SetUserId(DravoliaAuthentication.cachedUserId);

        // GameAnalytics is initialized here again before the custom id and dimension are set.
        // Errors from these calls are dropped, so the Firebase setup and the sign-up flag still
        // follow.
        GameAnalytics.Initialize();
        try
        {
            GameAnalytics.SetCustomId(DravoliaAuthentication.cachedUserId);
            // The segment id is stored as custom dimension 01, in addition to the segment text
            // that most design events append.
            GameAnalytics.SetCustomDimension01(UserDataManager.getMyUserData().segmentId);
        } 
        catch {}

        wrapFirebase(() =>
        {
            FirebaseAnalytics.SetUserId(DravoliaAuthentication.cachedUserId);
            FirebaseAnalytics.SetUserProperty("segment", UserDataManager.getMyUserData().segmentId);

            // The login event sits inside the wrapper, so it is sent only when Firebase is
            // available.
            LoginUser();
        });

        // Set whether or not Firebase was available, which releases any sign-up coroutines waiting
        // in sendSignUpWhenPossible.
        instance.canSendSignup = true;
    }

    /// <summary>
    /// Called only from the Firebase wrapper in Start, after the Firebase user id has been set.
    /// </summary>
    private void LoginUser()
    {
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);
    }
    
    /// <summary>
    /// Value names are sent as text: result+"" gives found, not_found or cancelled. Renaming a
    /// value changes the reported string.
    /// </summary>
    public enum MatchmakingResult
    {
        found,not_found, cancelled
    }

    /// <summary>
    /// Sends win_game to Firebase with match id, minutes and segment. It also sends a design event
    /// such as win_game:m7:12:seg for matchId m7, 12 minutes and segment seg.
    /// </summary>
    public static void WinGame(string matchId, int minutes)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("win_game", new []{
                new Parameter(key: "match_id", value: matchId??""),
                new Parameter(key: "minutes", value: minutes+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        // Called directly instead of through GameAnalyticsWrap, so an exception from this call
        // reaches the caller.
        GameAnalytics.NewDesignEvent("win_game:"+ matchId + ":" + minutes+ ":" + UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// The button name becomes part of the Firebase event name itself: ButtonClick("play") logs
    /// buttonclick_play with only a segment parameter.
    /// </summary>
    public static void ButtonClick(string buttonName)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("buttonclick_"+buttonName, new []{
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("buttonclick_" + buttonName +":"+ UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// A null lbType becomes an empty Firebase parameter. In the design event, concatenation turns
    /// null into nothing, giving leaderboard::seg.
    /// </summary>
    public static void CheckLeaderBoard(string lbType)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("leaderboard", new []{
                new Parameter(key: "lbType", value: lbType??""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("leaderboard:"+lbType + ":" + UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// Same shape as CheckLeaderBoard, but the value goes to the leagueType parameter of a league
    /// event.
    /// </summary>
    public static void CheckLeague(string lbType)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("league", new []{
                new Parameter(key: "leagueType", value: lbType??""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("league:"+lbType + ":" + UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// Returns without sending when user data is not yet loaded, because every report below reads
    /// its segment id.
    /// </summary>
    public static void LoginSuccess()
    {
        if (UserDataManager.getMyUserData() == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("login_success", new []{
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("login_success:"+ UserDataManager.getMyUserData().segmentId);
        Debug.Log(">>>>>>>login_success");
    }
    
    public static void NoInternet()
    {
        // User data is checked once, and the captured user supplies the design event's segment;
        // the Firebase lambda fetches the data again.
        var user = UserDataManager.getMyUserData();
        if (user == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("no_internet", new []{
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("no_internet:"+user.segmentId);
        Debug.Log(">>>>>>>login_success");
    }
    
    
    public static void UnknownError()
    {
        // Both the Firebase parameter and the design event use the user captured after this null
        // check.
        var user = UserDataManager.getMyUserData();
        if (user == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("unknown_error", new []{
                new Parameter(key: "segment", value: user.segmentId),
            });
        });
        GameAnalyticsWrap("unknown_error:"+ user.segmentId);
        Debug.Log(">>>>>>>login_success");
    }

    /// <summary>
    /// Uses the same parameters and design-event layout as WinGame: name, match id, minutes,
    /// segment.
    /// </summary>
    public static void LeaveGame(string matchId, int minutes)
    {
        
        if (UserDataManager.getMyUserData() == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("leave_game", new []{
                new Parameter(key: "match_id", value: matchId??""),
                new Parameter(key: "minutes", value: minutes+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("leave_game:"+ matchId + ":" + minutes + ":" + UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// End reports mirror LeaveGame without the user-data check, e.g. end_game:m7:30:seg.
    /// </summary>
    public static void EndGame(string matchId, int minutes)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("end_game", new []{
                new Parameter(key: "match_id", value: matchId??""),
                new Parameter(key: "minutes", value: minutes+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("end_game:"+ matchId + ":" + minutes + ":" + UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// Besides the result, the Firebase event carries games played (wins plus losses), win count
    /// and gem balance as text. The design event carries only result and segment, e.g.
    /// matchmaking:not_found:seg.
    /// </summary>
    public static void MatchmakingEnded(MatchmakingResult result)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("matchmaking", new []{
                new Parameter(key: "result", value: result+""),
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("matchmaking:"+ result + ":" + UserDataManager.getMyUserData().segmentId);
    }
    
    public static void StartGame(string matchId)
    {
        // When wins plus losses is below 1, first_match is sent before start_game. A player with 0
        // wins and 0 losses triggers both; a player with 1 win triggers only start_game.
        if (countOfPlays() < 1)
            FirstMatch();
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("start_game", new []{
                new Parameter(key: "match_id", value: matchId??""),
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("start_game:"+ matchId + ":" + UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// Firebase gets match id, entry fee and prize. The design event leaves out the id, so entry 50
    /// and prize 90 give select_table:50:90:seg.
    /// </summary>
    public static void SelectTable(Match m)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("select_table", new []{
                new Parameter(key: "matchId", value: m.id+""),
                new Parameter(key: "entry", value: m.enterFee+""),
                new Parameter(key: "prize", value: m.prize+""),
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("select_table:"+ m.enterFee + ":" + m.prize + ":" + UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// Only the NewDesignEvent call is guarded here. Callers build the string argument before this
    /// runs, so lookups inside that argument are outside this catch.
    /// </summary>
    private static void GameAnalyticsWrap(string str)
    {
        try
        {
            GameAnalytics.NewDesignEvent(str);
        } catch(Exception){}
    }
    
    /// <summary>
    /// Value names are reported as the gem_earn_channel text in EarnedGems, so renaming one changes
    /// the logged value.
    /// </summary>
    public enum GemEarnChannel
    {
        instagram, twitter, telegram, in_app_purchase, wheel_of_fortune, daily_reward, video_ad, gift_code, used_referral_code,
        winning_prize
    }

    /// <summary>
    /// Firebase gets count, channel and the usual player stats. The design event has wins and
    /// losses instead of gems: 5 gems from video_ad with 3 wins and 2 losses gives
    /// earned_gems:video_ad:5:3:2:seg.
    /// </summary>
    public static void EarnedGems(int count, GemEarnChannel channel)
    {
        if (UserDataManager.getMyUserData() == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("earned_gems", new []{
                new Parameter(key: "count", value: count+""),
                new Parameter(key: "gem_earn_channel", value: channel+""),
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        
        GameAnalyticsWrap("earned_gems:"+channel+":" + count+":" + UserDataManager.getMyUserData().win+":" + 
                          UserDataManager.getMyUserData().lose + ":" + UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// Day is sent as text, e.g. day 4 gives daily_reward:4:seg.
    /// </summary>
    public static void DailyReward(int day)
    {
        if (UserDataManager.getMyUserData() == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("daily_reward", new []{
                new Parameter(key: "day", value: day+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        
        GameAnalyticsWrap("daily_reward:"+ day + ":" + UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// Reports only to Firebase, with cost as decimal text, SKU, gems added and player stats; no
    /// design event is sent.
    /// </summary>
    public static void Purchase(string sku, decimal cost, int addedGem)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("purchase", new[]
            {
                new Parameter(key: "cost", value: cost+""),
                new Parameter(key: "SKU", value: sku??""),
                new Parameter(key: "added_gems", value: addedGem+""),
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
    }

    public static void InAppPurchase(string sku, decimal cost)
    {
        // Currency is fixed to INR for every purchase. Cost is converted to double before becoming
        // text, and the event uses Firebase's standard ecommerce purchase name and parameter keys.
        var currency = "INR";
        LogDebug("InAppPurchase", "SKU: " + sku, "Cost: " + cost, "Currency: " + currency);
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase, new []{
                new Parameter(FirebaseAnalytics.ParameterItemId, sku??""),
                new Parameter(FirebaseAnalytics.ParameterPrice, (double)cost+""),
                new Parameter(FirebaseAnalytics.ParameterCurrency, currency??""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("IAP:" + sku + ":" + currency + ":" + UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// Records a GameAnalytics resource event for the Gem currency. flowType marks the amount as
    /// gained or spent, and any exception is dropped.
    /// </summary>
    public static void SetResource(GAResourceFlowType flowType, int amount, string itemType, string itemId)
    {
        try
        {
            GameAnalytics.NewResourceEvent(flowType, "Gem", amount, itemType, itemId);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Games played is wins plus losses. StartGame uses it to detect the first match, and playCount
    /// sends it as text.
    /// </summary>
    private static int countOfPlays()
    {
        return UserDataManager.getMyUserData().win + UserDataManager.getMyUserData().lose;
    }

    private static string playCount()
    {
        return countOfPlays() + "";
    }

    /// <summary>
    /// The design event carries games played, wins and gems but no segment, e.g.
    /// edit_username:7:5:300.
    /// </summary>
    public static void EditUsername()
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("edit_username", new []{
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
            });
        });
        GameAnalyticsWrap("edit_username:"+ 
           playCount() + ":"+ 
           UserDataManager.getMyUserData().win + ":"+ UserDataManager.getMyUserData().gem);
    }

    /// <summary>
    /// Design-event order is games played, avatar id, wins, gems, segment: 7 games, avatar 12, 5
    /// wins and 300 gems give buy_avatar:7:12:5:300:seg.
    /// </summary>
    public static void BuyAvatar(int id)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("buy_avatar", new []{
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "avatar_id", value: id+""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
            });
        });
        GameAnalyticsWrap("buy_avatar:"+ playCount() +":"+
            id + ":" + UserDataManager.getMyUserData().win + ":"+ UserDataManager.getMyUserData().gem + ":"+
            UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// Here the avatar id comes after gems, so the same numbers give change_avatar:7:5:300:12:seg.
    /// </summary>
    public static void ChangeAvatar(int id)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("change_avatar", new []{
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
                new Parameter(key: "avatar_id", value: id+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("change_avatar:"+ playCount() +":"+
            UserDataManager.getMyUserData().win + ":"+ UserDataManager.getMyUserData().gem + ":" +
            id + ":" + UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// A null channel becomes an empty Firebase parameter; the current gem balance travels with it.
    /// </summary>
    public static void WatchedVideoAd(string channel)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("video_Ad", new []{
                new Parameter(key: "channel", value: channel??""),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("video_Ad:"+ channel + ":"+ UserDataManager.getMyUserData().gem + ":" + UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// Same layout as BuyAvatar with the pack id, e.g. buy_chatpack:7:3:5:300:seg.
    /// </summary>
    public static void BuyChatPack(int id)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("buy_chatpack", new []{
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "pack_id", value: id+""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
            });
        });
        GameAnalyticsWrap("buy_chatpack:"+ playCount() +":"+ id + ":" + UserDataManager.getMyUserData().win + ":"+ UserDataManager.getMyUserData().gem + ":"+ UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// Each call starts its own coroutine on the shared instance, so two calls before the flag is
    /// set send sign_up twice. This needs the instance set by Awake.
    /// </summary>
    public static void SignUp()
    {
        print("waiting to send singup");
        instance.StartCoroutine(sendSignUpWhenPossible());
    }
    
    /// <summary>
    /// Polls once per frame until Start has finished identifying the user, then sends sign_up to
    /// all three backends.
    /// </summary>
    private static IEnumerator sendSignUpWhenPossible() {
        while (!instance.canSendSignup)
            yield return null;
        print("sending signup event");
        
        Analytics.CustomEvent("sign_up");
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSignUp);
        });
        GameAnalyticsWrap("sign_up");
    }

    /// <summary>
    /// Value names become the channel text in SpentGems for all three backends.
    /// </summary>
    public enum SpentGemsChannel
    {
        match,
        avatar,
        chat_pack,
    }
    
    /// <summary>
    /// Unity Analytics receives amount as a number and channel as text. Firebase gets the standard
    /// virtual-currency spend event with the amount as a long. Spending 20 gems on a match gives
    /// the design event spent_gems:match:20.
    /// </summary>
    public static void SpentGems(int amount, SpentGemsChannel channel)
    {
        Analytics.CustomEvent("spent_gems", new Dictionary<string, object> { { "amount", amount }, { "channel", channel+"" } });
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, new []{
                new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "gems"),
                new Parameter(FirebaseAnalytics.ParameterValue, (long)amount),
                new Parameter(key: "channel", value: channel+"")
            });
        });
        GameAnalyticsWrap("spent_gems:"+channel+":" +amount);
    }

    /// <summary>
    /// accept is reported as bool text, so the design event looks like pwf_Invitation::True:seg,
    /// with an empty field after the name.
    /// </summary>
    public static void InviteFriendlyMatch(bool accept)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("pwf_Invitation", new []{
                new Parameter(key: "accepted", value: accept.ToString() ??""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("pwf_Invitation::"+accept + ":"+ UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// Also called from StartGame on a player's first match; returns without sending when user data
    /// is missing.
    /// </summary>
    public static void FirstMatch()
    {
        if (UserDataManager.getMyUserData() == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("first_match", new []{
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("first_match::"+ UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// The design event carries only the segment, after an empty field: offline_match::seg.
    /// </summary>
    public static void OfflineMatch()
    {
        if (UserDataManager.getMyUserData() == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("offline_match", new []{
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("offline_match::"+UserDataManager.getMyUserData().segmentId);
    }

    public static void StartFriendlyMatch()
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("start_friendly_match", new []{
                new Parameter(key: "games_played", value: playCount() ??""),
                new Parameter(key: "win_count", value: UserDataManager.getMyUserData().win+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
                new Parameter(key: "gems", value: UserDataManager.getMyUserData().gem+""),
            });
        });
        GameAnalyticsWrap("start_friendly_match:"+ playCount() + ":"+ UserDataManager.getMyUserData().win + ":"+
            UserDataManager.getMyUserData().gem + ":" + UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// admin is sent as True or False text under is_admin.
    /// </summary>
    public static void CancelFriendlyMatch(bool admin)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("pwf_cancel", new []{
                new Parameter(key: "is_admin", value: admin.ToString() ??""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("pwf_cancel:"+ admin + ":"+ UserDataManager.getMyUserData().segmentId);
    }

    public static void RemoveFriend()
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("remove_friend", new []{
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("remove_friend:" + UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// channel goes to Firebase as given, without the empty-string substitution used for other text
    /// parameters.
    /// </summary>
    public static void AddFriend(string channel)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("add_friend", new []{
                new Parameter(key: "channel", value: channel),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("add_friend:"+ channel + ":"+ UserDataManager.getMyUserData().segmentId);
    }

    public static void LinkAcount(string channel)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("link_account", new []{
                new Parameter(key: "channel", value: channel),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("link_account:"+ channel + ":"+ UserDataManager.getMyUserData().segmentId);
    }
        
    public static void BlockUser()
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("block_user", new []{
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("block_user:"+ UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// partNum is reported as text under participant_Num and after friendly_match in the design
    /// event.
    /// </summary>
    public static void StartAdminFriendlyMatch(int partNum)
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("friendly_match", new []{
                new Parameter(key: "participant_Num", value: partNum+""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("friendly_match:"+partNum + ":"+ UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// The design event joins game_event and the name with no separator: GameEvent("boss") gives
    /// game_eventboss:seg.
    /// </summary>
    public static void GameEvent(string EventName) 
    {
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("game_event", new[]
            {
                new Parameter(key: "event_name", value: EventName??""),
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("game_event"+ EventName + ":"+ UserDataManager.getMyUserData().segmentId);
    }
    
    /// <summary>
    /// The step number goes into the Firebase event name, so step 3 gives tutorial_step_new3. The
    /// design event appends the description with underscores: tutorial_step_new3_intro_seg.
    /// </summary>
    public static void TutorialStep(int step, string description)
    {
        if (UserDataManager.getMyUserData() == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("tutorial_step_new"+step, new []{
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("tutorial_step_new" + step + "_" + description + "_"+ UserDataManager.getMyUserData().segmentId);
    }
    
    public static void MenuTutorial(int step)
    {
        if (UserDataManager.getMyUserData() == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("tutorial_menu"+step, new []{
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("tutorial_menu"+step + ":"+ UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// The Firebase name has the step attached (Leave_tutorial_new2), while the design event
    /// separates it with colons (Leave_tutorial_new:2:seg).
    /// </summary>
    public static void LeaveTutorial(int step)
    {
        if (UserDataManager.getMyUserData() == null)
            return;
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("Leave_tutorial_new"+step, new []{
                new Parameter(key: "segment", value: UserDataManager.getMyUserData().segmentId),
            });
        });
        GameAnalyticsWrap("Leave_tutorial_new:" + step + ":"+ UserDataManager.getMyUserData().segmentId);
    }

    /// <summary>
    /// Stored in PlayerPrefs by integer value, so reordering entries changes what the saved number
    /// refers to; names are sent as text.
    /// </summary>
    public enum AppInteractionType
    {
        online, offline, profile, friendly, shop, leaderboard, newsletter
    }
    
    public static void AppInteraction(AppInteractionType type)
    {
        // The key's presence marks that the first interaction was already reported, so only the
        // first call on a device sends anything. The stored value is the enum's integer.
        if (PlayerPrefs.HasKey("AnalyticsHandler.FirstInteraction"))
            return;
        
        LogDebug("AppInteraction [first interaction]", "type: " + type);
        
        PlayerPrefs.SetInt("AnalyticsHandler.FirstInteraction", (int) type);
        // Saved before sending, so the report is not repeated on a later launch even if sending
        // fails.
        PlayerPrefs.Save();
        
        Analytics.CustomEvent("first_interaction", new Dictionary<string, object> { { "type", type+"" } });
        
        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("first_interaction", new []{
                new Parameter(key: "type", value: type+""),
            });
        });
    }
    
    public enum AppInteractionGameType
    {
        online, offline, friendly
    }
    
    /// <summary>
    /// Same once-per-device rule as AppInteraction, under its own PlayerPrefs key, so the two
    /// first-interaction reports are independent.
    /// </summary>
    public static void AppInteractionGame(AppInteractionGameType type)
    {
        if (PlayerPrefs.HasKey("AnalyticsHandler.FirstInteractionGame"))
            return;
        
        LogDebug("AppInteractionGame [first interaction game]", "type: " + type);
        
        PlayerPrefs.SetInt("AnalyticsHandler.FirstInteractionGame", (int) type);
        PlayerPrefs.Save();
        
        // Unlike AppInteraction, Unity Analytics receives the enum value itself here rather than
        // its text.
        Analytics.CustomEvent("first_interaction_game", new Dictionary<string, object> { { "type", type } });

        wrapFirebase(() =>
        {
            FirebaseAnalytics.LogEvent("first_interaction_game", new[]
            {
                new Parameter(key: "type", value: type+""),
            });
        });
    }

    private static void LogDebug(params string[] text)
    {
    }
    
    /// <summary>
    /// Clears the flag first, so a second call returns early. Length is rounded up to whole minutes
    /// from the recorded start: 90 seconds gives 1.5, which is reported as 2.
    /// </summary>
    private static void endSession()
    {
        if (!sessionStarted)
            return;

        sessionStarted = false;
        
        var minutes = Mathf.CeilToInt((float)(MainApi.CurrentUtc - sessionStartDate).TotalMinutes);
        Debug.Log("Session ended, minutes: " + minutes);
        
        try
        {
            Analytics.CustomEvent("session_stop", new Dictionary<string, object> { { "minutes", minutes } });
        } catch (Exception){}

        GameAnalyticsWrap("session_stop:" + minutes);
    }
    
    /// <summary>
    /// Records the start time for endSession and reports session_start to Unity Analytics and
    /// GameAnalytics; Firebase is not notified.
    /// </summary>
    private static void startSession()
    {
        if (sessionStarted)
            return;

        sessionStarted = true;
        LogDebug("Session started");
        sessionStartDate = MainApi.CurrentUtc;
        
        try
        {
            Analytics.CustomEvent("session_start");
        }
        catch (Exception){}
        
        GameAnalyticsWrap("session_start");
    }

    /// <summary>
    /// Every AnalyticsHandler component receives this on quit, but the static flag lets only the
    /// first call report session_stop.
    /// </summary>
    public void OnApplicationQuit()
    {
        endSession();
    }
}
