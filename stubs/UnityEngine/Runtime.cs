// Stand-in for the Unity engine's runtime services: Time, Input (set by the start before each
// frame), Screen, Camera (orthographic), Application, PlayerPrefs (in memory) and Debug.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale = 1;
		public static int frameCount { get; private set; }

		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; timeScale = 1; frameCount = 0; }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			// deltaTime is not capped here; Unity clamps it to Time.maximumDeltaTime.
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
		public float deltaTime;
	}

	public enum KeyCode { None, Escape, Menu, Space, Return }

	/// <summary>The start sets the pointer, the touches and the keys before each frame.</summary>
	public static class Input
	{
		static bool mouseHeld, mouseDown, mouseUp;
		static List<Touch> touchList = new List<Touch>();
		static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; private set; }
		public static int touchCount { get { return touchList.Count; } }
		public static Touch[] touches { get { return touchList.ToArray(); } }
		public static Touch GetTouch(int i) { return touchList[i]; }
		/// <summary>
		/// Only button 0 is modelled, so buttons 1 and 2 always read false; Unity reports the right
		/// and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int b) { return b == 0 && mouseHeld; }
		public static bool GetMouseButtonDown(int b) { return b == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int b) { return b == 0 && mouseUp; }
		public static bool GetKeyDown(KeyCode k) { return keysDown.Contains(k); }

		/// <summary>The mouse for the next frame: where it is and whether the left button is held.</summary>
		public static void SetMouse(Vector2 position, bool held)
		{
			mousePosition = new Vector3(position.x, position.y, 0);
			mouseDown = held && !mouseHeld;
			mouseUp = !held && mouseHeld;
			mouseHeld = held;
		}

		/// <summary>One touch (finger 0) for the next frame, or none.</summary>
		public static void SetTouch(Vector2 position, TouchPhase phase)
		{
			touchList.Clear();
			touchList.Add(new Touch { fingerId = 0, position = position, phase = phase, deltaTime = Time.unscaledDeltaTime > 0 ? Time.unscaledDeltaTime : 1f / 60f });
		}

		public static void PressKey(KeyCode k) { keysDown.Add(k); }

		internal static void EndFrame()
		{
			mouseDown = mouseUp = false;
			keysDown.Clear();
			touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < touchList.Count; i++) { var t = touchList[i]; if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved) t.phase = TouchPhase.Stationary; touchList[i] = t; }
		}

		internal static void Reset() { mouseHeld = mouseDown = mouseUp = false; touchList.Clear(); keysDown.Clear(); mousePosition = Vector3.zero; }
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static float dpi = 160;
	}

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public class Camera : Behaviour
	{
		public static Camera main;
		public float orthographicSize = 5;
		public bool orthographic = true;
		public Rect rect = new Rect(0, 0, 1, 1);

		/// <summary>
		/// The first Camera constructed becomes main; Unity's Camera.main is the first enabled
		/// camera tagged MainCamera.
		/// </summary>
		public Camera() { if (main == null) main = this; }

		public float aspect { get { return (Screen.width * rect.width) / (Screen.height * rect.height); } }

		/// <summary>
		/// Always maps orthographically and ignores the orthographic flag, unlike Unity for
		/// perspective cameras.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float vx = (p.x / Screen.width - rect.x) / rect.width, vy = (p.y / Screen.height - rect.y) / rect.height;
			Vector3 c = transform.position;
			return new Vector3(c.x + (vx * 2 - 1) * orthographicSize * aspect, c.y + (vy * 2 - 1) * orthographicSize, c.z + p.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / (orthographicSize * aspect) * 0.5f + 0.5f, (p.y - c.y) / orthographicSize * 0.5f + 0.5f, p.z - c.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3((v.x * rect.width + rect.x) * Screen.width, (v.y * rect.height + rect.y) * Screen.height, v.z);
		}
	}

	public static class Application
	{
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

		public static string persistentDataPath = System.IO.Path.GetTempPath();
		public static int targetFrameRate = -1;
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; }
		internal static bool paused;

		public static void LoadLevel(string name) { Engine.RequestLoad(name); }

		/// <summary>This machine has no advertising id: it answers with an empty one.</summary>
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback cb)
		{
			Engine.Post(() => cb(string.Empty, false, string.Empty));
			return true;
		}

		/// <summary>The app goes to the background (true) or comes back (false).</summary>
		public static void SetPaused(bool pause)
		{
			paused = pause;
			Engine.Broadcast("OnApplicationPause", pause);
		}

		/// <summary>
		/// Only broadcasts OnApplicationQuit and the run goes on, whereas Unity's Quit ends the
		/// player.
		/// </summary>
		public static void Quit() { Engine.Broadcast("OnApplicationQuit", null); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs = new Dictionary<string, object>();
		public static bool HasKey(string key) { return prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { prefs.Remove(key); }
		public static void DeleteAll() { prefs.Clear(); }
		public static int GetInt(string key, int def = 0) { object v; return prefs.TryGetValue(key, out v) && v is int ? (int)v : def; }
		public static void SetInt(string key, int v) { prefs[key] = v; }
		public static string GetString(string key, string def = "") { object v; return prefs.TryGetValue(key, out v) && v is string ? (string)v : def; }
		public static void SetString(string key, string v) { prefs[key] = v; }
	}

	public static class Debug
	{
		public static Action<string> logger = s => Console.Error.WriteLine(s);
		public static void Log(object message) { logger(Convert.ToString(message)); }
		public static void LogException(Exception e) { logger("exception: " + e); }
		/// <summary>
		/// Ignores its condition; Unity logs an assertion message when it is false.
		/// </summary>
		public static void Assert(bool condition) { }
	}
}
