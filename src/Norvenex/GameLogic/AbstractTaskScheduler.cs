/*
 * Single-method interface for anything that accepts an AbstractTask to schedule.
 */
namespace Norvenex.GameLogic
{
    public interface AbstractTaskScheduler
    {
        void schedule(AbstractTask task);
    }
}
