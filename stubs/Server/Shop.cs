// Stand-in for the game server's shop and free gems (items, store purchases, rewarded videos, social packages,
// referral codes), priced from the catalog.
using System;
using System.Collections.Generic;
using BazaarPlugin;
using Newtonsoft.Json.Linq;
using Norvenex.ClientServerCommonMetaLogic;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using static Norvenex.Entity.Catalog;

namespace StandInServer
{
    public partial class Player
    {
        /// <summary>Store tokens whose gems were already given.</summary>
        public readonly HashSet<string> creditedTokens = new HashSet<string>();
    }

    public static partial class Handlers
    {
        static void pushProfile(Session s) => _ = s.Send(new MyUserProfileResult { data = s.player.profile });

        static void RegisterShop(GameServer server)
        {
            var catalog = server.data.catalog;
            BuyableItem avatar(int id) => server.data.buyableItems.Find(x => x.id == id && x.btype == BuyableItem.Type.Avatar);

            // A bought avatar is worn, as the answer's targetId tells the client.
            rpc<BuyItemRequest>(server, (s, req) =>
            {
                var p = s.player.profile;
                var item = catalog.buyableItems.Find(x => x.itemId == req.targetId);
                var msg = item == null ? "Unknown item"
                    : p.HasItem(item.itemId) ? "You already own this item"
                    : p.level < item.minLevel ? "Your level is too low for this item"
                    : p.gem < item.price ? "Not enough gems" : null;
                if (msg != null)
                    return new BuyItemResponse { res = false, msg = msg, targetId = req.targetId, currentGem = p.gem };
                p.gem -= item.price;
                p.ownedItems.Add(item.itemId);
                p.avatarId = avatar(item.itemId)?.pid ?? p.avatarId;
                pushProfile(s);
                return new BuyItemResponse { res = true, targetId = item.itemId, currentGem = p.gem };
            });

            rpc<UseItemRequest>(server, (s, req) =>
            {
                var p = s.player.profile;
                var item = avatar(req.targetId);
                if (item == null || !p.HasItem(item.id))
                    return new UseItemResponse { res = false, msg = "You do not own this avatar", targetId = req.targetId };
                p.avatarId = item.pid;
                pushProfile(s);
                return new UseItemResponse { res = true, targetId = item.id };
            });

            // The day's count starts again at nextVideoTime.
            rpc<AddVideoSeenRequeset>(server, (s, req) =>
            {
                var p = s.player.profile;
                if (DateTime.UtcNow >= p.nextVideoTime)
                {
                    p.videoWatchedCount = 0;
                    p.nextVideoTime = DateTime.UtcNow.Date.AddDays(1);
                }
                if (p.videoWatchedCount >= catalog.availbeAddVideoCount)
                    return new AddVideoWatchedResult { res = false, msg = "No more videos today" };
                p.videoWatchedCount++;
                p.gem += catalog.prizeOfAddVideo;
                pushProfile(s);
                return new AddVideoWatchedResult { res = true, addedGem = catalog.prizeOfAddVideo };
            });

            // The referral prize goes only through a referral code.
            rpc<FreeGemPackUseRequest>(server, (s, req) =>
            {
                var p = s.player.profile;
                var prize = catalog.GetFreePackagePrize(req.option);
                var msg = prize < 0 || req.option == FreeGemPackage.Referal ? "Unknown package"
                    : p.IsFreePackageUsed(req.option) ? "You already got this package" : null;
                if (msg != null)
                    return new FreeGemPackUseResponse { res = false, msg = msg, option = req.option };
                p.usedFreeGemPack.Add(req.option);
                p.gem += prize;
                pushProfile(s);
                return new FreeGemPackUseResponse { res = true, option = req.option, gem = prize };
            });

            // A referral code is another player's id; both players get the prize (the owner's profile pushed), once per
            // player who enters a code.
            rpc<SetReferalCode>(server, (s, req) =>
            {
                var p = s.player.profile;
                var prize = catalog.GetFreePackagePrize(FreeGemPackage.Referal);
                var msg = p.IsFreePackageUsed(FreeGemPackage.Referal) ? "You already used a referral code"
                    : req.referalCode == s.userId || !server.accounts.Exists(req.referalCode) ? "Unknown referral code" : null;
                if (msg != null)
                    return new SetReferalResponse { res = false, msg = msg, referalCode = req.referalCode };
                p.usedFreeGemPack.Add(FreeGemPackage.Referal);
                p.gem += prize;
                pushProfile(s);
                var owner = server.GetPlayer(req.referalCode).profile;
                owner.gem += prize;
                server.Push(req.referalCode, new MyUserProfileResult { data = owner });
                return new SetReferalResponse { res = true, referalCode = req.referalCode, gem = prize };
            });

            rpc<IAPVerifyRequest>(server, (s, req) =>
            {
                var product = catalog.products.Find(x => x.id == req.sku);
                var res = new IAPVerifyResponse { sku = req.sku, Token = req.Token };
                lock (s.player.creditedTokens)
                {
                    if (product == null)
                        res.message = "Unknown product";
                    else if (s.player.creditedTokens.Contains(req.Token))
                        res.verified = res.allreadyConsumed = true;
                    else if (!paid(s.player, req))
                        res.message = "The purchase could not be verified";
                    else
                    {
                        s.player.creditedTokens.Add(req.Token);
                        res.addedCoin = new MetaLogic(catalog, s.player.profile).IAPAction(req.sku, req.Token);
                        res.verified = true;
                        pushProfile(s);
                    }
                }
                return res;
            });
        }

        /// <summary>
        /// Paid as the store that sold it records it: a Bazaar purchase of this sku with this player's payload. Other
        /// stores' tokens cannot be checked and are refused.
        /// </summary>
        static bool paid(Player p, IAPVerifyRequest req)
        {
            if (req.market == "bazaar")
                return BazaarIAB.owned.Exists(x => x.PurchaseToken == req.Token && x.ProductId == req.sku
                    && (string)JObject.Parse(x.DeveloperPayload)["userId"] == p.userId);
            return false;
        }
    }
}
