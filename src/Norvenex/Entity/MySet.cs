/*
 * A list-backed collection that also implements IMySet, registered with Serilizer to reuse the
 * List<> generic handlers. Add comes from List, so duplicates are stored. register additionally
 * installs handlers for one closed type that write elements as a JSON array and read them back as
 * T.
 */
using RALVORIAStandalone.Core.ClientMessage;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Norvenex.Entity
{
    public class MySet<T>: List<T>, IMySet
    {

        /// <summary>
        /// The cast throws InvalidCastException when item is not a T. Otherwise the result is
        /// always true.
        /// </summary>
        public bool AddObject(object item)
        {
            this.Add((T)item);
            return true;
        }
        internal static void RegisterGeneric()
        {
            Serilizer.serilizerGenericMap[typeof(MySet<>)] = Serilizer.serilizerGenericMap[typeof(List<>)];
            Serilizer.deserilizerGenericMap[typeof(MySet<>)] = Serilizer.deserilizerGenericMap[typeof(List<>)];

        }
        static MySet()
        {
            RegisterGeneric();
        }
        /// <summary>
        /// Must be called once for each element type, because the handlers are keyed by the closed
        /// type MySet&lt;T&gt;.
        /// </summary>
        public static void register()
        {
            Serilizer.serilizerMap[typeof(MySet<T>)] = (Serilizer s, object data) =>
            {
                var set = (data as MySet<T>);
                var array = new JArray();
                foreach(var item in set)
                {
                    // Each element is serialized by its runtime type, so subclass fields are
                    // written too.
                    array.Add(s.serilizerAll(item, item.GetType()));
                }
                return array;
                
            };
            Serilizer.deserilizerMap[typeof(MySet<T>)] = (Serilizer s, JToken data) =>
            {
                // The incoming token is read as a list of tokens, and each token is converted to
                // the declared element type T.
                var tokens = data.ToObject<List<JToken>>();
                var set = new MySet<T>();
                foreach (var token in tokens)
                {
                    set.Add((T)s.deserilizerAll(token, typeof(T)));
                }
                return set;

            };
        }

    }
    
    
}
