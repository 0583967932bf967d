/// <summary>
/// Time scopes of a leaderboard query.
/// </summary>
public enum GKLeaderboardTimeScope
{
	Today,
	Week,
	AllTime
}
