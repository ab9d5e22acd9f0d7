// Stand-in for the game server's meta side: the daily reward from the catalog's week, the per-player quests
// (made by the project's UserQuestData.GenerateNumberdRandom and advanced by finished matches), the league and the
// leaderboards ranked from the players' results, and the events read from events.json (times in hours from the
// server's start).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Norvenex.Entity;
using Norvenex.GameLogic;
using Norvenex.MetaMessage;
using Norvenex.NewsModule.Messages;
using RALVORIAStandalone.Core.ClientMessage;
using static Norvenex.Entity.LeaderBoardData.HeaderData;

namespace StandInServer
{
    public partial class GameData
    {
        public LigEvent league;
        public List<EventGame> events = new List<EventGame>();
    }

    public partial class Player
    {
        public UserQuestData questData = new UserQuestData();
        /// <summary>The player's finished matches, as onMatchEnd was told them.</summary>
        public List<(DateTime time, bool won, string eventId, int tokens)> matches = new List<(DateTime, bool, string, int)>();
    }

    public static partial class Handlers
    {
        const int questCount = 3;

        /// <summary>
        /// The match code calls this for each player when a match ends: counts is the player's role in the master
        /// GameLogic's ParmCounter, tokens its end-game tokens, eventId the event the match was played for (or null).
        /// The quests still open advance; the leaderboards read the match from matches.
        /// </summary>
        public static void onMatchEnd(Player player, string eventId, ExtraParm counts, int tokens, bool won)
        {
            var now = DateTime.UtcNow;
            player.matches.Add((now, won, eventId, tokens));
            foreach (NumberQuest q in player.questData.quests)
            {
                if (q.state != Quest.State.Created || q.finishTime < now)
                    continue;
                var n = q.type switch
                {
                    NumberQuest.Type.lader => counts.lader,
                    NumberQuest.Type.snake => counts.snake,
                    NumberQuest.Type.hited => counts.takeHit,
                    NumberQuest.Type.hit => counts.kill,
                    NumberQuest.Type.win => won ? 1 : 0,
                    NumberQuest.Type.token => tokens,
                    NumberQuest.Type.winWithotKill => won && counts.kill == 0 ? 1 : 0,
                    _ => 0,
                };
                // An in-one-play quest counts the matches that reached its number.
                if (q.sumType == NumberQuest.SumType.InOnePlay)
                    n = n >= q.richToNumberInOnePlay ? 1 : 0;
                q.colloctedNumber = Math.Min(q.richToNumber, q.colloctedNumber + n);
                if (q.colloctedNumber == q.richToNumber)
                    q.state = Quest.State.Done;
            }
        }

        static long wins(Player p, DateTime from, DateTime to) => p.matches.Count(m => m.won && m.time >= from && m.time < to);

        static long unixSeconds(DateTime t) => (long)(t - DateTime.UnixEpoch).TotalSeconds;

        /// <summary>Every player ranked by score (1-based): the top ten, the rows around the asking player, its rank.</summary>
        static LeaderBoardData rank(GameServer server, Player me, Func<Player, long> score, LeaderBoardData.HeaderData header, long prizeEndTime, List<int> priz)
        {
            List<Player> all;
            lock (server.players)
                all = server.players.Values.Where(p => header.type != BoardType.Friends || p == me || me.friends.Contains(p.userId)).ToList();
            var rows = all.OrderByDescending(score).Select((p, i) => new LeaderBoardData.LeaderBoardRow
            {
                userId = p.userId,
                rank = i + 1,
                win = score(p),
                displayName = p.profile.displayName,
                avatarId = p.profile.avatarId,
            }).ToList();
            var mine = rows.First(r => r.userId == me.userId).rank;
            return new LeaderBoardData
            {
                headerData = header,
                yourRank = mine,
                bests = rows.Take(10).ToList(),
                nears = rows.Skip((int)mine - 3).Take(5).ToList(),
                prizeEndTime = prizeEndTime,
                priz = priz,
            };
        }

        static void RegisterMeta(GameServer server)
        {
            var data = server.data;
            var now = DateTime.UtcNow;
            var file = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(server.settings.catalogPath), "events.json")));
            object load(JToken j, Type type)
            {
                var o = ClientSerilizer.deserilizerAll(j, type);
                foreach (var t in (JObject)j["hoursFromNow"])
                    type.GetField(t.Key).SetValue(o, now.AddHours((double)t.Value));
                return o;
            }
            var league = data.league = (LigEvent)load(file["league"], typeof(LigEvent));
            data.events = file["events"].Select(j => (EventGame)load(j, typeof(EventGame))).ToList();

            // One claim a day, the catalog's week in turn; the next one is due at the start of the next day (UTC).
            rpc<DailyRewardRequst>(server, (s, req) =>
            {
                var p = s.player.profile;
                var week = data.catalog.dailyRewards;
                if (DateTime.UtcNow < p.nextDailytime)
                    return new DailyRewardResponse { res = new MyClientUserData.DailyClaclResult { type = MyClientUserData.DailyClaclResult.Type.NotNow } };
                var added = week[p.nextRewardDay];
                p.gem += added;
                p.dailyRewardsCount++;
                p.nextRewardDay = p.dailyRewardsCount % week.Count;
                p.nextDailyPrize = week[p.nextRewardDay];
                p.lastDailyRewardTime = DateTime.UtcNow;
                p.nextDailytime = DateTime.UtcNow.Date.AddDays(1);
                pushProfile(s);
                return new DailyRewardResponse { res = new MyClientUserData.DailyClaclResult { type = MyClientUserData.DailyClaclResult.Type.Ok, addedGem = added } };
            });

            // When every quest has run out of time a new set is made.
            rpc<GetQuestsRequest>(server, (s, req) =>
            {
                var d = s.player.questData;
                if (!d.quests.Any(q => q.finishTime > DateTime.UtcNow))
                {
                    d.quests.Clear();
                    for (int i = 0; i < questCount; i++)
                        d.quests.Add(UserQuestData.GenerateNumberdRandom(++d.questIdGen));
                }
                return new QuestsResponse { data = d.quests };
            });

            rpc<QuestClaim>(server, (s, req) =>
            {
                var q = s.player.questData.quests.FirstOrDefault(x => x.id == req.questId);
                if (q == null || q.state != Quest.State.Done)
                    return new QuestClaimResponse { res = false, msg = "This quest is not done", quest = q };
                q.state = Quest.State.Collected;
                s.player.profile.gem += q.prize;
                pushProfile(s);
                return new QuestClaimResponse { res = true, addedGem = q.prize, quest = q };
            });

            // The league ranks the wins between its start and its finish.
            Func<Player, long> leagueScore = p => wins(p, league.startDate, league.finishDate);
            LeaderBoardData leagueBoard(Player me) => rank(server, me, leagueScore,
                new LeaderBoardData.HeaderData { type = BoardType.League, parametr = league.id, propertyType = league.parm, endTime = league.finishDate },
                unixSeconds(league.finishDate), league.prizes);

            rpc<LeagueEventRequest>(server, (s, req) => new LeagueEventResponse
            {
                id = league.id,
                score = (int)leagueScore(s.player),
                rank = (int)leagueBoard(s.player).yourRank,
                endTime = league.finishDate,
                expiryTime = league.expiryDate,
                leagueWinerStar = league.winerStar,
                leagueLoserStar = league.loserStar,
            });

            rpc<LeagueEventDetailRequest>(server, (s, req) => new LeagueEventDetailResponse { title = league.title, des = league.description, data = leagueBoard(s.player) });

            // An event board ranks the event's results (wins or tokens); the others the wins of the day, week (from
            // Saturday), month or all time.
            rpc<LeaderBoardRequest>(server, (s, req) =>
            {
                var h = req.data;
                if (h.type == BoardType.Event)
                {
                    var e = data.events.First(x => x.id == h.parametr);
                    h.propertyType = e.propertyType;
                    h.endTime = e.finishDate;
                    Func<Player, long> result = p => p.matches.Where(m => m.eventId == e.id)
                        .Sum(m => e.propertyType == PropertyType.Token ? m.tokens : m.won ? 1 : 0);
                    return new LeaderBoardResult { data = rank(server, s.player, result, h, unixSeconds(e.finishDate), e.prizes) };
                }
                var today = DateTime.UtcNow.Date;
                var week = today.AddDays(-(((int)today.DayOfWeek + 1) % 7));
                var month = today.AddDays(1 - today.Day);
                var (from, to) = h.type switch
                {
                    BoardType.Daily => (today, today.AddDays(1)),
                    BoardType.Weekly => (week, week.AddDays(7)),
                    BoardType.Monthly => (month, month.AddMonths(1)),
                    _ => (DateTime.MinValue, DateTime.MaxValue),
                };
                h.endTime = to;
                return new LeaderBoardResult { data = rank(server, s.player, p => wins(p, from, to), h, to == DateTime.MaxValue ? 0 : unixSeconds(to), null) };
            });

            rpc<EventRoomRequest>(server, (s, req) => new EventRoomResult { events = data.events });
        }
    }
}
