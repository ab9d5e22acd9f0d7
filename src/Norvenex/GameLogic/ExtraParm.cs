/*
 * Per-player game statistics. ParmCounter receives game events and tallies snakes taken, ladders
 * climbed, kills and hits received into one ExtraParm for each player role.
 */
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;

namespace Norvenex.GameLogic
{
    public class ExtraParm : SerilizableObject
    {
        public int snake;
        public int lader;
        public int kill;
        public int takeHit;
    }
    public class ParmCounter : GameViewHandlerSimple
    {
        /// <summary>
        /// Four slots indexed by player role, so roles must be 0 to 3. A larger role throws
        /// IndexOutOfRangeException.
        /// </summary>
        public ExtraParm[] data = new ExtraParm[] { new ExtraParm(),new ExtraParm(),new ExtraParm(),new ExtraParm()};
        public override void addSingleAnimation(GameLogic.Event mevent)
        {
            // Events that are not piece events are ignored.
            var e = mevent as GameLogic.Piece.Event;
            if (e == null) return;
            if(e.type == GameLogic.Piece.Event.Type.jumpWithSnake)
            {
                data[e.target.player.role].snake++;

            }
            if(e.type == GameLogic.Piece.Event.Type.jumpWithLader)
            {
                data[e.target.player.role].lader++;

            }
            // A hit credits two players. If a piece of role 1 hits a piece of role 2, data[1].kill
            // and data[2].takeHit each rise by 1.
            if(e.type == GameLogic.Piece.Event.Type.takeHit)
            {
                data[e.hitterPiece.player.role].kill++;
                data[e.target.player.role].takeHit++;
            }
        }
    }

}
