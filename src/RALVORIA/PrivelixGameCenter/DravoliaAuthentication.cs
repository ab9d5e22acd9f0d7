/*
 * Client for a game-center account service. Its static methods POST request dictionaries to
 * baseUrl endpoints through Utils.SendRequest coroutines, which run on a lazily created component
 * that survives scene loads. The user id, login token and JWT are kept in Config prefs. Fetched
 * profiles are kept in LocalCache under "dravoliaProfile:" plus the user id, and are dropped after
 * calls that may change them. Flows that open an external page (Telegram linking, SSO recovery)
 * hold their follow-up step until OnApplicationPause reports that the app has resumed.
 */
using RALVORIA.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace RALVORIA.PrivelixGameCenter
{
    using Utils = RALVORIA.Common.Utils;
    public class DravoliaAuthentication : MonoBehaviour
    {

        /// <summary>
        /// Config adds its own "RALVORIA." prefix, so the stored key for userId is
        /// "RALVORIA.DRAVOLIA.Auth.userId".
        /// </summary>
        const string keyPrefix = "DRAVOLIA.Auth.";
        public const string baseUrl = "https://api.gamecenter.example/v1";
        private static string _gameKey;
        
        /// <summary>
        /// The device identifier goes through Utils.HashSHA256 before use. The sign-up, login and
        /// recovery calls send the result as "uuid".
        /// </summary>
        public static string GetUUID()
        {
            return Utils.HashSHA256(SystemInfo.deviceUniqueIdentifier);
        }

        /// <summary>
        /// Null actions are ignored. A queued action runs once on the next resume and is then
        /// discarded.
        /// </summary>
        public static void DoAfterUnpause(Action action)
        {
            if (action != null)
            {
                unpauseActions.Add(action);
            }
        }

        public static string GameKey
        {
            get
            {
                // Computed once from the last dot-separated part of the app identifier, so
                // "com.studio.puzzle" gives "puzzle".
                if (string.IsNullOrEmpty(_gameKey))
                {
                    var tokens = Application.identifier.Split('.');
                    _gameKey = tokens[tokens.Length - 1];
                }
                return _gameKey;
            }
        }

        static List<Action> unpauseActions = new List<Action>();

        private static DravoliaAuthentication _instance;

        private static DravoliaAuthentication instance
        {
            get
            {
                // Created on first use, so the first request spawns the object. DontDestroyOnLoad
                // keeps it, its coroutines and its pause callback alive across scene changes.
                if (_instance == null)
                {
                    _instance = new GameObject("RALVORIA.Auth").AddComponent<DravoliaAuthentication>();
                    DontDestroyOnLoad(_instance);
                }
                return _instance;
            }
        }

        public enum RecoveryMethod { Telegram, Email, UUID, Unverified };

        public class SignUpResponse
        {
            public string userId;
            public string password;
            public string loginToken;
            public bool newUser;
        }
        public class RecoveryUser
        {
            public string userId;
            public List<RecoveryOption> options;
            public List<RecoveryMethod> matched;
        }

        public class RecoveryOption
        {
            public RecoveryMethod method;
            public bool matched;
            public string displayData;
            public string displayField;
        }

        public class RecoveryResponse
        {
            public string userId;
            public string tempPass;
            public DateTime tempPassExpiration;
        }

        public class LinkEmailResponse
        {
            public long resendLimitExpiresInMS;
            public long tokenExpiresInMS;
        }

        /// <summary>
        /// Only Telegram uses the external-page flow of RequestSsoRecovery.
        /// </summary>
        public static bool IsSsoSupported(RecoveryMethod method)
        {
            return method == RecoveryMethod.Telegram;
        }

        public static bool IsLoggedIn
        {
            get
            {
                // Only checks that both credentials are stored locally; the server is not asked.
                return Config.HasPref(keyPrefix + "userId") && Config.HasPref(keyPrefix + "loginToken");
            }
        }

        public static void IsLoginVerified(Action<Error, bool> onResult)
        {
            DravoliaAuthentication.GetProfile((err, prof) =>
            {
                if (err != null)
                {
                    onResult.Invoke(err, false);
                    return;
                }
                // Verified only if the profile has an entry for this game's GameKey with verified
                // set; a missing entry gives false.
                var verified = prof.games.ContainsKey(DravoliaAuthentication.GameKey) && prof.games[DravoliaAuthentication.GameKey].verified;
                onResult.Invoke(null, verified);
            });
        }

        public static string cachedUserId
        {
            get
            {
                return Config.GetPref<string>(keyPrefix + "userId", null);
            }
            set
            {
                Config.SetPref(keyPrefix + "userId", value);
            }
        }

        public static string cachedLoginToken
        {
            get
            {
                return Config.GetPref<string>(keyPrefix + "loginToken", null);
            }
            set
            {
                Config.SetPref(keyPrefix + "loginToken", value);
            }
        }

        public static void Logout()
        {
            var req = new Dictionary<string, object>();
            // The request body copies the credentials before the prefs are removed below, so the
            // server call still carries them. It is sent only when logged in, and any error is
            // only logged.
            if (IsLoggedIn)
            {
                req.Add("userId", cachedUserId);
                req.Add("loginToken", cachedLoginToken);
                req.Add("game", GameKey);
                instance.StartCoroutine(Utils.SendRequest<string>("POST", baseUrl + "/auth/logout", req, (err, res) =>
                {
                    if (err != null)
                    {
                        Debug.LogWarning(err);
                    }
                }));
            }
            // Local credentials are cleared at once on every call, whether or not the logout
            // request has finished or succeeded.
            Config.RemovePref(keyPrefix + "userId");
            Config.RemovePref(keyPrefix + "loginToken");
            Config.RemovePref(keyPrefix + "jwt");
        }

        public static string JwtToken
        {
            get
            {
                return Config.GetPref<string>(keyPrefix + "jwt", null);
            }
            set
            {
                Config.SetPref(keyPrefix + "jwt", value);
            }
        }

        public static void SignUp(Action<Error, string> onResult)
        {
            var req = new Dictionary<string, object>();
            req.Add("uuid", GetUUID());
            req.Add("game", GameKey);
            instance.StartCoroutine(Utils.SendRequest<JObject>("POST", baseUrl + "/auth/sign-up", req, (err, resp) =>
            {
                if (err != null)
                {
                    onResult.Invoke(err, null);
                    return;
                }
                // The returned password goes to the caller and is not stored, unlike userId and
                // loginToken.
                Config.SetPref(keyPrefix + "userId", resp["userId"].ToObject<string>());
                Config.SetPref(keyPrefix + "loginToken", resp["loginToken"].ToObject<string>());
                onResult.Invoke(null, resp["password"].ToObject<string>());
            }));
        }

        public static void GetLoginToken(string userId, string password, Action<Error, string> onResult)
        {
            var req = new Dictionary<string, object>();
            req.Add("uuid", GetUUID());
            req.Add("userId", userId);
            req.Add("password", password);
            req.Add("game", GameKey);
            // Drops any cached profile for this user before the request, so the next GetProfile
            // fetches fresh data.
            LocalCache.Delete("dravoliaProfile:" + userId);
            instance.StartCoroutine(Utils.SendRequest<JObject>("POST", baseUrl + "/auth/get-login-token", req, (err, resp) =>
            {
                if (err != null)
                {
                    onResult.Invoke(err, null);
                    return;
                }
                Config.SetPref(keyPrefix + "userId", userId);
                Config.SetPref(keyPrefix + "loginToken", resp["loginToken"].ToObject<string>());
                // The callback receives newPassword when the server sends one, otherwise null.
                if (resp["newPassword"] != null)
                {
                    onResult.Invoke(null, resp["newPassword"].ToObject<string>());
                }
                else
                {
                    onResult.Invoke(null, null);
                }
            }));
        }

        public static void GetProfile(string userId, Action<Error, DravoliaProfile> onResult)
        {
            // On a cache hit the callback runs right away, before this method returns. On a miss
            // the profile is fetched and the callback runs later from the coroutine.
            var prof = LocalCache.Get<DravoliaProfile>("dravoliaProfile:" + userId, null);
            if (prof == null)
            {
                var req = new Dictionary<string, object>();
                req.Add("userId", userId);
                // The login token is attached only when asking for the signed-in user's own
                // profile.
                if (IsLoggedIn && cachedUserId == userId)
                {
                    req.Add("loginToken", cachedLoginToken);
                }
                instance.StartCoroutine(Utils.SendRequest<DravoliaProfile>("POST", baseUrl + "/auth/get-profile", req, (err, profile) =>
                {
                    if (err == null && profile != null)
                    {
                        // Only error-free, non-null results are cached: the signed-in user's
                        // profile for 7 days, anyone else's for 1 hour. The callback gets the
                        // outcome either way.
                        var cacheDuration = TimeSpan.FromHours(1);
                        if (userId == cachedUserId)
                        {
                            cacheDuration = TimeSpan.FromDays(7);
                        }
                        LocalCache.Put("dravoliaProfile:" + userId, profile, cacheDuration);
                    }
                    onResult.Invoke(err, profile);
                }));
            }
            else
            {
                onResult.Invoke(null, prof);
            }
        }

        /// <summary>
        /// Looks up the profile of the user in cachedUserId.
        /// </summary>
        public static void GetProfile(Action<Error, DravoliaProfile> onResult)
        {
            GetProfile(cachedUserId, onResult);
        }

        public static void LinkEmail(string email, bool useVerificationCode, Action<Error, LinkEmailResponse> onResult)
        {
            var req = new Dictionary<string, object>();
            req.Add("userId", cachedUserId);
            req.Add("loginToken", cachedLoginToken);
            req.Add("email", email);
            req.Add("useCode", useVerificationCode);
            instance.StartCoroutine(Utils.SendRequest<LinkEmailResponse>("POST", baseUrl + "/auth/link-email", req, (err, res) =>
            {
                // The cache entry is dropped whatever the outcome, so the next GetProfile
                // refetches.
                LocalCache.Delete("dravoliaProfile:" + cachedUserId);
                onResult.Invoke(err, res);
            }));
        }

        public static void LinkTelegram(Action<Error, bool> onResult)
        {
            var req = new Dictionary<string, object>();
            req.Add("userId", cachedUserId);
            req.Add("loginToken", cachedLoginToken);
            // The app identifier serves as the URL scheme the external page returns to.
            req.Add("callbackUrl", Application.identifier + "://telegram-callback");
            instance.StartCoroutine(Utils.SendRequest<JToken>("POST", baseUrl + "/auth/link-telegram", req, (err, res) =>
            {
                if (err != null)
                {
                    onResult.Invoke(err, false);
                    return;
                }
                // The server returns a page to open, and the linking result is only known after
                // the user comes back to the app.
                string url = (string)res["url"];
                Debug.Log("Openning " + url);
                Application.OpenURL(url);
                // On resume the cached profile is discarded and refetched, and the callback
                // reports its telegramLinked flag. Until then onResult is not called.
                DoAfterUnpause(() =>
                {
                    LocalCache.Delete("dravoliaProfile:" + cachedUserId);
                    DravoliaAuthentication.GetProfile((err2, prof) =>
                    {
                        if (err2 != null)
                        {
                            onResult.Invoke(err2, false);
                            return;
                        }
                        onResult.Invoke(null, prof.telegramLinked);
                    });
                });
            }));
        }

        public static void VerifyEmail(string verificationToken, Action<Error, bool> onResult)
        {
            var req = new Dictionary<string, object>();
            req.Add("userId", cachedUserId);
            req.Add("token", verificationToken);
            instance.StartCoroutine(Utils.SendRequest<string>("POST", baseUrl + "/auth/verify-email", req, (err, res) =>
            {
                LocalCache.Delete("dravoliaProfile:" + cachedUserId);
                // Success means the response body is exactly "OK"; anything else, including an
                // error, gives false.
                onResult.Invoke(err, res == "OK");
            }));
        }

        public static void CheckRecovery(string userId, string email, string telegramUsername, Action<Error, List<RecoveryUser>> onResult)
        {
            var req = new Dictionary<string, object>();
            req.Add("uuid", GetUUID());
            req.Add("userId", userId);
            req.Add("email", email);
            req.Add("game", GameKey);
            req.Add("telegramUsername", telegramUsername);
            // The server's list goes to onResult unchanged.
            instance.StartCoroutine(Utils.SendRequest<List<RecoveryUser>>("POST", baseUrl + "/auth/check-recovery", req, onResult));
        }

        public static void RequestRecovery(string userId, RecoveryMethod method, Action<Error, RecoveryResponse> onResult)
        {
            var req = new Dictionary<string, object>();
            req.Add("uuid", GetUUID());
            req.Add("userId", userId);
            // Enum names are sent in lower case, so RecoveryMethod.Email becomes "email".
            req.Add("method", method.ToString().ToLowerInvariant());
            req.Add("game", GameKey);
            instance.StartCoroutine(Utils.SendRequest<RecoveryResponse>("POST", baseUrl + "/auth/request-recovery", req, onResult));
        }

        /// <summary>
        /// Works in two steps. request-sso-login returns a page URL and an ssoToken. Once the app
        /// resumes, prepare-sso-login is called with that same token and method, and its
        /// RecoveryResponse goes straight to onResult.
        /// </summary>
        public static void RequestSsoRecovery(RecoveryMethod method, Action<Error, RecoveryResponse> onResult)
        {
            var req = new Dictionary<string, object>();
            req.Add("uuid", GetUUID());
            req.Add("callbackUrl", Application.identifier + "://sso-callback");
            req.Add("method", method.ToString().ToLowerInvariant());
            instance.StartCoroutine(Utils.SendRequest<JToken>("POST", baseUrl + "/auth/request-sso-login", req, (err, res) =>
            {
                if (err != null)
                {
                    onResult.Invoke(err, null);
                    return;
                }
                string url = (string)res["url"];
                string ssoToken = (string)res["ssoToken"];
                Debug.Log("Openning " + url);
                Application.OpenURL(url);
                DoAfterUnpause(() =>
                {
                    var req2 = new Dictionary<string, object>();
                    req2.Add("uuid", GetUUID());
                    req2.Add("method", method.ToString().ToLowerInvariant());
                    req2.Add("ssoToken", ssoToken);
                    instance.StartCoroutine(Utils.SendRequest<RecoveryResponse>("POST", baseUrl + "/auth/prepare-sso-login", req2, onResult));
                });
            }));
        }

        public static void RequestLegacyRecovery(string legacyToken, Action<Error, RecoveryResponse> onResult)
        {
            var req = new Dictionary<string, object>();
            req.Add("legacyToken", legacyToken);
            instance.StartCoroutine(Utils.SendRequest<RecoveryResponse>("POST", baseUrl + "/auth/request-legacy-recovery", req, onResult));
        }

        /// <summary>
        /// pause false means the app has returned to the foreground. The queued actions run in the
        /// order they were added, and the queue is then cleared.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                foreach (var action in unpauseActions)
                {
                    action.Invoke();
                }
                unpauseActions.Clear();
            }
        }
    }

    public class DravoliaGame
    {
        public bool verified;
    }

    public class DravoliaProfile
    {
        public DateTime createdAt;
        public DateTime updatedAt;
        public string userId;
        public string email;
        public string pendingEmail;
        public string uuid;
        public string telegramUsername;
        public bool telegramLinked;
        public bool guest;
        public Dictionary<string, DravoliaGame> games;

        public bool IsRecoverable()
        {
            // Recoverable when an email is set or Telegram is linked.
            return (!string.IsNullOrEmpty(email) || telegramLinked);
        }
    }
}
