/*
 * A persistent MonoBehaviour singleton that sends client RPCs through MainApi.Instance. Most
 * methods build a request and pass the caller's callback straight through. Others first update
 * local state (user data, catalog, buyable items, prefs) and then call back. Start launches two
 * per-frame coroutines. One sends queued ImportantRequests one at a time and removes each only
 * when it reaches Done. The other batches profile lookups buffered by getUserProfile2 into one
 * list request. setup must be called to register handlers for server-pushed messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Messaging;
using RALVORIA.Common;
using RALVORIAStandalone.Core.ClientMessage;
using RalbeZa;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using Norvenex.NewsModule.Messages;
using UnityEngine;
using static Norvenex.Entity.Catalog;

namespace RalbeZa {
    public class RalbeZa : MonoBehaviour {
        public static RalbeZa _Instance;
        /// <summary>
        /// FIFO queue in which only the head request is worked on.
        /// </summary>
        Queue<ImportantRequest> reqs = new();
        public static RalbeZa Instance {
            get {
                // Creates the hosting GameObject on first access and keeps it across scene loads.
                if (_Instance == null) {
                    _Instance = new GameObject("RalbeZa").AddComponent<RalbeZa>();
                    DontDestroyOnLoad(_Instance.gameObject);
                    Debug.Log("-----------------------------------------------------------------------------------");
                }
                return _Instance;
            }
        }
        /// <summary>
        /// Unity calls Start once before the object's first frame, so the coroutines begin only
        /// after the object exists.
        /// </summary>
        void Start() {
            StartCoroutine(userFetcherUpdate());
            StartCoroutine(sendLoop());
        }
        public void setup() {

            MainApi.Instance.addToDirectHandler(typeof(ShowMsgFromServer), msg => {
                if (msg is ShowMsgFromServer show) {
                    OverlayCanvas.instance.ToastMsg(show.msg, 5);
                }
            });
            MainApi.Instance.addToDirectHandler(typeof(MyUserProfileResult), (msg) => {
                if (msg is MyUserProfileResult result) {
                    if (result.data != null) UserDataManager.addUser(result.data);
                }
            });
            MainApi.Instance.addToDirectHandler(typeof(UserProfileResult), (msg) => {
                if (msg is UserProfileResult result) {
                    // Passes true as the second argument, as fetchAllUsers does for other users'
                    // profiles, unlike the handler for the player's own profile.
                    if (result.data != null) UserDataManager.addUser(result.data, true);
                }
            });
        }

        public void changeName(string newDisplayName, Action<RPCError, ChangeNameResult> onResult) {
            // The method returns without calling onResult when the name is unchanged or its length
            // is outside 4 to 24. A 3-character name gets no callback at all.
            if (newDisplayName.CompareTo(UserDataManager.getMyUserData().displayName) == 0) return;
            if (newDisplayName.Length < 4) return;
            if (newDisplayName.Length > 24) return;
            ChangeNameRequest req = new ChangeNameRequest {
                displayName = newDisplayName
            };
            MainApi.Instance.SendRPC<ChangeNameResult>(req, (err, args) => {
                // The local name changes only when there is no error and the server reports done,
                // and it takes the server's returned name. onResult is always called afterward.
                if (err == null && args.done) {
                    var me = UserDataManager.getMyUserData();
                    me.displayName = args.displayName;
                    me.triggerChange(null);
                }
                UserDataManager.getMyUserData();
                onResult(err, args);
            });
        }

        /// <summary>
        /// Fixed values reported in the init request.
        /// </summary>
        public static string Platform => "android";
        public static string Branch => "Myket";



        public void sendInitMessage(string fireBaseSegmentSuggestion, Action<RPCError, InitMessageResult> action) {
            // The previous client version and the catalog id and version are sent only when a
            // catalog is cached locally.
            var prvVer = Config.GetPref<string>("lastClientVersion", null);
            Catalog cat = CatalogManager.GetCatalog();
            var req = new InitMessageRequest();
            if (cat != null) {
                req.prvClientVersion = prvVer;
                req.catalogId = cat.id;
                req.catalogVersion = cat.version;
            }
            req.platform = Platform;
            req.version = Application.version;
            req.branch = Branch;
            req.globalDataVersion = BuyableItem.Manager.globalDataVersion;
            req.fireBaseSegmentSuggestion = fireBaseSegmentSuggestion;
            MainApi.Instance.SendRPC<InitMessageResult>(req, (e, imr) => {
                // On error no local state changes and lastClientVersion is not updated, so the
                // next init reports the same previous version.
                if (e != null) {
                    action(e, imr);
                    return;
                }
                if (imr.catalog != null) {
                    CatalogManager.set(imr.catalog);
                }
                if (imr.buyableItems != null) {
                    // Items are merged by id into the existing data. The version and the save
                    // happen only when the server sends a list.
                    foreach (var item in imr.buyableItems) {
                        BuyableItem.Manager.data[item.id] = item;
                    }
                    BuyableItem.Manager.globalDataVersion = imr.globalDataVersion;
                    BuyableItem.Manager.saveAll();
                }
                // Recorded after a successful init, so the next init reports this build as the
                // previous one.
                Config.SetPref("lastClientVersion", Application.version);
                if (imr.profile != null) {
                    var me = UserDataManager.getMyUserData();
                    // The old segment is an empty string when there is no local user. The topic
                    // switch happens only when the segment differs from the server's.
                    var currentSegment = "";
                    if (me != null) currentSegment = me.segmentId;
                    var myUser = UserDataManager.addUser(imr.profile);
                    Config.SetPref("myUser", myUser);
                    if (currentSegment != imr.profile.segmentId) {
                        try {
                            // The returned tasks are discarded, so asynchronous failures go
                            // unobserved. The catch only covers exceptions thrown synchronously.
                            _ = FirebaseMessaging.UnsubscribeAsync("/topics/segmented/" + currentSegment);
                            _ = FirebaseMessaging.SubscribeAsync("/topics/segmented/" + imr.profile.segmentId);
                        } catch { }
                    }
                }
                action(e, imr);
            });
        }

        public void setTutorialStep(Action<RPCError, TutorialPassdMessageResult> onResult) {
            var req = new TutorialPassdMessage();
            // Always sends step 1, whatever the current step is.
            req.tuturialStep = 1;
            MainApi.Instance.SendRPC<TutorialPassdMessageResult>(req, onResult);
        }

        public void getLeaderBoard(LeaderBoardData.HeaderData.BoardType btype, string parm, Action<RPCError, LeaderBoardResult> onResult) {
            var req = new LeaderBoardRequest {
                data = new LeaderBoardData.HeaderData { type = btype, parametr = parm }
            };
            MainApi.Instance.SendRPC<LeaderBoardResult>(req, onResult);
        }

        public void getVideoAvailable(Action<RPCError, AddVideoResult> onResult) {
            var req = new AddVideoRequest();
            MainApi.Instance.SendRPC<AddVideoResult>(req, onResult);
        }
        public void addImportantRequest(ImportantRequest a) {
            reqs.Enqueue(a);
        }
        public List<EventGame> eventGames = new();

        /// <summary>
        /// sendLoop ignores the value returned by run. It dequeues a request only when the
        /// request's state is Done. The base run never changes the state, so a base instance at the
        /// head stays Sended and holds back every request behind it.
        /// </summary>
        public class ImportantRequest {
            public State done = State.Created;
            public virtual bool run() {
                return true;
            }
            public enum State {
                Created,
                Sended,
                Done
            }
            public class Res {
                public RPCError er;
                public RPCMsg msg;
            }
        }
        /// <summary>
        /// Runs at the end of each frame. A Created head is marked Sended before run, so it is not
        /// sent again while its reply is pending. A Done head is dequeued, and the next one is
        /// handled on the following frame. A null head is neither sent nor removed.
        /// </summary>
        private IEnumerator sendLoop() {
            while (true) {
                yield return new WaitForEndOfFrame();
                if (reqs.Count == 0) continue;
                var req = reqs.Peek();
                if (req != null) {
                    if (req.done == ImportantRequest.State.Created) {
                        Debug.Log("--------------video add send--------------");
                        req.done = ImportantRequest.State.Sended;
                        req.run();
                    }
                    if (req.done == ImportantRequest.State.Done) {
                        Debug.Log("--------------video add Dequeue--------------");
                        reqs.Dequeue();
                    }
                }
            }
        }
        public class VideoAddSeen : ImportantRequest {
            public VideoAdProvider chanel;
            public AddVideoSeenRequeset msg;
            public Action<RPCError, AddVideoWatchedResult> onResult;

            /// <summary>
            /// On error the state returns to Created, so sendLoop resends on the next frame, and
            /// onResult is not called. The caller hears back only on success.
            /// </summary>
            public override bool run() {
                MainApi.Instance.SendRPC<AddVideoWatchedResult>(msg, (er, msg) => {
                    if (er != null) {
                        Debug.Log("--------------video add er--------------");
                        done = State.Created;
                        return;
                    }
                    Debug.Log("--------------video add done--------------");
                    done = State.Done;
                    onResult(er, msg);
                });
                return false;
            }
        }
        /// <summary>
        /// Queued version with retry. videoSeen0 below sends once directly, with no retry.
        /// </summary>
        public void videoSeen(VideoAdProvider chanel, Action<RPCError, AddVideoWatchedResult> onResult) {
            var request = new VideoAddSeen {
                chanel = chanel,
                msg = new AddVideoSeenRequeset {
                    chanel = chanel
                },
                onResult = onResult
            };
            reqs.Enqueue(request);
        }
        public void videoSeen0(VideoAdProvider chanel, Action<RPCError, AddVideoWatchedResult> onResult) {
            var request = new AddVideoSeenRequeset {
                chanel = chanel
            };
            MainApi.Instance.SendRPC<AddVideoWatchedResult>(request, onResult);
        }

        public void sendFcmToken(string token, Action<RPCError, BooleanRPCResult> onResult) {
            ChangeFcmTokenRequest changeFcmTokenRequest = new ChangeFcmTokenRequest {
                token = token
            };
            MainApi.Instance.SendRPC<BooleanRPCResult>(changeFcmTokenRequest, onResult);
        }

        public void getUserProfile(string userId, Action<RPCError, UserProfileResult> onResult) {
        }

        /// <summary>
        /// Always returns the cached data at once. If that data is older than maxAge, the id is
        /// buffered for a batch fetch, and fresh data arrives later through
        /// UserDataManager.addUser. For example, with maxAge 30 s and a last update 45 s ago, the
        /// id is queued.
        /// </summary>
        public UserDataEsencial getUserProfile2(string userId, TimeSpan maxAge) {
            var exist = UserDataManager.getUserData(userId);
            Debug.Log("  user catch " + (MainApi.CurrentUtc - exist.lastUpdateFromServer).TotalSeconds);
            if (MainApi.CurrentUtc - exist.lastUpdateFromServer < maxAge) return exist;
            Debug.Log("---------------------------------------------get target user data from server ----------------------");
            // The first id in an empty buffer starts the 500 ms batching window.
            if (bufferUser.Count < 1) requestCatchStartTime = MainApi.CurrentUtc;
            bufferUser.Add(userId);

            return exist;
        }
        DateTime requestCatchStartTime;
        List<string> bufferUser = new();
        IEnumerator userFetcherUpdate() {
            while (true) {
                // Flushes when the window is older than 500 ms or more than 16 ids are buffered
                // (17 or more). The buffer is not de-duplicated, so repeated ids count toward the
                // limit.
                if ((MainApi.CurrentUtc - requestCatchStartTime).TotalMilliseconds > 500 || bufferUser.Count > 16) {
                    if (bufferUser.Count > 0)
                        fetchAllUsers();
                }
                yield return null;
            }
        }
        public void fetchAllUsers() {
            // The ids are copied into the request before the buffer is cleared below.
            var req = new UserProfileListRequest() {
                targetUserIds = new(bufferUser)
            };
            MainApi.Instance.SendRPC<UserProfileListResult>(req, (er, res) => {
                // On error the batch is dropped. Those ids are fetched again only if
                // getUserProfile2 buffers them anew.
                if (er != null) return;
                if (res.data != null) {
                    foreach (var it in res.data) {
                        UserDataManager.addUser(it, true);
                    }
                }
            });
            // Restarts the window and empties the buffer right after sending, without waiting for
            // the reply.
            requestCatchStartTime = MainApi.CurrentUtc;
            bufferUser.Clear();
        }

        public void sendDailyRewardRequset(Action<RPCError, DailyRewardResponse> onResult) {
            DailyRewardRequst rq = new DailyRewardRequst();
            MainApi.Instance.SendRPC<DailyRewardResponse>(rq, onResult);
        }

        public void getEventList(Action<RPCError, EventRoomResult> onResult) {
            EventRoomRequest rq = new EventRoomRequest();
            MainApi.Instance.SendRPC<EventRoomResult>(rq, onResult);
        }

        public void claimFreePackage(FreeGemPackage fpack, Action<RPCError, FreeGemPackUseResponse> onResult) {
            FreeGemPackUseRequest req = new FreeGemPackUseRequest {
                option = fpack
            };
            MainApi.Instance.SendRPC<FreeGemPackUseResponse>(req, onResult);
        }

        public void UseReferralCode(string refcode, Action<RPCError, SetReferalResponse> onResult) {
            var req = new SetReferalCode { referalCode = refcode };
            MainApi.Instance.SendRPC<SetReferalResponse>(req, onResult);
        }

        public void UseGiftCode(string giftcode, Action<RPCError, UseGitCardResponse> onResult) {
        }

        public void getInLeague(Action<RPCError, LeagueEventResponse> onResult) {
            var rq = new LeagueEventRequest();
            MainApi.Instance.SendRPC<LeagueEventResponse>(rq, onResult);
        }

        public void getLeagueDetail(Action<RPCError, LeagueEventDetailResponse> onResult) {
            LeagueEventDetailRequest req = new LeagueEventDetailRequest();
            MainApi.Instance.SendRPC<LeagueEventDetailResponse>(req, onResult);
        }

        public void buyItem(int id, Action<RPCError, BuyItemResponse> onResult) {
            BuyItemRequest req = new BuyItemRequest { targetId = id };
            MainApi.Instance.SendRPC<BuyItemResponse>(req, (er, msg) => {
                if (er == null) {
                    if (msg.res) {
                        // On success the bought item id is added to the local owned list before
                        // the caller's callback runs.
                        UserDataManager.getMyUserData().ownedItems.Add(msg.targetId);
                    }
                }
                onResult(er, msg);
            });
        }

        public void useItem(int id, Action<RPCError, UseItemResponse> onResult) {
            UseItemRequest req = new UseItemRequest { targetId = id };
            MainApi.Instance.SendRPC<UseItemResponse>(req, onResult);
        }
    }
}
