/*
 * Collects Unity log messages and explicit log calls as timestamped rows and uploads them as JSON
 * batches by HTTP POST. A persistent singleton, created on first access, listens to
 * Application.logMessageReceived while enabled and splits each stack trace into lines. Errors
 * logged through log, and Unity errors whose text contains "TEST", start a forced upload. SendData
 * otherwise waits for ten rows or thirty seconds after the oldest, and each batch carries at most
 * forty rows under a header with device model, logger id, run id and user id.
 */
using RALVORIA.Common;
using RALVORIA.PrivelixGameCenter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 出力をハンドリングしサーバーにあげます
/// </summary>
public class LogOutputHandler : MonoBehaviour
{
  public class StackData
  {
    public string[] data;
    public StackData(string stacktrace)
    {
      data = stacktrace.Split('\n');
    }
  }

  /// <summary>
  /// Records an object's type name and hash code, plus its JSON form when dump is true; a null
  /// object leaves every field at its default.
  /// </summary>
  public class ClassPtr
  {
    public string type;
    public int id;
    public JToken data;

    public ClassPtr(object thiz, bool dump = false)
    {
      if (thiz == null)
        return;
      type = thiz.GetType().Name;
      id = thiz.GetHashCode();
      if (dump)
      {
        data = JToken.FromObject(thiz);
      }
    }
  }

  public class Row
  {
    public long time;
    public LogType type;
    public StackData stackTrace;
    public string logtext;

    public string argsType;
    public object args;
    public ClassPtr thiz;
  }

  /// <summary>
  /// Per-install id kept in PlayerPrefs; runId is regenerated on every load.
  /// </summary>
  string Id;
  string runId;

  string userId;
  public string url;
  List<Row> data = new List<Row>();
  List<DataBlock> blocks = new List<DataBlock>();
  static public LogOutputHandler _Instance;
  /// <summary>
  /// First access creates a GameObject carrying the component, loads the ids and keeps it alive
  /// across scene loads.
  /// </summary>
  public static LogOutputHandler Instance
  {
    get
    {
      if (_Instance == null)
      {
        _Instance = new LogOutputHandler();
        _Instance = new GameObject("LogOutputHandler").AddComponent<LogOutputHandler>();
        _Instance.load();
        DontDestroyOnLoad(Instance.gameObject);
        Debug.Log("-----------------------------------------------------------------------------------");
      }

      return _Instance;
    }
  }

  public void load()
  {
    runId = "";
    System.Random random = new System.Random();
    // runId is 32 random decimal digits; on the first run it also becomes the stored loggerId, and
    // later runs keep the stored value.
    for (int i = 0; i < 32; i++)
    {
      runId += random.Next(10).ToString();
    }
    Id = PlayerPrefs.GetString("loggerId", runId);
    PlayerPrefs.SetString("loggerId", Id);
    userId = PlayerPrefs.GetString("Logger::userId");
  }
  #region SimpleLog

  /// <summary>
  /// Messages are captured only while the component is enabled.
  /// </summary>
  public void OnEnable()
  {
    Application.logMessageReceived += HandleLog;
  }
  public void OnDisable()
  {
    Application.logMessageReceived -= HandleLog;
  }

  public long getTime()
  {
    return Utils.ToTimeStampMilliseconds(DateTime.UtcNow);
  }

  public void HandleLog(string logString, string stackTrace, LogType type)
  {
    data.Add(new Row()
    {
      time = getTime(),
      type = type,
      stackTrace = new StackData(stackTrace),
      logtext = logString,
      thiz = null
    });
    // Only Error-type messages whose text contains "TEST" force an upload from here; other
    // messages wait for a later send.
    if (type == LogType.Error && logString.Contains("TEST"))
    {
      StartCoroutine(SendData(true));
    }
  }


  #endregion
  public IEnumerator SendData(bool force = false)
  {
    if (data.Count < 1)
    {
      yield break;
    }
    // With 5 rows and the oldest 20 s old nothing is sent; once the oldest is 30 s old the batch
    // goes.
    if (!force && data.Count < 10 && this.getTime() < data[0].time + 30 * 1000)
    {
      yield break;
    }
    List<Row> rest = new List<Row>();
    // With 55 rows, the first 40 are sent and the remaining 15 stay queued.
    if (data.Count > 40)
    {
      rest = data.GetRange(40, data.Count - 40);
      data = data.GetRange(0, 40);
    }
    userId = DravoliaAuthentication.cachedUserId;
    DataBlock block = new DataBlock();
    block.header.deviceData.model = SystemInfo.deviceModel;
    block.header.loggerId = Id;
    block.header.runId = runId;
    block.header.userId = userId;
    // The block takes the first 40 rows; the rest, and rows logged during the request, go to the
    // next batch.
    block.data = data;
    blocks.Add(block);
    data = rest;


    // url must be set beforehand; the block is dropped from blocks after the request finishes, and
    // the response is not read.
    using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
    {
      if (block != null)
      {
        request.uploadHandler = new UploadHandlerRaw(RALVORIA.Common.Utils.GetUTF8Bytes(JsonConvert.SerializeObject(block)));
        request.uploadHandler.contentType = "application/json";
      }


      request.SetRequestHeader("lang", "" + Localize.CurrentLanguage);
      request.downloadHandler = new DownloadHandlerBuffer();
      yield return request.SendWebRequest();
    }
    blocks.Remove(block);
  }

  public void log(LogType type, object thiz, StackData stackTrace, string logtext, object args)
  {
    data.Add(new Row()
    {
      time = getTime(),
      type = type,
      stackTrace = stackTrace,
      logtext = logtext,
      thiz = new ClassPtr(thiz),
      args = args
    });
    // Errors force an immediate upload of the queued rows.
    if (type == LogType.Error)
    {
      StartCoroutine(SendData(true));
    }
  }

  public void log(LogType type, object thiz, string stackTrace, string logtext, object args)
  {
    data.Add(new Row()
    {
      time = getTime(),
      type = type,

      stackTrace = new StackData(stackTrace),
      logtext = logtext,
      thiz = new ClassPtr(thiz),
      argsType = args?.GetType().FullName,
      args = args
    });
    if (type == LogType.Error)
    {
      StartCoroutine(SendData(true));
    }
  }

  public static void Log(LogType type, object thiz, StackData stackTrace, string logtext, object args)
  {
    Instance.log(type, thiz, stackTrace, logtext, args);
  }
  public static void Log(LogType type, object thiz, string stackTrace, string logtext, object args)
  {
    Instance.log(type, thiz, stackTrace, logtext, args);
  }
  /// <summary>
  /// Overwrites log.json in the persistent data path with the rows not yet uploaded.
  /// </summary>
  public void save()
  {
    var serializedObject = Newtonsoft.Json.JsonConvert.SerializeObject(data);
    var bytes = System.Text.Encoding.UTF8.GetBytes(serializedObject);
    System.IO.File.WriteAllBytes(Application.persistentDataPath + "/log.json", bytes);
  }

  /// <summary>
  /// JSON shape of one upload: a header plus the rows.
  /// </summary>
  private class DataBlock
  {
    public class DeviceData
    {
      public string model;
    }
    public class Header
    {
      public string loggerId;
      public string runId;
      public string userId;
      public DeviceData deviceData = new DeviceData();
    }
    public Header header = new Header();
    public List<Row> data = new List<Row>();
  }
}
