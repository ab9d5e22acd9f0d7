// The stand-in server's answers, one handler per request type, each computed from the request and the player's
// state. The handlers of each area (news, meta, shop, profile, tutorial, friends, matches) are added by Register.
using System;
using Norvenex.MetaMessage;
using RALVORIAStandalone.Core.ClientMessage;

namespace StandInServer
{
    public static partial class Handlers
    {
        static void rpc<T>(GameServer server, Func<Session, T, RPCMsg> handler) where T : RPCMsg
        {
            server.rpcHandlers[typeof(T)] = (s, req) => handler(s, (T)req);
        }

        static long now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static void Register(GameServer server)
        {
            var data = server.data;

            // The catalog and the item table go only to a client whose copies differ; the segment the client
            // suggests becomes the player's.
            rpc<InitMessageRequest>(server, (s, req) =>
            {
                var profile = s.player.profile;
                if (!string.IsNullOrEmpty(req.fireBaseSegmentSuggestion))
                    profile.segmentId = req.fireBaseSegmentSuggestion;
                var catalogCurrent = req.catalogId == data.catalog.id && req.catalogVersion == data.catalog.version;
                var itemsCurrent = req.globalDataVersion == data.globalDataVersion;
                return new InitMessageResult
                {
                    catalog = catalogCurrent ? null : data.catalog,
                    buyableItems = itemsCurrent ? null : data.buyableItems,
                    globalDataVersion = data.globalDataVersion,
                    profile = profile,
                };
            });

            rpc<TimeSyncRequestMeta>(server, (s, req) => new TimeSyncResultMeta { client_time = req.client_time, server_time = now() });
            RegisterNews(server);
            RegisterMeta(server);
            RegisterShop(server);
            RegisterProfile(server);
            RegisterTutorial(server);
            RegisterFriends(server);
            RegisterMatch(server);
        }
    }
}
