// Stand-in for the game server's news module: news, inbox emails and claims, and gift codes from news.json (times
// in minutes from the server's start). An item's version is its lastUpdate (at first its publish or send time), so
// a client's lastFetch tells what changed; claims collected and gift codes used are kept per player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using Norvenex.NewsModule.Messages;
using RALVORIAStandalone.Core.ClientMessage;

namespace StandInServer
{
    public class GiftCode
    {
        public string code;
        public string shortCode;
        public int gem;
        public DateTime start;
        public DateTime end;
        /// <summary>How many times the code can be used in all.</summary>
        public int uses;
        public int used;
    }

    public class NewsStore
    {
        public readonly List<News> news = new List<News>();
        public readonly List<UserEmailData.Email> emails = new List<UserEmailData.Email>();
        public readonly List<UserEmailData.ForClaim> claims = new List<UserEmailData.ForClaim>();
        public readonly List<GiftCode> giftCodes = new List<GiftCode>();

        public static NewsStore Load(string path)
        {
            var j = JObject.Parse(File.ReadAllText(path));
            var now = DateTime.UtcNow;
            var s = new NewsStore();
            foreach (var t in j["news"])
            {
                var n = (News)ClientSerilizer.deserilizerAll(t, typeof(News));
                n.publishDate = n.lastUpdate = now.AddMinutes((double)t["at"]);
                s.news.Add(n);
            }
            foreach (var t in j["emails"])
            {
                var e = (UserEmailData.Email)ClientSerilizer.deserilizerAll(t, typeof(UserEmailData.Email));
                e.ctime = e.lastUpdate = now.AddMinutes((double)t["at"]);
                s.emails.Add(e);
            }
            foreach (var t in j["claims"])
            {
                var c = (UserEmailData.ForClaim)ClientSerilizer.deserilizerAll(t, typeof(UserEmailData.ForClaim));
                c.ctime = c.lastUpdate = now.AddMinutes((double)t["at"]);
                s.claims.Add(c);
            }
            foreach (var t in j["giftCodes"])
                s.giftCodes.Add(new GiftCode
                {
                    code = (string)t["code"],
                    shortCode = (string)t["shortCode"],
                    gem = (int)t["gem"],
                    start = now.AddMinutes((double)t["start"]),
                    end = now.AddMinutes((double)t["end"]),
                    uses = (int)t["uses"],
                });
            return s;
        }

        /// <summary>A news item changed: its version becomes now.</summary>
        public void Update(int newsId) => news.Find(x => x.id == newsId).lastUpdate = DateTime.UtcNow;

        /// <summary>
        /// The id-to-version map of the items out by now, or null when none changed since lastFetch (the client
        /// keeps what it has); a full map lets the client drop what is gone.
        /// </summary>
        public static Dictionary<int, DateTime> versions<T>(IEnumerable<T> items, Func<T, int> id, Func<T, DateTime> at, Func<T, DateTime> version, DateTime lastFetch, DateTime now)
        {
            var listed = items.Where(x => at(x) <= now).ToList();
            return listed.Any(x => version(x) > lastFetch) ? listed.ToDictionary(id, version) : null;
        }
    }

    public partial class Player
    {
        public readonly HashSet<int> collectedClaims = new HashSet<int>();
        public readonly HashSet<string> usedGiftCodes = new HashSet<string>();
    }

    public partial class GameServer
    {
        public NewsStore news;
    }

    public static partial class Handlers
    {
        static void RegisterNews(GameServer server)
        {
            var store = server.news = NewsStore.Load(Path.Combine(AppContext.BaseDirectory, "news.json"));

            rpc<GetNewsRequest>(server, (s, req) =>
            {
                var t = DateTime.UtcNow;
                return new GetNewsResponse { lastFetch = t, news = NewsStore.versions(store.news, x => x.id, x => x.publishDate, x => x.lastUpdate, req.lastFetch, t) };
            });
            rpc<GetNewsListRequest>(server, (s, req) => new GetNewsListResponse { news = store.news.Where(x => req.ids.Contains(x.id)).ToList() });

            rpc<GetEmailRequest>(server, (s, req) =>
            {
                var t = DateTime.UtcNow;
                return new EmailListResponse
                {
                    lastFetch = t,
                    emails = NewsStore.versions(store.emails, x => x.id, x => x.ctime, x => x.lastUpdate, req.lastFetch, t),
                    claims = NewsStore.versions(store.claims, x => x.id, x => x.ctime, x => x.lastUpdate, req.lastFetch, t),
                };
            });
            rpc<GetEmailListRequest>(server, (s, req) => new GetEmailListResponse
            {
                emails = store.emails.Where(x => req.emailIds != null && req.emailIds.Contains(x.id)).ToList(),
                claims = store.claims.Where(x => req.claimIds != null && req.claimIds.Contains(x.id)).Select(x => new UserEmailData.ForClaim
                {
                    id = x.id, ctime = x.ctime, lastUpdate = x.lastUpdate, title = x.title, body = x.body, language = x.language,
                    claimType = x.claimType, gem = x.gem, collected = s.player.collectedClaims.Contains(x.id),
                }).ToList(),
            });

            // A claim is collected once; its gems go to the profile, which is pushed.
            rpc<UseClaimRequest>(server, (s, req) =>
            {
                var claim = store.claims.Find(x => x.id == req.claimId);
                if (claim == null || !s.player.collectedClaims.Add(claim.id))
                    return new UseClaimResponse { res = false, msg = claim == null ? "No such prize" : "Already collected", claimId = req.claimId };
                s.player.profile.gem += claim.gem;
                pushProfile(s);
                return new UseClaimResponse { res = true, msg = "", claimId = claim.id, addedGem = claim.gem };
            });

            // A gift code (by its code or short code) is checked against its time window, this player's uses and
            // its uses in all; each refusal has its own errorType.
            rpc<UseGitCardRequest>(server, (s, req) =>
            {
                var t = DateTime.UtcNow;
                var code = store.giftCodes.Find(x => req.giftCode != null ? x.code == req.giftCode : x.shortCode == req.giftShortCode);
                var res = new UseGitCardResponse { res = false, msg = "", giftCode = code?.code ?? req.giftCode };
                lock (store)
                {
                    if (code == null) res.errorType = UseGitCardResponse.ErrorType.NotExist;
                    else if (t < code.start) res.errorType = UseGitCardResponse.ErrorType.NotStarted;
                    else if (t > code.end) res.errorType = UseGitCardResponse.ErrorType.ExpiredForTime;
                    else if (s.player.usedGiftCodes.Contains(code.code)) res.errorType = UseGitCardResponse.ErrorType.UseBefor;
                    else if (code.used >= code.uses) res.errorType = UseGitCardResponse.ErrorType.ExpiredForUse;
                    else
                    {
                        code.used++;
                        s.player.usedGiftCodes.Add(code.code);
                        s.player.profile.gem += code.gem;
                        res.res = true;
                        res.addedGem = code.gem;
                    }
                }
                if (res.res)
                    pushProfile(s);
                return res;
            });
        }
    }
}
