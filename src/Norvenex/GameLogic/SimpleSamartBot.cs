/*
 * A bot that rolls like SimpleBot but, when moving, picks the dice option whose destination, after
 * any snake or ladder, has the highest cell index. changeTurn schedules SimpleBot's RoleTask and
 * this class's MoveTask, whose run calls select on the bot.
 */
using Norvenex.Entity;
using UnityEngine;

namespace Norvenex.GameLogic
{
    class SimpleSamartBot : BotInterface
    {
        public class MoveTask : BotTask
        {
            public MoveTask(BotInterface _bot) : base(_bot)
            {
            }

            public override void run()
            {
                ((SimpleSamartBot)bot).select();
            }
        }

        /// <summary>
        /// Rolls at once, without the scheduled delay.
        /// </summary>
        public void tryRole()
        {
            inpuHandler.role();
        }
        private System.Random rnd = new System.Random();
        public void select()
        {

            // Fallback choice, used when no option reaches an index above 0, including when every
            // target cell is null.
            int select = rnd.Next(gameLogic.dices.Count);
            var targetCells = new GameLogic.Cell[gameLogic.dices.Count];
            for (int i = 0; i < gameLogic.dices.Count; i++)
            {
                targetCells[i] = gameLogic.dices[i].targetCellIndex;
            }
            int max_select = select;
            int max = 0;
            for (int i = 0; i < gameLogic.dices.Count; i++)
            {
                if(targetCells[i] != null)
                {
                    // A teleporter cell is judged by its endCell, so a snake head ranks by where
                    // it drops the piece. With targets 12 (a ladder to 30) and 15, max becomes 30
                    // and option 0 is chosen. If the end index does not beat max, the cell's own
                    // index is not considered.
                    if(targetCells[i].teleporter != null)
                    {
                        if (targetCells[i].teleporter.endCell.index > max)
                        {
                            max = targetCells[i].teleporter.endCell.index;
                            max_select = i;

                        }
                    }
                    else if (targetCells[i].index > max)
                    {
                        max = targetCells[i].index;
                        max_select = i;

                    }
                }
            }
            inpuHandler.move(max_select);
        }
        public override void changeTurn(GameLogic.ChangeTurnEvent e)
        {
            if (gameLogic.currentRole == myRole)
            {
                int rollDelay, moveDelay;
                // Same random delay ranges as SimpleBot.
                rollDelay = rnd.Next(500, 2000);
                moveDelay = rollDelay + rnd.Next(1500, 5000);
                inpuHandler.schachuleTask(new SimpleBot.RoleTask(this) { onRoomTime = gameLogic.GetTime() + rollDelay });
                inpuHandler.schachuleTask(new SimpleSamartBot.MoveTask(this) { onRoomTime = gameLogic.GetTime() + moveDelay });
            }


        }


    }
}
