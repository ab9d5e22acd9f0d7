/*
 * A news item for a segmented audience, stored in the news table. Tagged fields reach the database
 * row, while id, active, isNew and version are untagged and stay on the client. IHasIntId exposes
 * id, active and isNew through explicit interface members.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norvenex.Entity
{
    public class News: SegmentedEntity,IHasIntId
    {
       
        public enum Behaviour
        {
            OpenLink=1,openGiftCard=2
        }

        [DbName]
        public DateTime lastUpdate;
        [DbName]
        public string language;
        [DbName]
        public string title;
        [DbName]
        public string body;
        [DbName]
        public string imageUrl;
        /// <summary>
        /// The whole button list is written as one column value.
        /// </summary>
        [DbName]
        public List<Button> buttons = new List<Button>();
        public int id;
        [DbName]
        public DactiveLevel dactiveLevel;
        public class Button
        {
            public Behaviour behaviour;
            public string text;
            public string data;
        }
        public bool active = true;
        public bool isNew = true;
        public string version;
        /// <summary>
        /// Explicit implementations, so these getters are only reachable through an IHasIntId
        /// reference.
        /// </summary>
        bool IHasIntId.getActive() => active;
        int IHasIntId.getInListId() => id;

        bool IHasIntId.getIsNew() => isNew;
        public enum DactiveLevel
        {
            Silent=0,OnOpenList=1,OnSeenComplete=2,OnCliam=3,Never=4
        }

        internal static string table_name = "news";
    }
}
