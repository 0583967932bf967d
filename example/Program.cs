// The start: does the engine's part. It loads the game scene, runs frames of 1/60 s, feeds the
// input that the commands give, and shows the screen as text: each change of HUD screen, each
// visible text that changes (path: text), and what `look` lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameRunner
{
	readonly TextWriter output;
	/// <summary>
	/// Holds the last text printed for each Text component, so Show prints a text only when it
	/// changes. Entries are never removed, so a text that is hidden and shown again unchanged is
	/// not printed again.
	/// </summary>
	readonly Dictionary<Text, string> shownTexts = new Dictionary<Text, string>();
	/// <summary>
	/// Starts at None so the first real screen after launch is printed.
	/// </summary>
	HUDManager.Screen shownScreen = HUDManager.Screen.None;

	public GameRunner(TextWriter output) { this.output = output; }

	/// <summary>A new process: the engine and the outside services as they are at a launch.</summary>
	public static void Boot(string dataPath)
	{
		Engine.Reset();
		// The fixed seed of 1 makes every run with the same commands give the same output.
		UnityEngine.Random.InitState(1);
		Directory.CreateDirectory(dataPath);
		Application.persistentDataPath = dataPath;
		Supersonic.Agent.Reset();
		Supersonic.Agent.placements["waterVideoZone"] = new SupersonicPlacement("waterVideoZone", "Water", 50);
		SupersonicEvents.Clear();
		// The scene must be registered before LoadScene can find it by name.
		GameScene.Register();
		Engine.LoadScene(GameScene.NAME);
	}

	public void Start(string dataPath)
	{
		Boot(dataPath);
		// Runs one frame right away so the starting screen and texts print before any command.
		Frames(1);
	}

	public void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			Engine.Step();
			Show();
		}
	}

	static string PathOf(Transform t)
	{
		string path = t.name;
		// Prepends each parent's name, giving root-first paths such as
		// Canvas/HUD/GameScreen/Score.
		for (t = t.parent; t != null; t = t.parent) path = t.name + "/" + path;
		return path;
	}

	void Show()
	{
		if (HUDManager.instance && HUDManager.instance.GetCurrentScreen() != shownScreen)
		{
			shownScreen = HUDManager.instance.GetCurrentScreen();
			output.WriteLine("== screen: " + shownScreen);
		}
		// Only objects active in the hierarchy are read, so texts under an inactive screen print
		// nothing.
		foreach (var go in Engine.AllObjects().Where(g => g.activeInHierarchy))
		{
			var text = go.GetComponent<Text>();
			if (text == null || !text.enabled || string.IsNullOrEmpty(text.text)) continue;
			string last;
			if (shownTexts.TryGetValue(text, out last) && last == text.text) continue;
			shownTexts[text] = text.text;
			output.WriteLine(PathOf(go.transform) + ": " + text.text.Replace("\n", " "));
		}
	}

	void Look()
	{
		foreach (var go in Engine.AllObjects().Where(g => g.activeInHierarchy))
		{
			var sr = go.GetComponent<SpriteRenderer>();
			if (sr == null || !sr.isVisible) continue;
			// Positions come from the main camera's WorldToScreenPoint and are truncated to whole
			// pixels by the int casts.
			Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
			output.WriteLine("look: " + (sr.sprite != null ? sr.sprite.name : go.name) + " at " + (int)p.x + " " + (int)p.y);
		}
	}

	static int Num(string s)
	{
		int v;
		// Parsing uses invariant culture and integer style: a leading sign and surrounding spaces
		// pass, while 1.5 or 1,000 fail. The FormatException thrown here lands in Command's catch.
		if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) throw new FormatException("bad number: " + s);
		return v;
	}

	/// <summary>Runs one command line; false once the app quits.</summary>
	public bool Command(string line)
	{
		// A null separator array splits on any whitespace, and empty entries are dropped, so extra
		// spaces do not shift the arguments.
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		// Blank lines and lines starting with # are skipped as comments.
		if (w.Length == 0 || w[0].StartsWith("#")) return true;
		try
		{
			switch (w[0])
			{
				case "frames":
					Frames(Num(w[1]));
					break;
				case "click":
					// The button is held for one frame and released on the next, two frames in
					// all.
					Input.SetMouse(new Vector2(Num(w[1]), Num(w[2])), true); Frames(1);
					Input.SetMouse(new Vector2(Num(w[1]), Num(w[2])), false); Frames(1);
					break;
				case "hold":
					int holdFrames = Num(w[3]);
					// hold 100 200 3 keeps the button down for 3 frames and releases it on a
					// fourth. A count of 0 or fewer gives only the release.
					for (int i = 0; i < holdFrames; i++) { Input.SetMouse(new Vector2(Num(w[1]), Num(w[2])), true); Frames(1); }
					Input.SetMouse(new Vector2(Num(w[1]), Num(w[2])), false); Frames(1);
					break;
				case "tap":
					Input.SetTouch(new Vector2(Num(w[1]), Num(w[2])), TouchPhase.Began); Frames(1);
					Input.SetTouch(new Vector2(Num(w[1]), Num(w[2])), TouchPhase.Ended); Frames(1);
					break;
				case "drag":
					Vector2 from = new Vector2(Num(w[1]), Num(w[2])), to = new Vector2(Num(w[3]), Num(w[4]));
					int steps = Math.Max(1, Num(w[5]));
					Input.SetTouch(from, TouchPhase.Began); Frames(1);
					// Steps are at least 1 and i runs from 1, so the last move lands on the end
					// point. For example, drag 0 0 100 0 4 moves through x 25, 50, 75 and 100, six
					// frames with the begin and end.
					for (int i = 1; i <= steps; i++) { Input.SetTouch(from + (to - from) * ((float)i / steps), TouchPhase.Moved); Frames(1); }
					Input.SetTouch(to, TouchPhase.Ended); Frames(1);
					break;
				case "key":
					KeyCode key;
					// Enum.TryParse is case-sensitive here, so the name must match a KeyCode
					// member exactly.
					if (w.Length < 2 || !Enum.TryParse(w[1], out key)) { output.WriteLine("error: unknown key: " + (w.Length < 2 ? "" : w[1])); break; }
					Input.PressKey(key); Frames(1);
					break;
				case "button":
					var target = w.Length < 2 ? null : GameObject.Find(w[1]);
					var button = target ? target.GetComponent<Button>() : null;
					if (button == null || !button.interactable) { output.WriteLine("error: no active button " + (w.Length < 2 ? "" : w[1])); break; }
					// onClick is invoked directly, without any pointer input, and a frame runs
					// after it.
					button.onClick.Invoke(); Frames(1);
					break;
				case "look":
					Look();
					break;
				case "pause":
					Application.SetPaused(true); Frames(1);
					break;
				case "resume":
					Application.SetPaused(false); Frames(1);
					break;
				case "quit":
					Application.Quit();
					// Returning false stops Main from reading more commands.
					return false;
				default:
					output.WriteLine("error: unknown command: " + w[0]);
					break;
			}
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
		{
			output.WriteLine("error: " + (e is FormatException ? e.Message : "missing arguments") + " in: " + line.Trim());
		}
		return true;
	}
}

public static class Program
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Path.GetTempPath(), "spunge-example");
		TextReader input = Console.In;
		for (int i = 0; i < args.Length; i++)
		{
			// --data followed by a value sets the data folder. Any other argument is opened as the
			// command file, with a later one replacing an earlier one.
			if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			else input = File.OpenText(args[i]);
		}
		var runner = new GameRunner(Console.Out);
		runner.Start(data);
		string line;
		bool running = true;
		while (running && (line = input.ReadLine()) != null) running = runner.Command(line);
		if (running) Application.Quit(); // the end of the input closes the game as `quit` does
		// After the game closes, two summary lines print. The exit code stays 0 however many
		// errors were counted.
		Console.Out.WriteLine("play store: " + AndroidStubs.PlayStore.billing.requests + " billing calls, " + AndroidStubs.PlayStore.licensing.checks + " licence checks");
		Console.Out.WriteLine("errors: " + Engine.errors.Count);
		return 0;
	}
}
