/*
 * A bot that, on its own turn, schedules a roll and then a move through the input handler after
 * random delays, always moving with option index 0.
 */
using Norvenex.Entity;
using UnityEngine;
using UnityEngine.UI;

namespace Norvenex.GameLogic
{
    class SimpleBot : BotInterface
    {
        public class RoleTask : BotTask
        {
            public RoleTask(BotInterface _bot) : base(_bot)
            {
            }

            public override void run()
            {
                bot.inpuHandler.role();
            }
        }
        public class MoveTask : BotTask
        {
            public MoveTask(BotInterface _bot) : base(_bot)
            {
            }

            public override void run()
            {
                bot.inpuHandler.move(0 );
            }
        }

        public override void changeTurn(GameLogic.ChangeTurnEvent e)
        {
            if (gameLogic.currentRole == myRole)
            {
                int rollDelay, moveDelay;
                // Random.Next excludes the upper bound, so the roll comes 500 to 1999 GetTime
                // units after now and the move 1500 to 4999 after the roll. For example, draws of
                // 800 and 2000 put the move at now + 2800.
                rollDelay = rnd.Next(500,2000);
                moveDelay = rollDelay + rnd.Next(1500, 5000);
                inpuHandler.schachuleTask(new RoleTask(this) { onRoomTime = gameLogic.GetTime()+rollDelay});
                inpuHandler.schachuleTask(new MoveTask(this) { onRoomTime = gameLogic.GetTime() + moveDelay });

            }


        }
        /// <summary>
        /// Static, so all SimpleBot instances draw from one generator.
        /// </summary>
        public static System.Random rnd = new System.Random();

    }
}
