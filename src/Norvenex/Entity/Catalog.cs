/*
 * Holds the game's configuration catalog: starting money, ad settings, shop items, in-app
 * products, rooms and daily rewards. Shop entries carry only an itemId and look up their item in
 * BuyableItem.Manager on every access, so the filters below skip ids the local table lacks.
 * getBody serializes the whole catalog with Newtonsoft, while getDataBaseRow builds a narrower
 * object with hand-picked column names for storage.
 */
using System;   
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine;
using Norvenex.Entity;
using UnityEngine.EventSystems;
using Newtonsoft.Json.Linq;
using RALVORIA.Common;
using UnityEngine.SceneManagement;

namespace Norvenex.Entity
{
    public class Catalog
    {

        public enum FreeGemPackage
        {
            Instagram,Twitter,Telegram,Referal
        }
        public class BuyableItemOld
        {
            public BuyableItem.Type type;
            public int id;
            public int price;
        }
        public enum VideoAdProvider
        {
            None=0,
            UnityAds = 1,
            Tapsell = 2,
            Tapligh = 3,
            AdColony = 4,
            Test = 5
        }
        //items
        public long tutorialPrize = 100;
        public int availbeAddVideoCount = 5;
        public int offlineEntry = 50;
        public int prizeOfAddVideo = 100;
        public List<VideoAdProvider> videoAdProviders = new List<VideoAdProvider>();
        public List<BuyableItemR> buyableItems = new List<BuyableItemR>();
        public List<IAPProduct> products = new List<IAPProduct>();
        public List<RoomData> rooms = new List<RoomData>();
        public class RoomData{
            public int matchId;
            public string title;
            public string mapTittle;
            public bool availabe;
            public bool isSpecial;
            public Match match;
            public string minClientVersion;
            /// <summary>
            /// A value of zero or below disables the limit, and only minExp is read by isAvailabe.
            /// </summary>
            public int minExp = -1, maxExp = -1;
            /// <summary>
            /// Experience is counted as games played (win + lose). With minExp 10, win 3 and lose
            /// 4, the total 7 is below 10, so the room is refused and the message is filled with 3.
            /// </summary>
            public bool isAvailabe(MyClientUserData ud,out string err)
            {
                if(minExp > 0 && ud.win + ud.lose < minExp)
                {
                    err = Localize.Get("for this room you most achive {0} wins more", minExp - ud.win - ud.lose);
                    return false;
                }
                // err is set to null on success because an out parameter must be assigned on every
                // path.
                err = null;
                return true;                
            }
        }
        public class IAPProduct
        {
            public enum packageType
            {
                Small,Medium,Big,Huge,Special
            }
            public string id;
            public packageType packtype;
            public long realPrice,price;
            /// <summary>
            /// Nullable, so a missing discount is distinct from a zero percent discount.
            /// </summary>
            public long? discontPercentage;
            public long gem;
            public long realGem;
            public bool isSpecial;
            public bool isAvailable;
        }
        public class BuyableItemR
        {
            public int itemId;
            public int price;
            public int minLevel=-1;
            public int minShowLevel = -1;
            /// <summary>
            /// Looked up on every read rather than cached. The callers below guard against a null
            /// result.
            /// </summary>
            public BuyableItem item => BuyableItem.Manager.get(itemId);
        }
        public int? db_id;
        public string id;
        public string version;
        public int startingMony;
        public RoomData pwfRoom;
        public List<int> dailyRewards;
        public int gameToBonusGem;
        public int BonusGem;
        public Dictionary<FreeGemPackage,int> freeGemPackages;
        /// <summary>
        /// Serializes every public field and property through Newtonsoft's default contract,
        /// including the nested room, product and item lists and each BuyableItemR.item lookup.
        /// </summary>
        public JToken getBody()
        {
            return JToken.FromObject(this);
        }
        /// <summary>
        /// Returns -1 when the package has no configured prize, so callers can tell an absent prize
        /// from a prize of 0.
        /// </summary>
        public int GetFreePackagePrize(FreeGemPackage pack)
        {
            if (freeGemPackages.ContainsKey(pack)) return freeGemPackages[pack];
            return -1;

        }
        public List<BuyableItemR> getAvatarList()
        {
            // Entries whose itemId is not in the local table are skipped.
            return buyableItems.FindAll(x => x.item != null && x.item.btype == BuyableItem.Type.Avatar);
        }
        /// <summary>
        /// Matches on itemId alone, without checking that the entry is a chat package. Returns null
        /// when the list is null or no entry matches.
        /// </summary>
        public BuyableItemR GetChatPackById(int id)
        {
            if (buyableItems == null) return null;
            foreach (var entry in buyableItems)
            {
                if (entry.itemId == id) return entry;
            }
            return null;
        }
        /// <summary>
        /// Converts chat-package entries to BuyableItemOld, taking type and pid from the resolved
        /// item and the price from the catalog entry. Entries whose item is missing or of another
        /// type are skipped, and a null list yields an empty result.
        /// </summary>
        public List<BuyableItemOld> GetChatPackIds()
        {
            var ret = new List<BuyableItemOld>();
            if (buyableItems == null) return ret;
            foreach (var entry in buyableItems)
            {
                var item = BuyableItem.Manager.get(entry.itemId);
                if(item != null && item.btype == BuyableItem.Type.ChatPackage)
                {
                    ret.Add(
                        new BuyableItemOld() { type = item.btype, id = item.pid, price = entry.price }
                        );
                }

            }
            return ret;
        }
        internal bool oflineIfNetNotExist;

        /// <summary>
        /// Builds the stored form of the catalog with fixed column names, some in snake_case and
        /// some in camelCase. db_id, offlineEntry, freeGemPackages and oflineIfNetNotExist are not
        /// included.
        /// </summary>
        public  object getDataBaseRow()
        {
            return new {
                id = id,
                version = version,
                starting_money=startingMony,
                tutorial_prize=tutorialPrize,
                pwfRoom = pwfRoom,
                rooms = rooms,
                products = products,
                buyableItems = buyableItems,
                available_ad_count = availbeAddVideoCount,
                prize_of_add_video = prizeOfAddVideo,
                video_ad_providers = videoAdProviders,
                dailyRewards = dailyRewards,
                gameToBonusGem = gameToBonusGem,
                bonusGem = BonusGem,
               };

        }

    }
   
    
}
