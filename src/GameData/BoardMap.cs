/*
 * Loads snakes-and-ladders board layouts from JSON text assets in Resources and converts between
 * that text and BoardMap objects with Newtonsoft.Json. LoadString fetches the raw text and
 * LoadFromString deserializes it. Each MapItem links a start square to an end square.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace GameData
{
    [System.Serializable]
    public class BoardMap
    {
        public List<MapItem> items;
        public int texture;
        public int boardNum;

        /// <summary>
        /// Builds the resource path from the number: 5 gives "MapData/map5", while -2 selects
        /// "MapData/tutorial" instead. The text of the loaded TextAsset is returned.
        /// </summary>
        public static string LoadString(int name)
        {
            string mapName = "MapData/map" + name;
            if (name == -2)
                mapName = "MapData/tutorial";
            Debug.Log(mapName);
            var tAsset = Resources.Load(mapName)  as TextAsset;
            return tAsset.text;
        }

        public static BoardMap LoadFromString(string data)
        {
            return JsonConvert.DeserializeObject<BoardMap>(data);
        }

        public override string ToString()
        {
            return "[boardMaps]: " + JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }

    [System.Serializable]
    public class MapItem
    {
        public int itemType; // 0 => ladder, 1 => snake
        public int start;
        public int end;
        public int type;
        public int flip;
        /// <summary>
        /// True only for itemType 1, so 0 and any other value count as not a snake.
        /// </summary>
        public bool isSnake => itemType == 1;
        public override string ToString()
        {
            return "[MapItem]: " + JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
