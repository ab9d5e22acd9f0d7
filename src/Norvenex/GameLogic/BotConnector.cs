/*
 * Bot adapter that implements the view-handler interface but ignores most notifications. It
 * forwards turn changes to the bot and hands tasks to the scheduler. role and move act only when
 * myRole equals the game's current role. The local connector rolls and moves directly on
 * gameLogic. The remote one sends the same requests through its terminal instead.
 */
using System.Collections.Generic;
using Norvenex.Entity;
using Newtonsoft.Json.Linq;

namespace Norvenex.GameLogic
{
    public class BotConnector : IGameViewHandler
    {
        public BotInterface bot;
        public GameLogic gameLogic;
        public int myRole;
        public AbstractTaskScheduler taskScheduler;



        public void onKickPlayer(GameLogic.Player role)
        {
        }

        public void addDebugTrigger(string text)
        {
        }

        public void addSingleAnimation(GameLogic.Event mevent)
        {
        }

        public virtual void animateDiceToValue(int teamIndex, GameLogic.DiceResult res)
        {
        }

        public void animateMoves(int teamIndex, int dieIndex, List<GameLogic.Event> keyTargetCells = null)
        {
        }

        public void schachuleTask(AbstractTask task)
        {
            taskScheduler.schedule(task);
        }


        public void OnScheduledTask(string name, JToken data)
        {
        }

        public void changeTurn(GameLogic.ChangeTurnEvent e)
        {
            bot.changeTurn(e);
        }

        public void changeWarnning(int role)
        {
        }

        public void onEndGame(GameLogic.EndGameData data)
        {
        }
        public void startGame(Match strMs)
        {
        }

        public void startRole()
        {
        }

        public virtual void role()
        {
            if (myRole != gameLogic.currentRole) return;
            // The roll is stamped with the game's current time and applied at once.
            var res = gameLogic.RollTheDie(gameLogic.GetTime());
            gameLogic.useRoleOfTheDie(res);
        }

        /// <summary>
        /// Makes four MovePiece calls that alternate between idx and 1 - idx, so idx is expected to
        /// be 0 or 1. For example, idx 1 gives calls with 1, 0, 1, 0.
        /// </summary>
        public virtual void move(int idx)
        {
            if (myRole != gameLogic.currentRole) return;
            gameLogic.MovePiece(myRole, idx);
            gameLogic.MovePiece(myRole, 1 - idx);
            gameLogic.MovePiece(myRole, idx);
            gameLogic.MovePiece(myRole, 1 - idx);
        }
    }

    public class BotRemoteConnector : BotConnector
    {
        public AbstractGameTerminal terminal;

        /// <summary>
        /// Declared virtual rather than override, so it hides the base method. A call through a
        /// BotConnector reference runs the base version, and only a call through a
        /// BotRemoteConnector reference runs this one.
        /// </summary>
        public virtual void animateDiceToValue(int teamIndex, GameLogic.DiceResult res)
        {
        }

        /// <summary>
        /// Only asks the terminal to roll. Nothing is rolled or applied locally here.
        /// </summary>
        public override void role()
        {
            if (myRole != gameLogic.currentRole) return;
            terminal.RollTheDie();
        }

        public override void move(int idx)
        {
            if (myRole != gameLogic.currentRole) return;
            terminal.MovePiece(idx);
        }
    }
}
