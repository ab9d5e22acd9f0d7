/*
 * Board items save and restore their position as an index into the board's main cells. getState
 * writes the id and the current cell's index, and setState looks that index up again. The
 * generator adds nothing to its base.
 */
using UnityEngine;

namespace Norvenex.GameLogic
{
    public class BoardObject : GameItem
    {
        public GameLogic.Cell currentCell;
        public class State : GameItem.State
        {
            public int cell_idx;
        }

        public BoardObject(GameLogic core) : base(core)
        {
        }

        internal void setState(State ts)
        {
            this.currentCell = core.board.mainCells[ts.cell_idx];
        }

        internal void getState(State state)
        {
            state.id = this.id;
            state.cell_idx = this.currentCell.index;
        }
    }

    
    public class BoardObjectGenerator : GameItem
    {
        public BoardObjectGenerator(GameLogic core) : base(core)
        {
        }
    }
}
