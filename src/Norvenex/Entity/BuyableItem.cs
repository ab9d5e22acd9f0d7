/*
 * Defines a purchasable item with value equality on btype and pid, and a static Manager that keeps
 * items in an int-keyed dictionary stored through Config prefs alongside a version string. get
 * sees only what loadAll or other code has placed in data, and saveAll writes both prefs back.
 */
using System.Collections.Generic;
using Norvenex;
using RALVORIA.Common;
using Norvenex.Entity;
using UnityEngine;

namespace Norvenex.Entity
{
    public class BuyableItem
    {
        public static string db_name = "buyable_item";

        public enum Type
        {
            Avatar = 1,
            ChatPackage = 2,
        }
    
        public Type btype;
        public int pid;
        public int id;

        public override bool Equals(object obj) => Equals(obj as BuyableItem);


        public bool Equals(BuyableItem p)
        {
            if (p is null) return false;
            if (ReferenceEquals(this, p)) return true;
            // id is ignored, so items that differ only in id compare equal.
            return btype == p.btype && pid == p.pid;
        }

        /// <summary>
        /// Example: ChatPackage (2) with pid 15 hashes to 2*10000+15 = 20015, built from the same
        /// fields as Equals.
        /// </summary>
        public override int GetHashCode() => ((int) btype * 10000) + pid;
        public static bool operator ==(BuyableItem lhs, BuyableItem rhs) {
            if (lhs is null) {
                if (rhs is null) {
                    return true;
                }
                return false;
            }
            return lhs.Equals(rhs);
        }
        public static bool operator !=(BuyableItem lhs, BuyableItem rhs) => !(lhs == rhs);

        public class Manager
        {
            public static Dictionary<int, BuyableItem> data = new Dictionary<int, BuyableItem>();
            public static string globalDataVersion;

            public static BuyableItem get(int base_id)
            {
                if (!data.ContainsKey(base_id))
                    return null;
                return data[base_id];
            }

            public static void loadAll()
            {
                var data = Config.GetPref<Dictionary<int, BuyableItem>>("buyableItems");
                globalDataVersion = Config.GetPref<string>("globalDataVersion");
                // globalDataVersion is already overwritten here, but an empty result leaves the
                // existing dictionary in place; the local data shadows the static field.
                if (data == null)
                    return;
                Manager.data = data;
            }

            public static void saveAll()
            {
                Config.SetPref("globalDataVersion", globalDataVersion);
                Config.SetPref("buyableItems", data);
            }
        }
    }
}
