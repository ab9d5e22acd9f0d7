/*
 * Describes a league event stored in the lig_event table: schedule, leaderboard title and prizes,
 * player limits, active time and the stars awarded for wins and losses. Every instance field is
 * tagged, so all of them reach BaseEntity.getDataBaseRow along with the inherited SegmentedEntity
 * columns.
 */
using System;
using UnityEngine;

namespace Norvenex.Entity
{
    public class LigEvent: SegmentedEntity
    {
        
        /// <summary>
        /// The string id is parsed to an int column when the row is built.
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
        public string leaderBoardTitle;
        [DbName]
        public MyList<int> prizes;
        [DbName]
        public string title;
        [DbName]
        public string description;
        [DbName]
        public LeaderBoardData.HeaderData.PropertyType parm;
        [DbName]
        public int maxUser, minUser,activeTime;
        [DbName]
        public bool forceClear;
        [DbName]
        public int winerStar, loserStar;
        internal static string table_name = "lig_event";
    }
    
}
