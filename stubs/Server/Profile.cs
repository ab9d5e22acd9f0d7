// Stand-in for the game server's name change (RalbeZa.changeName): a name of 4 to 24 characters is kept in the
// player's profile and sent back in the result.
using Norvenex.MetaMessage;

namespace StandInServer
{
    public static partial class Handlers
    {
        static void RegisterProfile(GameServer server)
        {
            rpc<ChangeNameRequest>(server, (s, req) =>
            {
                var done = req.displayName != null && req.displayName.Length >= 4 && req.displayName.Length <= 24;
                if (done)
                    s.player.profile.displayName = req.displayName;
                return new ChangeNameResult { done = done, userId = s.userId, displayName = s.player.profile.displayName, msg = done ? "Name changed" : "Invalid name" };
            });
        }
    }
}
