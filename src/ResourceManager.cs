/*
 * Loads avatar, map skin and emoji sprites and chat phrase lists from Unity Resources. Each
 * category has its own id-to-path table, read on first use from the "items" text asset. Each
 * loader falls back to the path under id 0 when the requested id has no entry.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceManager
{
    static ResourcePaths _resourcePaths;

    /// <summary>
    /// Tries the requested id first, then key 0 as the shared default, and returns null only when
    /// neither key exists.
    /// </summary>
    static GameObject loadPrefab(int id, Dictionary<int, String> pathDct) {
        if (pathDct.ContainsKey(id))
            return Resources.Load<GameObject>(pathDct[id]);
        if (pathDct.ContainsKey(0))
            return Resources.Load<GameObject>(pathDct[0]);
        return null;
    }
    static Sprite loadSprite(int id, Dictionary<int, String> pathDct) {
        if (pathDct.ContainsKey(id))
            return Resources.Load<Sprite>(pathDct[id]);
        if (pathDct.ContainsKey(0))
            return Resources.Load<Sprite>(pathDct[0]);
        return null;
    }
    /// <summary>
    /// When neither key exists it returns an empty string instead of null, so LoadChatPackage
    /// yields an empty list.
    /// </summary>
    static String loadText(int id, Dictionary<int, String> pathDct) {
        if (pathDct.ContainsKey(id))
            return Resources.Load<TextAsset>(pathDct[id]).text;
        if (pathDct.ContainsKey(0))
            return Resources.Load<TextAsset>(pathDct[0]).text;
        return "";
    }

    public static Sprite LoadAvatar(int id)
    {
        return loadSprite(id, resourcePaths.Avatar);
    }

    public static Sprite LoadMapSkin(int id)
    {
        return loadSprite(id, resourcePaths.MapSkin);
    }

    public static Sprite LoadEmoji(int id)
    {
        return loadSprite(id, resourcePaths.Emoji);
    }

    public static List<String> LoadChatPackage(int id)
    {
        // Trimming removes the '\r' left by CRLF text, and blank lines are dropped, so
        // "hi\r\n\r\nbye" gives ["hi", "bye"].
        var lines = loadText(id, resourcePaths.ChatPackages).Split('\n');
        var ret = new List<String>();
        foreach (var line in lines)
        {
            var l = line.Trim();
            if (String.IsNullOrEmpty(l))
                continue;
            ret.Add(l);
        }

        return ret;
    }

    [Serializable]
    public class ResourcePaths
    {
        public Dictionary<int, String> Avatar = new Dictionary<int, String>();
        public Dictionary<int, String> ChatPackages = new Dictionary<int, String>();
        public Dictionary<int, String> MapSkin = new Dictionary<int, String>();
        public Dictionary<int, String> Emoji = new Dictionary<int, String>();
    }
    /// <summary>
    /// Deserialized once and cached in _resourcePaths; the JSON object keys must parse as ints to
    /// fill these dictionaries.
    /// </summary>
    static ResourcePaths resourcePaths {
        get {
            if (_resourcePaths == null)
                _resourcePaths = JsonConvert.DeserializeObject<ResourcePaths>(Resources.Load<TextAsset>("items").text);
            return _resourcePaths;
        }
    } 
}
