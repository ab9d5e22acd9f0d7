/*
 * Provider interfaces supplying game logic, per-role bots, dice and range values as int arrays,
 * and long time values.
 */
using Norvenex.Entity;

namespace Norvenex.GameLogic
{
    public interface LogicProvider
    {
        GameLogic getLogic();
        BotInterface getBot(int roleId);
    }

    public interface RandomProvider
    {
        int[] getTwoDie();
        int[] getOneDie();
        int[] getRandomRange();
    }

    public interface TimeProvider
    {
        long getTime();
        long getOfsset();
    }
}
