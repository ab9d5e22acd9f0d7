/*
 * Collectible board tokens. When a piece enters, the token raises the player's token count,
 * reports a Collect event if a handler is attached, and asks the game to remove it by id. Its
 * State adds nothing, so saving keeps only id and cell.
 */
using UnityEngine;

namespace Norvenex.GameLogic
{
    public class TokenItem : BoardObject
    {
        public class Event : GameLogic.Event
        {
            public enum Type
            {
                Create, Remove, Collect
            }

            public Type type;
            public TokenItem token;
            public GameLogic.Piece collector;
            public GameLogic.Cell inCell;
            /// <summary>
            /// The collector's total after this collection. For example, a player holding 2 tokens
            /// gets 3 here.
            /// </summary>
            public int collecterTokens;
        }
        public class State : BoardObject.State
        {
        }

        public TokenItem(GameLogic core) : base(core)
        {

        }

        /// <summary>
        /// Collection is always counted and the token removed from the board; it is animated only
        /// while a view handler is attached.
        /// </summary>
        internal void onPieceEnter(GameLogic.Piece p)
        {
            p.player.tokens++;
            if (core.handler != null)
            {
                core.handler.addSingleAnimation(new Event
                {
                    token = this,
                    type = Event.Type.Collect,
                    inCell = currentCell,
                    collector = p,
                    collecterTokens = p.player.tokens
                });
            }
            // Removal happens after the event is built, so the event still refers to this token
            // and its currentCell.
            core.removeToken(id);
        }

        internal void setState(State ts)
        {
            base.setState(ts);
        }

        internal void getState(State state)
        {
            base.getState(state);
        }

        /// <summary>
        /// Builds a fresh State holding only the inherited id and cell index.
        /// </summary>
        internal State getState()
        {
            var state = new State();
            getState(state);
            return state;
        }

    }
}
