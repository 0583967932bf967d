/*
 * Result record built by Leaderboards.GetScores, holding rank, raw and formatted value, and the
 * player's id and display name.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SocialPlatforms;

public class LeaderboardScore {
    public struct Player {
        public string id;
        public string alias;
        public string displayName;
    }

    public Player player;
    public long rank;

    public long context;
    
    public long value;
    public string formattedValue;
}
