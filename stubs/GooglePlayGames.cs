// Stand-in for the Google Play Games plug-in (sign-in, achievements, leaderboards): one local
// player; sign-in succeeds, sign-out signs out; reported scores and achievement progress are kept
// and read back, scores best first; a UI call answers NotAuthorized when signed out.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public enum UIStatus { Valid = 1, InternalError = -2, NotAuthorized = -3, Timeout = -5 }
	public enum LeaderboardStart { TopScores = 1, PlayerCentered = 2 }
	public enum LeaderboardCollection { Public = 1, Social = 2 }
	public enum LeaderboardTimeSpan { Daily = 1, Weekly = 2, AllTime = 3 }

	public class LeaderboardScoreData
	{
		public bool Valid;
		public IScore[] Scores;
	}

	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public enum MatchOutcome { None }
}

namespace GooglePlayGames
{
	public class PlayGamesUserProfile : ILocalUser
	{
		public string id { get; set; }
		public string userName { get; set; }
		public bool authenticated { get; internal set; }
		public void Authenticate(Action<bool> callback) { PlayGamesPlatform.Instance.Authenticate(callback, false); }
	}

	public class PlayGamesScore : IScore
	{
		public string leaderboardID { get; set; }
		public long value { get; set; }
		public string formattedValue { get { return value.ToString(); } }
		public string userID { get; set; }
		public int rank { get; set; }
		public DateTime date;
	}

	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform instance;
		public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }

		readonly PlayGamesUserProfile user = new PlayGamesUserProfile { id = "player1", userName = "Player One" };
		public readonly Dictionary<string, double> achievements = new Dictionary<string, double>();
		public readonly List<PlayGamesScore> scores = new List<PlayGamesScore>();
		public readonly List<IUserProfile> players = new List<IUserProfile>();
		public string defaultLeaderboard;
		public string lastShownUI;

		PlayGamesPlatform() { players.Add(user); }

		// The service keeps scores and achievements; a new process starts signed out.
		public static void InitializeInstance(PlayGamesClientConfiguration config) { Instance.user.authenticated = false; }
		public static PlayGamesPlatform Activate() { UnityEngine.Social.Active = Instance; return Instance; }

		public ILocalUser localUser { get { return user; } }

		// A player who signed out is not signed in again silently, in this run or the next.
		static bool signedOutByPlayer;

		public void Authenticate(Action<bool> callback, bool silent)
		{
			bool ok = !(silent && signedOutByPlayer);
			if (ok) { user.authenticated = true; signedOutByPlayer = false; }
			Engine.Post(() => callback(ok));
		}

		public void SignOut() { user.authenticated = false; signedOutByPlayer = true; }

		public void ReportProgress(string id, double progress, Action<bool> callback)
		{
			bool ok = user.authenticated;
			if (ok) { double old; achievements.TryGetValue(id, out old); achievements[id] = Math.Max(old, progress); }
			if (callback != null) callback(ok);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = user.authenticated;
			if (ok) scores.Add(new PlayGamesScore { leaderboardID = board, value = score, userID = user.id, date = DateTime.UtcNow });
			if (callback != null) callback(ok);
		}

		public void LoadUsers(string[] ids, Action<IUserProfile[]> callback)
		{
			callback(players.Where(p => ids.Contains(p.id)).ToArray());
		}

		public void SetDefaultLeaderboardForUI(string id) { defaultLeaderboard = id; }

		public void ShowAchievementsUI(Action<UIStatus> callback) { ShowUI("achievements", callback); }

		public void ShowLeaderboardUI(string id, Action<UIStatus> callback) { ShowUI("leaderboard:" + (id ?? defaultLeaderboard), callback); }

		void ShowUI(string what, Action<UIStatus> callback)
		{
			if (user.authenticated) lastShownUI = what;
			var status = user.authenticated ? UIStatus.Valid : UIStatus.NotAuthorized;
			if (callback != null) Engine.Post(() => callback(status));
		}

		/// <summary>The best score of each player on that board, best first, at most rowCount.</summary>
		public void LoadScores(string id, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan span, Action<LeaderboardScoreData> callback)
		{
			if (!user.authenticated) { callback(new LeaderboardScoreData { Valid = false }); return; }
			// Daily and weekly are rolling windows back from now here; the service resets them at
			// fixed times.
			DateTime since = span == LeaderboardTimeSpan.Daily ? DateTime.UtcNow.AddDays(-1) : span == LeaderboardTimeSpan.Weekly ? DateTime.UtcNow.AddDays(-7) : DateTime.MinValue;
			// Start and collection are ignored: every player's best counts, top first; the real
			// service can centre on the player or keep to the player's circle.
			var best = scores.Where(s => s.leaderboardID == id && s.date >= since).GroupBy(s => s.userID)
				.Select(g => g.OrderByDescending(s => s.value).First()).OrderByDescending(s => s.value).Take(rowCount).ToList();
			var result = best.Select((s, i) => (IScore)new PlayGamesScore { leaderboardID = id, value = s.value, userID = s.userID, rank = i + 1, date = s.date }).ToArray();
			callback(new LeaderboardScoreData { Valid = true, Scores = result });
		}
	}
}
