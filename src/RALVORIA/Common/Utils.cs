/*
 * Sends JSON HTTP requests through UnityWebRequest coroutines and adds small string, hashing and
 * validation helpers. SendAsyncRequest starts the SendRequest coroutine on one shared host that
 * survives scene loads. SendRequestAsync wraps that callback in a Task. Callers receive an Error
 * plus a T: on success Error is null, and on failure T is default.
 */
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System;
using UnityEngine;
using RALVORIA.Common;
using UnityEngine.Networking;

namespace RALVORIA.Common
{
    public static class Utils
    {

        /// <summary>
        /// Created on the first request and reused for every later one.
        /// </summary>
        private static MonoHost sharedMonoHost = null;

        public static void SendAsyncRequest<T>(string method, string url, object data, Action<Error, T> onResult) {
            if(sharedMonoHost == null) {
                sharedMonoHost = MonoHost.GetNew("RALVORIA.SharedMonoHost");
                sharedMonoHost.Init();
            }

            sharedMonoHost.StartCoroutine(
                SendRequest<T>(method, url, data, onResult)
            );
        }

        /// <summary>
        /// The Task is completed only through SetResult, so failures arrive in Item1 rather than as
        /// a faulted Task.
        /// </summary>
        public static Task<Tuple<Error, T>> SendRequestAsync<T>(string method, string url, object data) {
            TaskCompletionSource<Tuple<Error, T>> res = new TaskCompletionSource<Tuple<Error, T>>();
            SendAsyncRequest(method, url, data, (Error e, T r) => {
                res.SetResult(new Tuple<Error, T>(e, r));
            });
            return res.Task;
        }

        public static IEnumerator SendRequest<T>(string method, string url, object data, Action<Error, T> onResult) {
            using(var www = new UnityWebRequest(url, method)) {
                if(data != null) {
                    www.uploadHandler = new UploadHandlerRaw(JsonConvert.SerializeObject(data).GetUTF8Bytes());
                    www.uploadHandler.contentType = "application/json";
                }
                // The lang header carries the current language, and the timeout is in seconds.
                www.SetRequestHeader("lang", $"{Localize.CurrentLanguage}");
                www.downloadHandler = new DownloadHandlerBuffer();
                www.timeout = 30;
                Debug.Log("Sending Web request: " + method + " " + url + " " + JsonConvert.SerializeObject(data));
                yield return www.SendWebRequest();

                // Any status other than 200 is an error, so a 201 or 204 reply also takes this
                // branch.
                if(www.responseCode != 200) {
                    Error e = new Error() {
                        detail = "unknown-error",
                        message = "Unknown Error".Get()
                    };

                    // Fields present in the error body overwrite the defaults above. A body that
                    // is not JSON is only logged, and the defaults stay in place.
                    try {
                        Debug.LogWarning(www.downloadHandler.text);
                        JsonConvert.PopulateObject(www.downloadHandler.text, e);
                    }
                    catch(Exception expt) {
                        Debug.LogWarning(expt);
                    }

                    // This is set after populating, so the code always equals the HTTP status even
                    // if the body carried its own code.
                    e.code = (int)www.responseCode;

                    onResult(e, default(T));
                } else {
                    try {
                        Debug.Log("Web response: " + www.downloadHandler.text);
                        var jRes = JsonConvert.DeserializeObject<T>(www.downloadHandler.text);
                        // If the callback itself throws, it is called again with a
                        // callback-exception error.
                        try {
                            onResult(null, jRes);
                        } catch(Exception expt) {
                            Debug.LogError(expt);
                            onResult(new Error { code = -1, detail = "callback-exception", message = "Unexpected Error".Get() }, default(T));
                        }
                    }
                    catch(Exception e) {
                        // Reached when the body does not deserialize into T. The callback then
                        // gets an invalid-response error.
                        Debug.LogWarning(e);
                        onResult(new Error { code = -1, detail = "invalid-response", message = "Invalid Response".Get() }, default(T));
                    }
                }
            }
        }

        private static Regex emailRe = new Regex(@"^[a-zA-Z0-9_.+-]+@[a-zA-Z0-9-]+\.[a-zA-Z0-9-.]+$");

        public static bool IsEmailValid(string email) {
            return emailRe.IsMatch(email);
        }

        public static byte[] GetUTF8Bytes(this string str) {
            return Encoding.UTF8.GetBytes(str);
        }

        public static string GetUTF8String(this byte[] data) {
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Returns the 32-byte digest as Base64, a 44-character string ending in '='.
        /// </summary>
        public static string HashSHA256(this string str) {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(str.GetUTF8Bytes()));
        }

        public static string ToJson(this object obj) {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
