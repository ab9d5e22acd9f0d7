// Stand-in for the game server's data: the catalog and buyable items read from catalog.json, and each player's
// state (the MyClientUserData profile the server owns) kept in memory per userId.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Norvenex.Entity;
using RALVORIAStandalone.Core.ClientMessage;

namespace StandInServer
{
    public partial class GameData
    {
        public Catalog catalog;
        public List<BuyableItem> buyableItems;
        public string globalDataVersion;

        /// <summary>Read with the project's own serializer, as the wire carries it.</summary>
        public static GameData Load(string path)
        {
            var j = JObject.Parse(File.ReadAllText(path));
            return new GameData
            {
                catalog = (Catalog)ClientSerilizer.deserilizerAll(j["catalog"], typeof(Catalog)),
                buyableItems = (List<BuyableItem>)ClientSerilizer.deserilizerAll(j["buyableItems"], typeof(List<BuyableItem>)),
                globalDataVersion = (string)j["globalDataVersion"],
            };
        }
    }

    /// <summary>
    /// What the server keeps for one player; the files of the other areas (friends, meta, matches, news, shop) add their
    /// fields to this partial class.
    /// </summary>
    public partial class Player
    {
        public string userId;
        public MyClientUserData profile;

        /// <summary>
        /// A new player starts as a guest with the catalog's starting gems, the free items, and the first daily reward
        /// due now.
        /// </summary>
        public static Player Create(string userId, int number, GameData data, Settings settings)
        {
            var profile = new MyClientUserData
            {
                id = userId,
                displayName = "guest" + number,
                avatarId = 1,
                level = 1,
                xp = 0,
                gem = data.catalog.startingMony,
                tutorialState = settings.newPlayerTutorialState,
                segmentId = "default",
                nextDailytime = DateTime.UtcNow,
                nextRewardDay = 0,
                nextDailyPrize = data.catalog.dailyRewards.FirstOrDefault(),
                lastUpdateFromServer = DateTime.UtcNow,
            };
            foreach (var item in data.catalog.buyableItems.Where(x => x.price == 0))
                profile.ownedItems.Add(item.itemId);
            return new Player { userId = userId, profile = profile };
        }
    }
}
