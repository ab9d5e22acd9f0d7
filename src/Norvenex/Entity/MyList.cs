/*
 * A List subclass whose static constructor registers it with Serilizer using the List<> handlers,
 * so MyList fields serialize exactly like lists. Registration happens the first time any closed
 * MyList type is used, or earlier through RegisterGeneric.
 */
using RALVORIAStandalone.Core.ClientMessage;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Norvenex.Entity
{
    public class MyList<T>: List<T> 
    {

        public static void RegisterGeneric()
        {
            Serilizer.serilizerGenericMap[typeof(MyList<>)] = Serilizer.serilizerGenericMap[typeof(List<>)];
            Serilizer.deserilizerGenericMap[typeof(MyList<>)] = Serilizer.deserilizerGenericMap[typeof(List<>)];

        }
        static MyList()
        {
            RegisterGeneric();
        }
    }
    
    
}
