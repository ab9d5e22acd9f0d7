/*
 * Values start at 1, so an enum's default of 0 matches no member.
 */
using Norvenex.Entity;

namespace Norvenex.PWF.Messages
{
    public enum PwfMatchProccessState
    {
        NotExist = 1,
        Pending = 2,
        Ended = 3
    }
}
