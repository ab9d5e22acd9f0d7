/*
 * Extends the basic player profile with the local user's gems, tutorial and ad-watch progress,
 * owned items, daily-reward schedule, used free gem packages and quests. A coin-change event sits
 * beside the inherited change event so gem displays can react separately. clone copies one
 * instance into another and fires both events so bound views refresh.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
namespace Norvenex.Entity
{
    public class MyClientUserData: UserDataEsencial
    {
        public class DailyClaclResult
        {
            public enum Type
            {
                NotNow=1,
                Never=2,
                Ok=3
            }
            public Type type;
            public int addedGem;
        }
        /// <summary>
        /// Defaults to the text "null", not a null reference.
        /// </summary>
        public string segmentId = "null";
        public long gem;
        public int tutorialState;
        public int videoWatchedCount;
        public DateTime nextVideoTime;
        public MySet<int> ownedItems = new MySet<int>();
        public DateTime lastVasSubscibeTime;
        public string lastVasSubscibeId;

        public int dailyRewardsCount=0;
        public DateTime lastDailyRewardTime;
        public DateTime nextDailytime;
        public int nextDailyPrize;
        public int nextRewardDay;
        public MySet<Catalog.FreeGemPackage> usedFreeGemPack = new MySet<Catalog.FreeGemPackage>();
        public long dataVersion;

        public MyList<Quest> quests = new MyList<Quest>();
        public delegate void CoinEventhandler(MyClientUserData sender, EventArgs args);

        public event CoinEventhandler coinChangeHandler;
        public Localize.Language language = Localize.Language.Persian;
        /// <summary>
        /// Fires only while animationActive is true. The handler is null-checked, and any exception
        /// it throws is swallowed.
        /// </summary>
        public void triggerCoinChange(EventArgs args = null)
        {
            try
            {
                if (animationActive)
                {
                    coinChangeHandler?.Invoke(this, args);
                }
            }
            catch { }
        }

        /// <summary>
        /// Gem is copied and the coin event fired before the remaining fields, so coin handlers see
        /// the new gem alongside the old values of the other fields. ownedItems, usedFreeGemPack
        /// and quests are assigned by reference, so dst and src then share those collections. The
        /// change event fires twice: once in the base clone and once at the end.
        /// </summary>
        public static void clone(MyClientUserData dst, MyClientUserData src)
        {
            UserDataEsencial.clone(dst, src);
            dst.gem = src.gem;
            dst.triggerCoinChange(null);


            dst.segmentId = src.segmentId;
            dst.tutorialState = src.tutorialState;
            dst.videoWatchedCount = src.videoWatchedCount;
            dst.nextVideoTime = src.nextVideoTime;
            dst.ownedItems = src.ownedItems;
            dst.lastVasSubscibeTime = src.lastVasSubscibeTime;
            dst.lastVasSubscibeId = src.lastVasSubscibeId;

            dst.dailyRewardsCount = src.dailyRewardsCount;
            dst.lastDailyRewardTime = src.lastDailyRewardTime;
            dst.nextDailyPrize = src.nextDailyPrize;
            dst.nextDailytime = src.nextDailytime;
            dst.nextRewardDay = src.nextRewardDay;
            dst.usedFreeGemPack = src.usedFreeGemPack;
            dst.quests = src.quests;
            dst.triggerChange(null);

        }
        /// <summary>
        /// Returns false when the set is null. MySet is backed by a list, so the lookup is a linear
        /// scan.
        /// </summary>
        public bool HasItem(int id)
        {
            if (ownedItems == null) return false;
            return ownedItems.Contains(id);
        }
        /// <summary>
        /// Returns false when the set is null, otherwise a linear Contains over the used packages.
        /// </summary>
        public bool IsFreePackageUsed(Catalog.FreeGemPackage id)
        {
            if (usedFreeGemPack == null) return false;
            return usedFreeGemPack.Contains(id);
        }

    }
}
