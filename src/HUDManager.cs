/*
 * Shows one named child screen at a time. Awake finds each child by name and stores it at the
 * index of its Screen value. GoToScreen hides the current screen, shows the new one and records
 * the old one as previous. Update goes back to the Game screen once pausing ends.
 */
using UnityEngine;

public class HUDManager : MonoBehaviour {

	public static HUDManager instance;

	public enum Screen
	{
		None = -1,
		Start = 0,
		Character,
		Armory,
		Game,
		Paused,
		GameOver,
		Prize,
		Settings,
		Credits,
	}

	GameObject[] screens;

	Screen currentScreen = Screen.None;
	Screen previousScreen = Screen.None;

	/// <summary>
	/// The order must match the Screen values from Start = 0 on, because GoToScreen indexes this
	/// array by the enum value.
	/// </summary>
	static string[] screenNames =
	{
		"StartScreen",
		"CharacterScreen",
		"ArmoryShop",
		"GameScreen",
		"PausedScreen",
		"GameOverScreen",
		"PrizeScreen",
		"SettingsScreen",
		"CreditsScreen",
	};

	void Awake()
	{
		instance = this;
		screens = new GameObject[screenNames.Length];

		for(int ii = 0; ii < screenNames.Length; ++ii)
		{
			screens[ii] = transform.Find(screenNames[ii]).gameObject;
			Debug.Assert(screens[ii] != null);
		}
	}
	
	void Start()
	{
		GoToScreen(Screen.Start);
	}
	
	void Update()
	{
		if( currentScreen == Screen.Paused && !GameManager.paused )
		{
			GoToScreen(Screen.Game);
		}
	}

	public Screen GetCurrentScreen()
	{
		return currentScreen;
	}

	public Screen GetPreviousScreen()
	{
		return previousScreen;
	}

	public void GoToScreen(Screen screenId)
	{
		if( screenId == currentScreen )
		{
			return;
		}

		// None is -1, so it is never used as an index.
		if( currentScreen >= 0 )
		{
			screens[(int)currentScreen].SetActive(false);
		}

		if( screenId >= 0 )
		{
			screens[(int)screenId].SetActive(true);
		}

		previousScreen = currentScreen;
		currentScreen = screenId;
	}
}
