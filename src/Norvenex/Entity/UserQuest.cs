/*
 * Quest model types. Each class is marked SetDefultIgnore and each field NotIgnore, with title and
 * text alone passing the CLIENT and CLUSTER tags. A base quest holds id, state, times and prize.
 * Number quests add a target count, a progress count, an action type and enums for how counts are
 * summed and compared.
 */
using RALVORIAStandalone.Core.ClientMessage;
using System;

namespace Norvenex.Entity
{
    [SetDefultIgnore()]
    public class Quest {

        /// <summary>
        /// Created comes first and is 0, so it is the state of a newly constructed Quest.
        /// </summary>
        public enum State {
            Created,
            Done,
            Collected
        }

        [NotIgnore()]
        public int id;

        [NotIgnore()]
        public State state;

        [NotIgnore()]
        public DateTime createAt;

        [NotIgnore()]
        public DateTime finishTime;

        [NotIgnore()]
        public int prize;

        [NotIgnore(SerilizingIgnoreTag.CLIENT, SerilizingIgnoreTag.CLUSTER)]
        public string title;

        [NotIgnore(SerilizingIgnoreTag.CLIENT, SerilizingIgnoreTag.CLUSTER)]
        public string text;
    }

    [SetDefultIgnore()]
    class NumberQuest : Quest {

        /// <summary>
        /// Values start at 1, so a default (zero) type matches no member; other stands apart at
        /// 1000.
        /// </summary>
        public enum Type {
            lader = 1,

            snake = 2,

            hited = 3,

            hit = 4,

            win = 5,

            token = 6,

            winWithotKill = 7,
            other = 1000

        }

        public enum SumType {
            InOnePlay = 1,
            AtAll = 2,
        }

        /// <summary>
        /// Starts at 1 as well, so an unset opType of 0 matches none of these.
        /// </summary>
        public enum OpType {
            atLeast = 1, eq = 2, atMost = 3,
        }


        [NotIgnore()]
        public int richToNumber;
        
        [NotIgnore()]
        public int colloctedNumber;
        
        [NotIgnore()]
        public Type type;

        [NotIgnore()]
        public int richToNumberInOnePlay;

        [NotIgnore()]
        public NumberQuest.SumType sumType;

        [NotIgnore()]
        public NumberQuest.OpType opType;
    }

    [SetDefultIgnore()]
    class NumberInOnePlayQuestDieSpecefic : NumberQuest {
        [NotIgnore()]
        public int dieNumber = 6;
    }

    [SetDefultIgnore()]
    class NumberInOnePlayQuestDieJoft : NumberQuest
    {
    }
}
