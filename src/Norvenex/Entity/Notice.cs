/*
 * A notice dialog targeted by segment, branch, version and platform, stored in the notices table,
 * with buttons that close the dialog, open a link, reload or go to the menu. Besides the reflected
 * row from BaseEntity, getDataBaseRow2 and getDataBaseRow3 build the same fixed set of columns,
 * one as an anonymous object and one as a dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Norvenex.Entity
{
    public class Notice: SegmentedEntity
    {
        public class Button
        {
            /// <summary>
            /// Lets a JSON string be assigned where a Button is expected. JToken.Parse throws on
            /// malformed JSON.
            /// </summary>
            public static implicit operator Button(string v)
            {
                return Newtonsoft.Json.Linq.JToken.Parse(v).ToObject<Button>();
            }

            public enum Behaviour
            {
                CloseDialog,
                OpenLink,
                Reload,
                GoToMenu
            }
            public enum Color
            {
                /// <summary>
                /// Normal implicitly takes 0, so the values run from 0 to 3.
                /// </summary>
                Normal,Recomanded=1,Warning=2,Danger=3
            }
            public Color color;
            public Behaviour behaviour;
            public string text;
            public string data;
        }
        [DbName]
        public int? id;
        [DbName]
        public string language;
        [DbName]
        public string title;
        [DbName]
        public string body;
        [DbName]
        public List<Button> buttons = new List<Button>();
        /// <summary>
        /// Has no DbName, so the reflected row leaves it out.
        /// </summary>
        public bool showOnce;
        [ChoicesFrom("Platfrom")]
        public List<string> platforms;
        /// <summary>
        /// Covers publishing, targeting and content but not id, language or showOnce. The expiry
        /// column is named expiration_date here, while the reflected row calls it expiry_date.
        /// </summary>
        internal object getDataBaseRow2()
        {
            return new
            {
                published = published,
                segments = segments,
                branchs = branchs,
                min_version = minVersion,
                max_version = maxVersion,
                expiration_date = expiryDate,
                publish_date = publishDate,
                title = title,
                body = body,
                platforms = platforms,
                buttons = buttons,


                
            };
        }
        /// <summary>
        /// Same keys and values as getDataBaseRow2. Dictionary.Add throws on a repeated key, so
        /// each key may appear only once.
        /// </summary>
        internal Dictionary<string, object> getDataBaseRow3()
        {
            var ret = new Dictionary<string, object>();
            
            ret.Add("published", published);
            ret.Add("segments", segments);
            ret.Add("branchs", branchs);
            ret.Add("min_version", minVersion);
            ret.Add("max_version", maxVersion);
            ret.Add("expiration_date", expiryDate);
            ret.Add("publish_date", publishDate);
            ret.Add("title", title);
            ret.Add("body", body);
            ret.Add("platforms", platforms);
            ret.Add("buttons", buttons);
            return ret;

        }


        internal static string table_name = "notices";

    }
}
