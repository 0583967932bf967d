// Stand-in for the Google Analytics plug-in: the GoogleAnalyticsV4 object of the scene queues hits;
// DispatchHits writes them out (to analytics.log in the persistent data folder) and clears them.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	static GoogleAnalyticsV4 instance;
	public List<string> hits = new List<string>();

	void Awake() { instance = this; }
	void OnDestroy() { if (instance == this) instance = null; }

	public static GoogleAnalyticsV4 getInstance() { return instance ? instance : null; }

	public void LogEvent(string category, string action, string label, long value) { hits.Add("event," + category + "," + action + "," + label + "," + value); }
	public void LogException(string description, bool isFatal) { hits.Add("exception," + description.Split('\n')[0] + "," + isFatal); }
	public void LogSocial(string network, string action, string target) { hits.Add("social," + network + "," + action + "," + target); }

	public void DispatchHits()
	{
		if (hits.Count == 0) return;
		System.IO.File.AppendAllLines(System.IO.Path.Combine(Application.persistentDataPath, "analytics.log"), hits);
		hits.Clear();
	}
}
