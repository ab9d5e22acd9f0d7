using System;
using UnityEngine;
using RALVORIA.Client;
using RALVORIA.Common;
using RALVORIA.PrivelixGameCenter;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RALVORIAStandalone.Core.ClientMessage;
using static RALVORIA.Client.Client;
using Norvenex.MetaMessage;


public class MainApi : MonoBehaviour {

    public Client client;
    
    public class InitializeData {
        public enum Status {
            Ready,
            Error,
            OldClientVersion,
        }
        public Status status;
        public String url;
    }
    public Action<ClientEventType> OnConnectionStatusChanged;
    public Action OnLogout;
    public Action<DirectMessageEventArgs> onDirectMesg;
    public Action<RoomErrorEventArgs> onRoomError;

    private Dictionary<Type, Action<BaseMsg>> directs = new Dictionary<Type, Action<BaseMsg>>();
    private Dictionary<Type, Action<RoomMsg>> roomMessags = new Dictionary<Type, Action<RoomMsg>>();
    private Dictionary<RoomErrorType, Action<RoomErrorEventArgs>> roomErros = new Dictionary<RoomErrorType, Action<RoomErrorEventArgs>>();

    public static DateTime CurrentUtc {
        get { 
            return DateTime.UtcNow + utcOffset;
        }
        protected set {
            utcOffset = value - DateTime.UtcNow;
        }
    }
    private static TimeSpan utcOffset = new TimeSpan (0);

    private static MainApi _Instance;
    public static MainApi Instance {
        get {
            if (_Instance == null) {
                var newObj = new GameObject("MainApi");
                _Instance = newObj.AddComponent<MainApi>();
                DontDestroyOnLoad(_Instance.gameObject);
                Debug.Log("-----------------------------------------------------------------------------------");
            }
            return _Instance;
        }
    }

    public virtual void Dispose()
    {
        Destroy(gameObject);
    }
    
    public static async void Initialize(String baseRalvoriaUrl, Action<Error, InitializeData> onResult)
    {
        Debug.Log(message: "uuid -> " + SystemInfo.deviceUniqueIdentifier);
#if UNITY_ANDROID
        Debug.Log(message: "dravolia uuid -> " + DravoliaAuthentication.GetUUID());
#endif
        if (_Instance != null) {
            _Instance.Dispose();
        }

        var urls = new List<String>(new String[]{
            baseRalvoriaUrl + "/extension/api-info",
            "https://api.gamecenter.example/static/misc/norvenex.json"
        });
        var idx = urls.IndexOf(Config.GetPref("ApiInfoUrl", urls[0]));
        if (idx < 0) idx = 0;

        Error ret = Error.CreateUnknownError();
        for (int i = 0; i < urls.Count; i++) {
            var baseUrl = urls[(i + idx) % urls.Count];
            var url = baseUrl + "?" + Utils.ToTimeStampMilliseconds(DateTime.UtcNow);
            var result = await RALVORIA.Common.Utils.SendRequestAsync<JObject>("GET", baseUrl, null);
            ret = result.Item1;
            var json = result.Item2;
            if (ret == null) {
                Config.SetPref("ApiInfoUrl", baseUrl);
                var handler = (String)json["handler"];
                if (new Version(Application.version) < new Version((String)json["minVersion"])) {
                    onResult(null, new InitializeData() {
                        status = InitializeData.Status.OldClientVersion,
                        url = url,
                    });
                    return;
                }
                var go = new GameObject("ApiConnector");
                var uri = new Uri(baseRalvoriaUrl);
                Config.Init(uri.Host + ":" + uri.Port, uri.Scheme == "https");

                _Instance = go.AddComponent<MainApi>();
                DontDestroyOnLoad(go);
                onResult(null, new InitializeData() { 
                    status = InitializeData.Status.Ready,
                    url = url,
                });
                return;
            }
        }
        onResult(ret, new InitializeData(){
            status = InitializeData.Status.Error
        });
    }

    public void onRoomMesg(RoomMsg message)
    {
        var type = message.GetType();
        if (roomMessags.ContainsKey(type))
        {
            Debug.Log("roomMessags  contain ["+type+"] ");
            roomMessags[type](message);
        }
        else
        {
            Debug.Log("roomMessags not contain ["+type+"] ");

        }
    }
    
    public void setup()
    {
         
        Instance.onDirectMesg = (DirectMessageEventArgs args) =>
        {
            Debug.Log("get DirectMessage " + args.body);
            var msg = args.body;
            if (directs.ContainsKey(msg.GetType()))
            {
                directs[msg.GetType()](msg);
            }
            else
            {
                 Debug.Log("miss DirectMessage not register route " + args.GetType());
            }
        };
        
        Instance.onRoomError = (RoomErrorEventArgs args) =>
        {
            var error = args.error;
            if (roomErros.ContainsKey(error))
            {
                roomErros[error](args);
            }
            
        };
    }

    public void Init()
    {
        connect();
        setup();
    }
    public void addToDirectHandler(Type type, Action<BaseMsg> action)
    {
        directs[type] = action;
    }
    
    public void addToRoomHandler(Type type, Action<RoomMsg> action)
    {
        roomMessags[type] = action;
    }
    
    public void addToRoomError(RoomErrorType error, Action<RoomErrorEventArgs> action)
    {
        roomErros[error] = action;
    }

    void connectionStatusChanged(ClientEventType type) {
        if (OnConnectionStatusChanged == null)
            Debug.Log(message: "OnConnectionStatusChanged==null");

        if(OnConnectionStatusChanged != null) OnConnectionStatusChanged(type);
    }

    public virtual void Logout(Action onResult)
    {
        DravoliaAuthentication.Logout();
        if (client != null) {
            client.Dispose();
            client = null;
        }
        if(onResult != null) onResult();
        
        if(OnLogout != null) OnLogout();
    }

    void connect() {
        if(client!=null){
             Debug.Log(message: "connect client != null");
             try
             {
                 client.Dispose();
             }
             catch (Exception e)
             {
                 
             }
        }
        client = new Client(userId: DravoliaAuthentication.cachedUserId, loginToken: DravoliaAuthentication.cachedLoginToken);
        client.allowParallelRPC = false;

        
        client.AddListener(type: ClientEventType.Connected, action: (ClientEventArgs args) => {
            Debug.Log(message: "Connected");
            connectionStatusChanged(ClientEventType.Connected);
        });
        client.AddListener(type: ClientEventType.Connecting, action: (ClientEventArgs args) => {
            Debug.Log(message: "Connecting");
            connectionStatusChanged(ClientEventType.Connecting);
        });
        client.AddListener(type: ClientEventType.DirectMessage, action: (ClientEventArgs args) => {
            var evt = (DirectMessageEventArgs)args;
            Debug.Log(message: "DirectMessage: " + JToken.FromObject(evt));
        });
        client.AddListener(type: ClientEventType.Disconnected, action: (ClientEventArgs args) => {
            Debug.Log(message: "Disconnected");
            connectionStatusChanged(ClientEventType.Disconnected);
        });
        client.AddListener(type: ClientEventType.RoomMessage, action: (ClientEventArgs args) => {
            Debug.Log("onRoomMessage: [" + args + "] "+ RALVORIA.Common.Utils.ToJson(args));
            var evt = (RoomMessageEventArgs)args;
            Debug.Log("onRoomMessage: [" + evt.message + "] " + RALVORIA.Common.Utils.ToJson(evt.message));
            onRoomMesg(evt.message);
        });
        client.AddListener(type: ClientEventType.RoomError, action: (ClientEventArgs args) => {
            var evt = (RoomErrorEventArgs)args;
            if(onRoomError != null) onRoomError(evt);
        });
        client.AddListener(type: ClientEventType.SessionStarted, action: (ClientEventArgs args) => {
            Debug.Log(message: "Session started, ready!");
            connectionStatusChanged(ClientEventType.SessionStarted);
        });

        client.AddListener(type: ClientEventType.StartingSession, action: (ClientEventArgs args) => {
            Debug.Log(message: "Starting session");
            connectionStatusChanged(ClientEventType.StartingSession);
        });

        client.AddListener(type: ClientEventType.ForceLogout, action: (ClientEventArgs args) => {
            Debug.Log(message: "Forced Logout");
            connectionStatusChanged(ClientEventType.ForceLogout);
            Destroy(gameObject);
            Logout(null);
        });

        client.AddListener(type: ClientEventType.DirectMessage, action: (ClientEventArgs args) => {
            DirectMessageEventArgs directArgs = (DirectMessageEventArgs)args;
            Debug.Log("get DirectMessage " + directArgs.GetType());
            if (onDirectMesg != null)
            {
                onDirectMesg(directArgs);
            }
        });
        Debug.Log("Mainapi connect go to connect client " + client.GetHashCode());
        Debug.Log(System.Environment.StackTrace);
        client.Connect(url: Config.wsUrl);
    }

    public virtual void SignUp(Action<Error, bool> onResult)
    {
        Debug.Log(message: "Has no account, signing up");
        DravoliaAuthentication.SignUp((err, password) => {
            Debug.Log("sign up response");
            if (err != null) {
                Debug.LogWarning(message:"" + err);
                
            } else {
                if (!string.IsNullOrEmpty(password))
                {
                    Debug.Log(message: "Sign up successful, userId: " + DravoliaAuthentication.cachedUserId);
                    connect();
                    
                }
                else
                {
                   Debug.Log("else of else");
                }
            }

            Debug.Log("end");
            onResult(err,!string.IsNullOrEmpty(password));
        });
    }
    
    public void SendRPC<T>(RPCMsg body, Action<RPCError, T> onResult) where T : RPCMsg {
        client.SendRPC(body, onResult);
    }

    public void SendRPC<T>(RPCMsg body, int timeout, Action<RPCError, T> onResult) where T : RPCMsg
    {
        client.SendRPC(body, timeout, onResult);
    }

    public DataContainer SendRoomMessage(string roomId, RoomMsg message, bool immediate = false)
    {
        return client.SendRoomMessage(roomId,message,immediate);
    }

    public void ForceClose()
    {
        if (client != null)
        {
            client.ForceClose();
        }
    }

    public void sendTimeSyncRequestMeta()
    {
        long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;
        TimeSyncRequestMeta request = new TimeSyncRequestMeta();
        request.client_time = now;

        this.SendRPC<TimeSyncResultMeta>(request,(RPCError er, TimeSyncResultMeta result) =>
        {
            if (er != null)
            {
                sendTimeSyncRequestMeta();
            }
            else
            {
                long clientSend = result.client_time;
                long serverSend = result.server_time;

                long afterReceiveResponse = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;

                long clientSide = (clientSend + afterReceiveResponse) / 2;
                long offsetServerAndClient = (serverSend - clientSide);
                utcOffset = TimeSpan.FromMilliseconds(offsetServerAndClient);
                Debug.Log("onAriveTimeSync :::::::::::::::::::::: " + offsetServerAndClient);
            }

        });
    }
}
