/*
 * Base for a bot bound to one role of a game, with a task type that ties scheduled work to that
 * bot. BotTask dumps its bot's role as roleId.
 */
using System.Collections.Generic;

namespace Norvenex.GameLogic
{
    public abstract class BotInterface
    {
        public class BotTask : AbstractTask
        {
            internal BotInterface bot;

            public BotTask(BotInterface bot)
            {
                this.bot = bot;
            }

            public override Dictionary<string, object> onDump()
            {
                var res = base.onDump();
                res["roleId"] = bot.myRole;
                return res;
            }

            public override void onRestor(Dictionary<string, object> data)
            {
                // On restore, the caller must put the owning LogicProvider under "room". roleId is
                // the value onDump wrote, and it is used to look the bot up again.
                var r = (LogicProvider)data["room"];
                var myRole = (int)data["roleId"];
                bot = r.getBot(myRole);
            }
        }

        public int myRole;
        public GameLogic gameLogic;
        public BotConnector inpuHandler;

        public virtual void changeTurn(GameLogic.ChangeTurnEvent e)
        {
        }
    }
}
