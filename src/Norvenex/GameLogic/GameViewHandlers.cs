/*
 * Two view-handler implementations. The simple one does nothing for every call. The multiplexer
 * repeats each call to every handler in its set. It catches and logs each handler's exception
 * through Unity, so one failing handler does not stop the others.
 */
using System.Collections.Generic;
using Norvenex.Entity;

namespace Norvenex.GameLogic
{
    /// <summary>
    /// Only addSingleAnimation, changeTurn and onEndGame are virtual, so a subclass can react to
    /// just those. Its other methods cannot be overridden.
    /// </summary>
    public class GameViewHandlerSimple : IGameViewHandler
    {
        public void addDebugTrigger(string text)
        {
        }

        public virtual void addSingleAnimation(GameLogic.Event mevent)
        {
        }

        public void animateDiceToValue(int teamIndex, GameLogic.DiceResult res)
        {
        }

        public void animateMoves(int teamIndex, int dieIndex, List<GameLogic.Event> keyTargetCells = null)
        {
        }

        public virtual void changeTurn(GameLogic.ChangeTurnEvent e)
        {
        }

        public void changeWarnning(int role)
        {
        }

        public virtual void onEndGame(GameLogic.EndGameData data)
        {
        }

        public void onKickPlayer(GameLogic.Player role)
        {
        }

        public void startGame(Match s)
        {
        }

        public void startRole()
        {
        }
    }

    public class GameViewHandlerMultipeler : IGameViewHandler
    {
        /// <summary>
        /// A HashSet, so adding the same handler twice registers it only once. Broadcast order
        /// follows the set's enumeration, not the order of registration.
        /// </summary>
        public HashSet<IGameViewHandler> list = new HashSet<IGameViewHandler>();

        public void Add(IGameViewHandler v)
        {
            // The return value of HashSet.Add is dropped, so a duplicate registration is silently
            // ignored.
            list.Add(v);
        }

        public void startGame(Match s)
        {
            // Handlers must not call Add while a broadcast is running. Changing the set
            // invalidates the enumerator, and that exception is thrown outside the per-handler
            // try, so it leaves the method and the remaining handlers are skipped.
            foreach (var v in list)
                try
                {
                    v.startGame(s);
                }
                catch (System.Exception exp)
                {
                    // The exception is logged and swallowed here, so the caller never sees that a
                    // handler failed.
                    UnityEngine.Debug.LogException(exp);
                }
        }

        public void changeTurn(GameLogic.ChangeTurnEvent e)
        {
            foreach (var v in list)
                try
                {
                    v.changeTurn(e);
                }
                catch (System.Exception exp)
                {
                    UnityEngine.Debug.LogException(exp);
                }
        }

        public void startRole()
        {
            foreach (var v in list)
                try
                {
                    v.startRole();
                }
                catch (System.Exception exp)
                {
                    UnityEngine.Debug.LogException(exp);
                }
        }

        /// <summary>
        /// The same DiceResult object goes to every handler. A handler that changes it affects the
        /// handlers after it.
        /// </summary>
        public void animateDiceToValue(int teamIndex, GameLogic.DiceResult res)
        {
            foreach (var v in list)
                try
                {
                    v.animateDiceToValue(teamIndex, res);
                }
                catch (System.Exception exp)
                {
                    UnityEngine.Debug.LogException(exp);
                }
        }

        public void animateMoves(int teamIndex, int dieIndex, List<GameLogic.Event> keyTargetCells = null)
        {
            // keyTargetCells is passed through as given, null included. It is one shared list for
            // all handlers, so a handler that edits it changes what later handlers see.
            foreach (var v in list)
                try
                {
                    v.animateMoves(teamIndex, dieIndex, keyTargetCells);
                }
                catch (System.Exception exp)
                {
                    UnityEngine.Debug.LogException(exp);
                }
        }


        public void changeWarnning(int role)
        {
            foreach (var v in list)
                try
                {
                    v.changeWarnning(role);
                }
                catch (System.Exception exp)
                {
                    UnityEngine.Debug.LogException(exp);
                }
        }

        public void onKickPlayer(GameLogic.Player role)
        {
            foreach (var v in list)
                try
                {
                    v.onKickPlayer(role);
                }
                catch (System.Exception exp)
                {
                    UnityEngine.Debug.LogException(exp);
                }
        }

        public void onEndGame(GameLogic.EndGameData data)
        {
            // End-of-game data is delivered to each handler even if an earlier one threw.
            foreach (var v in list)
                try
                {
                    v.onEndGame(data);
                }
                catch (System.Exception exp)
                {
                    UnityEngine.Debug.LogException(exp);
                }
        }


        public void addSingleAnimation(GameLogic.Event mevent)
        {
            // Every handler receives the same event instance, not a copy.
            foreach (var v in list)
                try
                {
                    v.addSingleAnimation(mevent);
                }
                catch (System.Exception exp)
                {
                    UnityEngine.Debug.LogException(exp);
                }
        }


        public void addDebugTrigger(string text)
        {
            foreach (var v in list)
                try
                {
                    v.addDebugTrigger(text);
                }
                catch (System.Exception exp)
                {
                    UnityEngine.Debug.LogException(exp);
                }
        }
    }
}
