/*
 * Pairs an item id with its owning GameLogic; State holds a separate id.
 */
namespace Norvenex.GameLogic
{
	public class GameItem
	{
		public class State
		{
			public int id;
		}

		public int id;

		public GameLogic core;

		public GameItem(GameLogic core)
		{
			this.core = core;
		}
	}
}
