using RALVORIAStandalone.Core.ClientMessage;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Norvenex.Entity
{
    public class MySet<T>: List<T>, IMySet
    {

        /// <summary>
        /// Adds without checking duplicates and always returns true, despite the set name.
        /// </summary>
        public bool Add0(object a)
        {
            this.Add((T)a);
            return true;
        }
        internal static void RegisterGeneric2()
        {
            Serilizer.serilizerGenericMap[typeof(MySet<>)] = Serilizer.serilizerGenericMap[typeof(List<>)];
            Serilizer.deserilizerGenericMap[typeof(MySet<>)] = Serilizer.deserilizerGenericMap[typeof(List<>)];

        }
        static MySet()
        {
            RegisterGeneric2();
        }
        /// <summary>
        /// Per-element-type registration: each item is serialized with its runtime type and read
        /// back as T.
        /// </summary>
        public static void register()
        {
            Serilizer.serilizerMap[typeof(MySet<T>)] = (Serilizer s, object data) =>
            {
                var a1 = (data as MySet<T>);
                var a2 = new JArray();
                foreach(var k in a1)
                {
                    a2.Add(s.serilizerAll(k, k.GetType()));
                }
                return a2;
                
            };
            Serilizer.deserilizerMap[typeof(MySet<T>)] = (Serilizer s, JToken data) =>
            {
                // Expects a JSON array; any other token fails here.
                var a1 = data.ToObject<List<JToken>>();
                var a2 = new MySet<T>();
                foreach (var k in a1)
                {
                    var a3 = (T)s.deserilizerAll(k, typeof(T));
                    a2.Add(a3);
                }
                return a2;

            };
        }

    }
    
    
}
