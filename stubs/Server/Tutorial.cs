// Stand-in for the game server's tutorial answer: TutorialPassdMessage stores the step the client reports as the
// player's tutorialState, so the next start goes to the menu. The first pass (from state 0) pays the catalog's
// tutorialPrize, as the tutorial's end shows it won, and pushes the profile.
using Norvenex.MetaMessage;

namespace StandInServer
{
    public static partial class Handlers
    {
        static void RegisterTutorial(GameServer server)
        {
            rpc<TutorialPassdMessage>(server, (s, req) =>
            {
                var p = s.player.profile;
                if (p.tutorialState == 0)
                    p.gem += server.data.catalog.tutorialPrize;
                p.tutorialState = req.tuturialStep;
                pushProfile(s);
                return new TutorialPassdMessageResult();
            });
        }
    }
}
