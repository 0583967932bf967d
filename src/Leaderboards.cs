/*
 * Wraps Google Play Games leaderboards behind static calls: reporting scores or times through
 * Unity's Social API, opening the native leaderboard UI, and fetching top scores. GetScores chains
 * two asynchronous callbacks, first loading the scores and then the matching user profiles, before
 * handing LeaderboardScore objects to the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

public static class Leaderboards {
	
	/// <summary>
	/// Translates the caller's time scope into the Play Games span; GetScores indexes this map
	/// directly, so a scope missing from it throws KeyNotFoundException.
	/// </summary>
	internal static readonly Dictionary<GKLeaderboardTimeScope, LeaderboardTimeSpan> timeScopeMap = new Dictionary<GKLeaderboardTimeScope, LeaderboardTimeSpan> {
		{GKLeaderboardTimeScope.Today, LeaderboardTimeSpan.Daily},
		{GKLeaderboardTimeScope.Week, LeaderboardTimeSpan.Weekly},
		{GKLeaderboardTimeScope.AllTime, LeaderboardTimeSpan.AllTime}
	};

	public static void ReportScore(string leaderboardId, long score, bool setAsDefault, Action<bool> onComplete = null) {
		
		Social.ReportScore(score, leaderboardId, (bool success) => {
			
			if (onComplete != null) onComplete(success);
		});
		
		// The default leaderboard is set straight after the report is issued, without waiting for
		// its callback, so it is set even if the report later fails.
		if (setAsDefault) {
			
			PlayGamesPlatform.Instance.SetDefaultLeaderboardForUI(leaderboardId);
		}
	}
	
	public static void ReportTime(string leaderboardId, float levelTime, bool setAsDefault, Action<bool> onComplete = null) {
		
		// Seconds become whole milliseconds, truncated by the cast: 12.3456 s is reported as
		// 12345.
		Social.ReportScore((long)(levelTime * 1000), leaderboardId, (bool success) => {
			
			if (onComplete != null) onComplete(success);
		});
		
		if (setAsDefault) {
			
			PlayGamesPlatform.Instance.SetDefaultLeaderboardForUI(leaderboardId);
		}
	}
	
	public static void Show(string leaderboardId) {
		
		// Nothing opens when the user is not signed in, and a NotAuthorized status from the UI
		// signs the user out.
		if (Global.UserSignedIn) {

			PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId, (GooglePlayGames.BasicApi.UIStatus status) => {
				
				if (status == GooglePlayGames.BasicApi.UIStatus.NotAuthorized) {
					
					Global.SignOut();
				}
			});
    	}
	}
	
	public static void GetScores(string leaderboardId, bool friendsOnly, GKLeaderboardTimeScope timeScope, int skip, int limit, Action<LeaderboardScore[]> onResult) {
		
		LeaderboardCollection leaderboardCollection = friendsOnly ? LeaderboardCollection.Social : LeaderboardCollection.Public;
		
		PlayGamesPlatform.Instance.LoadScores(leaderboardId, LeaderboardStart.TopScores, limit, leaderboardCollection, timeScopeMap[timeScope], (LeaderboardScoreData scoreData) => {
			
			// A null or invalid result reaches onResult as null rather than as an empty array.
			IScore[] scores = scoreData != null && scoreData.Valid ? scoreData.Scores : null;
			
			if (scores == null) {
				
				onResult(null);
				
				return;
			}
			
			string[] userIDs = Array.ConvertAll<IScore, string>(scores, (IScore score) => score.userID);
			
			Social.LoadUsers(userIDs, (IUserProfile[] users) => {
				
				Dictionary<string, IUserProfile> userLookup = new Dictionary<string, IUserProfile>(users.Length);
				
				foreach (IUserProfile user in users) userLookup.Add(user.id, user);
				
				LeaderboardScore[] leaderboardScores = new LeaderboardScore[scores.Length];
				
				for (int i = 0; i < scores.Length; i++) {
					
					leaderboardScores[i] = new LeaderboardScore();
					
					leaderboardScores[i].rank = scores[i].rank;
					
					leaderboardScores[i].value = scores[i].value;
					
					leaderboardScores[i].formattedValue = scores[i].formattedValue;
					
					leaderboardScores[i].player.id = scores[i].userID;
					
					IUserProfile user;
					
					// Players whose profile did not come back keep their user ID as the display
					// name.
					if (userLookup.TryGetValue(scores[i].userID, out user)) {
						
						leaderboardScores[i].player.displayName = user.userName;
					}
					else {
						
						leaderboardScores[i].player.displayName = scores[i].userID;
					}
				}
				
				onResult(leaderboardScores);
			});
		});
	}
}
