/*
 * Two extension helpers: a shallow merge of one JObject into another, and the
 * camelCase-to-snake_case converter used for default column names.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Norvenex.Entity
{
    public static class JTokenUtils
    {
        /// <summary>
        /// Keys from t overwrite matching keys in thiz. Values are replaced whole, not merged in
        /// depth.
        /// </summary>
        public static void Extend(this JObject thiz, JObject t)
        {
            foreach (var k in t)
            {
                thiz[k.Key] = k.Value;
            }
        }

        public static string ToSnakeCase(this string thiz)
        {
            string ret = "";
            foreach (var c in thiz)
            {
                // Only ASCII A to Z count as capitals, so "startDate" becomes "start_date" and a
                // leading capital gives a leading underscore ("Id" becomes "_id").
                if(c>='A' && c<='Z')
                {
                    ret += "_" + ((char)(c-'A' + 'a'));
                }
                else
                {
                    ret += c;
                }
            }
            return ret;
        }

    }
}
