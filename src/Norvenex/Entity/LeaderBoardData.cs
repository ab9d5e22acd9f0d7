/*
 * Plain data for a leaderboard view: a header giving the board kind, the ranked property and the
 * end time, then the top rows, the rows near the viewer and the viewer's own rank. yourRank is
 * nullable, so a viewer without a rank can be represented.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norvenex.Entity
{
    public class LeaderBoardData
    {
        public class HeaderData
        {
            public enum BoardType
            {
                Main,Monthly,Weekly,Daily,Event,League,Friends
            }
            public enum PropertyType
            {
                Win = 1,
                Token=2
            }
            public BoardType type;
            public string parametr;
            /// <summary>
            /// Boards rank by wins unless another property is set.
            /// </summary>
            public PropertyType propertyType = PropertyType.Win;
            public DateTime endTime;
        }
        public class LeaderBoardRow
        {
            public string userId;
            public long rank;
            public long win;
            public string displayName;
            public int avatarId;
        }
        public HeaderData headerData;
        public long? yourRank;
        public List<LeaderBoardRow> bests;
        public List<LeaderBoardRow> nears;
        public long prizeEndTime;
        public List<int> priz;
    }
}
