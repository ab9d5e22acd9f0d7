// Stand-in for the game server's tutorial answer: TutorialPassdMessage stores the step the client reports as the
// player's tutorialState, so the next start goes to the menu.
using Norvenex.MetaMessage;

namespace StandInServer
{
    public static partial class Handlers
    {
        static void RegisterTutorial(GameServer server)
        {
            rpc<TutorialPassdMessage>(server, (s, req) =>
            {
                s.player.profile.tutorialState = req.tuturialStep;
                return new TutorialPassdMessageResult();
            });
        }
    }
}
