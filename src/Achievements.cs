using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Achievement progress in percent, kept per id and reported through Social while signed in.
/// </summary>
public static class Achievements
{
	static Dictionary<string, double> progress = new Dictionary<string, double>();

	/// <summary>
	/// Progress is count out of target in percent, at most 100: 3 of 5 is 60.
	/// </summary>
	public static void SetProgress(string id, int count, int target)
	{
		progress[id] = System.Math.Min(100.0, 100.0 * count / target);
	}

	public static void ReportAll()
	{
		if (!Global.UserSignedIn)
			return;

		foreach (var p in progress)
			Social.ReportProgress(p.Key, p.Value, null);
	}

	// After a sign-in, so progress made while signed out reaches the service.
	public static void Refresh()
	{
		ReportAll();
	}
}
