/*
 * Turns an entity into a column-name-to-value map for database writes by reflecting over its
 * public fields and keeping only those tagged with DbName. Subclasses such as events and notices
 * inherit it, so their tagged fields, including inherited SegmentedEntity ones, end up in one
 * dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Norvenex.Entity
{
    public class BaseEntity
    {
        internal virtual Dictionary<string,object> getDataBaseRow()
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            var fields = new List<FieldInfo>(this.GetType().GetFields());
            foreach(var field in fields)
            {
                // Only the first DbName on a field is used, and untagged fields are skipped
                // entirely.
                List<DbName> dbNames = field.GetCustomAttributes<DbName>(false).ToList();
                if (dbNames.Count == 0) continue;
                var value = field.GetValue(this);
                string name = dbNames[0].name;
                var dbType = dbNames[0].dbType;
                // With no explicit name the column comes from ToSnakeCase, so showDate becomes
                // show_date.
                if(name == null)
                {
                    name = field.Name.ToSnakeCase();
                }
                // Null values are left out of the row rather than stored as null.
                if (value != null)
                {
                    // A string field marked Int is parsed, so an id of "42" is stored as 42.
                    // int.Parse throws FormatException on text such as "abc".
                    if (dbType != null && dbType == DbName.DbType.Int && value is string)
                    {
                        ret[name] = int.Parse(value as string);
                        continue;
                    }
                    ret[name] = value;
                }
            }
            return ret;
        }
    }
    
    
}
