using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Norvenex.Entity
{
    public class BaseEntity
    {
        /// <summary>
        /// Only public fields marked DbName go in; null values are left out, not stored as null.
        /// </summary>
        internal virtual Dictionary<string,object> getDataBaseRow()
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            var fiels = new List<FieldInfo>(this.GetType().GetFields());
            foreach(var k in fiels)
            {
                List<DbName> cAttributes = k.GetCustomAttributes<DbName>(false).ToList();
                if (cAttributes.Count == 0) continue;
                var o = k.GetValue(this);
                string name = cAttributes[0].name;
                var dbType = cAttributes[0].dbType;
                if(name == null)
                {
                    name = k.Name.ToTitleCase();
                }
                if (o != null)
                {
                    // Int columns that hold strings are parsed; non-numeric text throws
                    // FormatException.
                    if (dbType != null && dbType == DbName.DbType.Int && o is string)
                    {
                        var ss = o as string;
                        ret[name] = int.Parse(ss);
                        continue;
                    }
                    ret[name] = o;
                }
            }
            return ret;
        }
    }
    
    
}
