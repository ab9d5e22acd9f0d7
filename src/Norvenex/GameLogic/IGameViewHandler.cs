/*
 * The set of notifications a game view or bot receives: game start, turn and role changes, dice
 * and move animations, warnings, kicks, game end, single events and debug triggers.
 */
using System.Collections.Generic;
using Norvenex.Entity;

namespace Norvenex.GameLogic
{
    public interface IGameViewHandler
    {
        void startGame(Match strtMsg);
        void changeTurn(GameLogic.ChangeTurnEvent e);
        void startRole();
        void animateDiceToValue(int teamIndex, GameLogic.DiceResult res);
        void animateMoves(int teamIndex, int dieIndex, List<GameLogic.Event> keyTargetCells = null);
        void changeWarnning(int role);
        void onKickPlayer(GameLogic.Player role);
        void onEndGame(GameLogic.EndGameData data);
        void addSingleAnimation(GameLogic.Event mevent);
        void addDebugTrigger(string text);
    }
}
