/*
 * Extends a basic user profile with gameplay seat data or a leaderboard rank. Each factory copies
 * a base profile through JSON as the derived type, then sets the extra fields. ToString prints the
 * whole object as indented JSON.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace APIConnector
{
    [Serializable]
    public class GamePlayUserProfile : BasicUserProfile
    {
        public int     teamIndex;
        public bool local;
        public bool cpu;

        public override string ToString()
        {
            return $"[GamePlayUserProfile]: {JsonConvert.SerializeObject(this, Formatting.Indented)}";
        }

        public int GetTeamMateIndex()
        {
            // Pairs seats across four slots: index 0 gives 2, 1 gives 3, and 3 gives 1.
            return (teamIndex + 2) % 4;
        }

        public static GamePlayUserProfile CreateFromProfile(BasicUserProfile profile, int teamIndex, bool isCpu, bool isLocalTeam)
        {
            // The JSON round trip builds a new object holding the base profile's serialized
            // fields. A null profile deserializes to null, so the next line throws.
            var p     = JsonConvert.DeserializeObject<GamePlayUserProfile>(JsonConvert.SerializeObject(profile));
            p.teamIndex = teamIndex;
            p.cpu     = isCpu;
            p.local   = isLocalTeam;
            return p;
        }
    }
	[Serializable]
	public class LeaderboardUserProfile : BasicUserProfile
	{
		public int     rank; 

        public static LeaderboardUserProfile CreateFromProfile(BasicUserProfile profile, int rank)
        {
            // This uses the same JSON copy as the gameplay factory, so the source profile is left
            // unchanged.
            var p     = JsonConvert.DeserializeObject<LeaderboardUserProfile>(JsonConvert.SerializeObject(profile));
            p.rank    = rank;
            return p;
        }

		public override string ToString()
		{
			return $"[LeaderboardUserProfile]: {JsonConvert.SerializeObject(this, Formatting.Indented)}";
		}
	}
}
