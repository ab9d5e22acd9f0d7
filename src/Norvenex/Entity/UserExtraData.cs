/*
 * Declares a reward with text and a type whose only value is Daily (1); its nested State has no
 * members.
 */
using RALVORIAStandalone.Core.ClientMessage;
using System;

namespace Norvenex.Entity
{
    class UserExtraData
    {
        public class Reward
        {
            public enum Type
            {
                Daily = 1,
            }
            public Type type;
            public string text;

            public class State
            {

            }
        }
    }
}
