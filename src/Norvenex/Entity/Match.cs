/*
 * Defines a match configuration (player counts, bots, fees, prize, map and dice options) plus a
 * static cache of matches keyed by id. Manager.loadAll fills the cache and globalDataVersion from
 * stored preferences, saveAll writes both back, and get reads the cache. loadAll must run before
 * get can return stored matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norvenex.Entity
{ 
    public class Match: BaseEntity
    {
        public const int PWF = 100, OFLINE=-1, TOTURIAL=-2;
        public enum TeamMode
        {
            Normal = 1, Coop = 2
        }
        public enum GameMode
        {
            Normal = 1, SingleDie = 2


        }
        public enum MapSkin
        {
            Jungle = 0, Beach =1, Ice=2, Lava=3,Vip=4,Classic=5,DesertDungeon=6
        }
        public int? id;
        public string title;
        public string mapTittle;
        public int mapId;
        public String name = "aa";
        public TeamMode teamMode = TeamMode.Normal;
        public GameMode gameMode = GameMode.Normal;

        public int maxUser = 4;
        public int minUser = 2;
        public int botRate = 10;
        public int maxTime = 30;
        public long enterFee;

        public long prize;
        public bool chatAvailabe;
        public bool chatStickerAvailabe;
        public bool botEnable = true;
        public MapSkin mapSkin;
        public bool anormalDice;
        public int tokens;
        public int minExp = -1,maxExp=-1;
        public MyList<int> dieRandomRange;
        public string minClientVersion;
        public GameData.BoardMap boardMap;
        public static string table_name = "matchs";
        public int getMapId()
        {
            return mapId;
        }
        /// <summary>
        /// Coop requires exactly four players, and every mode requires minUser of at least 2 and
        /// maxUser of at most 4. For example, Normal with minUser 2 and maxUser 3 passes, while
        /// Coop with the same values fails.
        /// </summary>
        public bool check()
        {
            if (teamMode == TeamMode.Coop)
            {
                if (minUser != 4 || maxUser != 4)
                    return false;
            }
            if (minUser < 2 || maxUser > 4)
                return false;
            return true;
        }
        public class Manager
        {
            /// <summary>
            /// Static and shared process-wide. loadAll replaces it wholesale when stored data
            /// exists.
            /// </summary>
            public static Dictionary<int, Match> data=new Dictionary<int,Match>();
            public static string globalDataVersion;
            /// <summary>
            /// Returns null for unknown ids instead of throwing.
            /// </summary>
            public static Match get(int base_id)
            {
                if (!data.ContainsKey(base_id))
                    return null;
                return data[base_id];
            }
            public static void loadAll()
            {
                Dictionary<int, Match> localData = RALVORIA.Common.Config.GetPref<Dictionary<int, Match>>("matchs", null);
                globalDataVersion = RALVORIA.Common.Config.GetPref<string>("globalDataVersion", null);
                // When nothing is stored, the current cache is kept unchanged, though
                // globalDataVersion has already been reassigned from preferences.
                if (localData == null) return;
                data = localData;
                MainApi.CurrentUtc.AddDays(-10);
            }
            /// <summary>
            /// Writes the version and the whole dictionary under the same keys that loadAll reads.
            /// </summary>
            public static void saveAll()
            {

                RALVORIA.Common.Config.SetPref("globalDataVersion", globalDataVersion);
                RALVORIA.Common.Config.SetPref("matchs", data);

            }
        }




    }
    
   
    
}
