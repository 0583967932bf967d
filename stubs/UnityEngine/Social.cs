// Stand-in for the Unity engine's Social API and its SocialPlatforms interfaces: Social routes to
// Social.Active, which the Play Games stand-in sets when it is activated.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string id { get; }
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IScore
	{
		string leaderboardID { get; }
		long value { get; }
		string formattedValue { get; }
		string userID { get; }
		int rank { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		public static ISocialPlatform Active { get; set; }
		/// <summary>
		/// Throws when Active is unset; Unity's Social.Active falls back to a default local
		/// platform.
		/// </summary>
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void ReportProgress(string id, double progress, Action<bool> callback) { Active.ReportProgress(id, progress, callback); }
		public static void LoadUsers(string[] ids, Action<IUserProfile[]> callback) { Active.LoadUsers(ids, callback); }
	}
}
