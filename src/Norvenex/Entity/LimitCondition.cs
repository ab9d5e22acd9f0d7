/*
 * A single threshold test on a user's win count, paired with an error text.
 */
using Norvenex.Entity;

namespace Norvenex.Entity
{
    public class LimitCondition
    {
        public enum Type { LowerThan=1,UperThan=2,equlThan=3}
        public Type type;
        public int paramtr;
        public string err;
        /// <summary>
        /// Compares only ud.win with paramtr. With paramtr 5, UperThan passes at 6 but not at 5,
        /// and EqulThan passes only at 5. Any other type value passes.
        /// </summary>
        public bool check(MyClientUserData ud)
        {
            if(type == Type.LowerThan)
            {
                return ud.win < paramtr;
            }
            if(type == Type.UperThan)
            {
                return ud.win > paramtr;
            }
            if(type == Type.equlThan)
            {
                return ud.win == paramtr;
            }
            return true;
        }
    }
}
