// Stand-in for the game server's shop and free gems (items, store purchases, rewarded videos, social packages,
// referral codes), priced from the catalog, and for the payment service's /v1/payment/* calls of
// ZarinpalIAPHandler. A payment stays Pending (never paid) unless a test sets it Valid.
using System;
using System.Collections.Generic;
using System.IO;
using BazaarPlugin;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norvenex.ClientServerCommonMetaLogic;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using static Norvenex.Entity.Catalog;
using static RALVORIA.PrivelixGameCenter.DravoliaPayment;

namespace StandInServer
{
    public partial class Player
    {
        /// <summary>The player's web payments, in the payment service.</summary>
        public readonly List<Payment> payments = new List<Payment>();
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
                    : req.referalCode == s.userId || !exists(server, req.referalCode) ? "Unknown referral code" : null;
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
                lock (s.player.payments)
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

        static bool exists(GameServer server, string userId)
        {
            try
            {
                server.accounts.GetProfile(userId, null);
                return true;
            }
            catch (AccountError)
            {
                return false;
            }
        }

        /// <summary>
        /// Paid as the store that sold it records it: a Bazaar purchase of this sku with this player's payload, or a
        /// paid web payment of this player. Other stores' tokens cannot be checked and are refused.
        /// </summary>
        static bool paid(Player p, IAPVerifyRequest req)
        {
            if (req.market == "bazaar")
                return BazaarIAB.owned.Exists(x => x.PurchaseToken == req.Token && x.ProductId == req.sku
                    && (string)JObject.Parse(x.DeveloperPayload)["userId"] == p.userId);
            if (req.market == "igcwebmarket")
                return p.payments.Exists(x => x.paymentId == req.Token && x.sku == req.sku && x.state == PaymentStatus.Valid);
            return false;
        }

        public static void MapPayments(WebApplication app, StandIn s)
        {
            payment(app, s, "get-pending-payments", (p, req) =>
                p.payments.FindAll(x => x.app == (string)req["app"] && (x.state == PaymentStatus.Pending || x.state == PaymentStatus.Valid)));
            payment(app, s, "request", (p, req) =>
            {
                var sku = (string)req["sku"];
                if (!s.game.data.catalog.products.Exists(x => x.id == sku))
                    throw new AccountError(404, "product-not-found", "Product not found");
                var id = Guid.NewGuid().ToString("N");
                var pay = new Payment { paymentId = id, paymentUrl = "https://gateway.example/pay/" + id, app = (string)req["appPackage"], sku = sku, token = Guid.NewGuid().ToString("N"), state = PaymentStatus.Pending };
                p.payments.Add(pay);
                return pay;
            });
            payment(app, s, "verify", (p, req) => findPayment(p, req));
            payment(app, s, "consume", (p, req) =>
            {
                var pay = findPayment(p, req);
                if (pay.state != PaymentStatus.Valid)
                    throw new AccountError(400, "not-paid", "Payment is not paid");
                pay.state = PaymentStatus.Consumed;
                return "OK";
            });
        }

        static Payment findPayment(Player p, JObject req) =>
            p.payments.Find(x => x.paymentId == (string)req["paymentId"]) ?? throw new AccountError(404, "payment-not-found", "Payment not found");

        /// <summary>POST /v1/payment/{name} of the player whose userId and loginToken it carries; an AccountError answers
        /// with its status and {code, detail, message}.</summary>
        static void payment(WebApplication app, StandIn s, string name, Func<Player, JObject, object> handler)
        {
            app.MapPost("/v1/payment/" + name, async ctx =>
            {
                var req = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                object body;
                try
                {
                    if (!s.accounts.CheckToken((string)req["userId"], (string)req["loginToken"]))
                        throw new AccountError(401, "invalid-token", "Invalid login token");
                    var p = s.game.GetPlayer((string)req["userId"]);
                    lock (p.payments)
                        body = handler(p, req);
                }
                catch (AccountError e)
                {
                    ctx.Response.StatusCode = e.status;
                    body = new { code = e.status, e.detail, message = e.Message };
                }
                ctx.Response.ContentType = "application/json";
                await ctx.Response.WriteAsync(JsonConvert.SerializeObject(body));
            });
        }
    }
}
