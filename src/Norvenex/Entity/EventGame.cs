/*
 * Describes a timed game event with a leaderboard and the room it is played in, stored in the
 * event_games table. Tagged fields become columns through BaseEntity.getDataBaseRow, and the
 * inherited SegmentedEntity fields add publishing and targeting columns. parms and conditions have
 * no DbName and never reach the row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norvenex.Entity
{
    public class EventGame: SegmentedEntity
    {
        public enum EventType
        {
            Normal = 0,SingleDie=1,Token=2
        }
        /// <summary>
        /// The column is an int while the field is a string, so getDataBaseRow parses it, and a
        /// non-numeric id throws there.
        /// </summary>
        [DbName("id",DbName.DbType.Int)]
        public string id;
        [DbName]
        public DateTime showDate;
        [DbName]
        public DateTime startDate;
        [DbName]
        public DateTime finishDate;
        [DbName]
        public EventType eventType;
        [DbName]
        public bool haveLeaderBoard;
        [DbName]
        public string leaderBoardTitle;
        [DbName]
        public MyList<int> prizes;
        [DbName]
        public MyList<string> bests;
        [DbName]
        public bool leaderBoardClosed;
        public Newtonsoft.Json.Linq.JToken parms;
        public List<LimitCondition> conditions = new List<LimitCondition>();
        [DbName]
        public string title;
        [DbName]
        public string description;
        [DbName]
        public Catalog.RoomData roomData;
        [DbName]
        public LeaderBoardData.HeaderData.PropertyType propertyType;
        internal static string table_name = "event_games";
        /// <summary>
        /// Delegates entirely to roomData, so a null roomData throws NullReferenceException.
        /// </summary>
        public bool isAvailabe(MyClientUserData ud,out string err)
        {
            return roomData.isAvailabe(ud,out err);
        }
        internal Catalog.RoomData getRoomData()
        {
            return roomData;
        }
    }
}
