using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Cannon, pick-ups, power-ups, beam, pause, restart, characters and sounds.</summary>
public class PlayerTests : TestGame
{
	/// <summary>
	/// Screen point in pixels, aimed at by tests that only count shots; against the stub Screen of
	/// 1280 by 720 it is viewport (0.70, 0.83), right of and above the centre.
	/// </summary>
	static readonly Vector2 sky = new Vector2(900, 600);

	/// <summary>
	/// xUnit builds a new instance for each test, so this runs before every test: the spawners go
	/// under external control, sucker ships are capped at zero and the spunge ship controllers are
	/// disabled; tests that want ships raise maxActiveShips themselves.
	/// </summary>
	public PlayerTests()
	{
		var w = WaveManager.instance;
		w.spungeSpawner_A.externalControlled = w.spungeSpawner_B.externalControlled = w.bombSpawner.externalControlled = true;
		SuckerShipSpawner.instance.maxActiveShips = 0;
		foreach (var c in Live<SpungeShipController>()) c.enabled = false;
	}

	/// <summary>
	/// Reads lastOneShot from the stub AudioSource on the AudioManager object, so it gives the
	/// latest clip passed to PlayOneShot, not one started with Play.
	/// </summary>
	static AudioClip LastSound() { return GameObject.Find("AudioManager").GetComponent<AudioSource>().lastOneShot; }

	/// <summary>
	/// Indexes clips by the enum's integer value, so clips must follow the order of SoundType and
	/// be at least as long, or this throws.
	/// </summary>
	static AudioClip Clip(AudioManager.SoundType t) { return AudioManager.instance.clips[(int)t]; }

	/// <summary>Projectiles fired while the mouse is held at a point for some frames.</summary>
	int Shots(Vector2 at, int frames)
	{
		// Each frame's live projectiles are compared with the previous frame's, so a projectile
		// counts once, when it first appears; one that appears and vanishes within a single frame
		// is missed.
		var seen = new HashSet<Projectile>();
		int shots = 0;
		for (int i = 0; i < frames; i++)
		{
			// Held every frame: with the stub Input, the first frame reads as a button press and
			// the later ones only as held.
			Input.SetMouse(at, true);
			Frames(1);
			var now = new HashSet<Projectile>(Live<Projectile>());
			shots += now.Count(p => !seen.Contains(p));
			seen = now;
		}
		// The release frame reads as a button up; projectiles made on it are not counted.
		Input.SetMouse(at, false);
		Frames(1);
		return shots;
	}

	Pickup DropPickup(int index, Vector3 at)
	{
		PickupSpawner.instance.pickups[index].DropPickup(at);
		Frames(1);
		// Single throws unless exactly one pickup is live, so a caller must have none out before
		// dropping.
		var p = Live<Pickup>().Single();
		// The stub Rigidbody2D does not integrate kinematic bodies, so the pickup stays where it
		// was dropped instead of falling.
		p.rBody.isKinematic = true;
		Until(() => p.canUse, 3);
		return p;
	}

	[Fact]
	public void TheCannonFiresAtTheClickAtItsRateAndHitsWhatIsThere()
	{
		Assert.Equal(0, Shots(sky, 30));

		PlayToWave();
		Assert.InRange(Shots(sky, 60), 9, 11);
		Assert.Equal(Clip(AudioManager.SoundType.Hit), LastSound());
		Assert.Equal("Fire", GameManager.instance.playerTurretAnimator.lastTrigger);
		Assert.NotNull(GameObject.Find("MuzzleFlash").GetComponent<SpriteRenderer>().sprite);

		WaveManager.instance.spungeSpawner_A.SpawnImmediate(0);
		Frames(3);
		var spunge = Live<Spunge>().Single();
		Until(() => spunge.state == Spunge.SpungeState.Soaking);
		Frames(30);
		Shots(ScreenOf(spunge.xForm.position), 30);
		Assert.False(spunge.gameObject.activeSelf);
		Assert.Equal(10, GameData.GetScore());
	}

	[Fact]
	public void APressThatTakesAPickupDoesNotFire()
	{
		PlayToWave();
		var token = DropPickup(0, new Vector3(5, 5, 0));
		// No shots while the press lands on the pickup: taking it replaces firing.
		Assert.Equal(0, Shots(ScreenOf(token.xForm.position), 10));
		Assert.False(token.gameObject.activeSelf);
		Assert.Equal(1, GameData.playerTokens);
		Assert.Contains("Canvas/HUD/GameScreen/Token/Text: 1", output.ToString());
	}

	[Fact]
	public void ACrateBreaksOpenIntoTheTutorialPickupsFirst()
	{
		PlayToWave();
		PickupSpawner.instance.DropCrate(new Vector3(-4, 3, 0));
		Frames(1);
		var crate = Live<CratePickup>().Single();
		crate.rBody.isKinematic = true;
		Until(() => crate.canUse, 3);

		// The first click leaves the crate whole; only the second breaks it, and it then yields a
		// WaterPickup.
		Click(ScreenOf(crate.xForm.position));
		Assert.True(crate.gameObject.activeSelf);
		Click(ScreenOf(crate.xForm.position));
		Assert.False(crate.gameObject.activeSelf);
		Assert.Equal(0, PickupSpawner.instance.activeCrates);
		Assert.IsType<WaterPickup>(Live<Pickup>().Single());

		// A shot crate breaks at once; a press on the crate itself would not fire.
		Vector3 aim = new Vector3(9, 9, 0), turret = Player.instance.turretBase.position;
		// Places the crate 60% of the way from the turret to the aim, so the shots cross it; for a
		// turret at (0, -4) it would land at (5.4, 3.8).
		PickupSpawner.instance.DropCrate(turret + (aim - turret) * 0.6f);
		Frames(1);
		crate = Live<CratePickup>().Single();
		crate.rBody.isKinematic = true;
		Shots(ScreenOf(aim), 40);
		Assert.False(crate.gameObject.activeSelf);
		// Two pickups: the WaterPickup left by the first crate and the one from the shot crate.
		Assert.Equal(2, Live<Pickup>().Count());

		// With the pool full, a crate that breaks out of ring order is the one the next drop reuses.
		var spawner = PickupSpawner.instance;
		// Waits for stray projectiles to clear, so none breaks the crates about to fill the pool.
		Until(() => Live<Projectile>().Length == 0, 3);
		for (int i = 0; i < spawner.cratePoolSize; i++) spawner.DropCrate(new Vector3(2 * i - 4, 3, 0));
		Frames(1);
		spawner.crates[4].GetComponent<CratePickup>().BreakOpen();
		// If this drop took a crate that was still live instead of the broken one, one fewer crate
		// than the pool size would be live.
		spawner.DropCrate(new Vector3(0, 5, 0));
		Frames(1);
		Assert.Equal(spawner.cratePoolSize, Live<CratePickup>().Length);
	}

	[Fact]
	public void TheWaterPickupBringsWaterBackAndShowsItsTimer()
	{
		PlayToWave();
		WaterVolume.instance.LoseWater(20, 0);
		var water = DropPickup(1, new Vector3(3, 4, 0));
		Click(ScreenOf(water.xForm.position));
		Seconds(1);
		// A fresh game starts with 100 water (see the restart test), so losing 20 leaves 80 and
		// the pickup must add 5 within the second, to two decimal places.
		Assert.Equal(85, WaterVolume.remainingWater, 2);
		Assert.True(Armory.instance.timerRoots[(int)Armory.PowerupType.WaterDrop].activeSelf);
		Seconds(1);
		Assert.False(Armory.instance.timerRoots[(int)Armory.PowerupType.WaterDrop].activeSelf);
		Assert.True(GameData.GetFlag(GameData.GameFlag.Pickup_1_Used));
	}

	[Fact]
	public void TheFireRatePickupTriplesTheRateForFiveSeconds()
	{
		PlayToWave();
		var pickup = DropPickup(2, new Vector3(3, 4, 0));
		Click(ScreenOf(pickup.xForm.position));
		Assert.True(Armory.instance.timerRoots[(int)Armory.PowerupType.FireRate].activeSelf);
		// 20 to 31 shots against the usual 9 to 11 in the same 60 frames.
		Assert.InRange(Shots(sky, 60), 20, 31);
		// These seconds plus the frames already spent in Shots run past the five-second boost, so
		// the rate is back to normal.
		Seconds(4.5f);
		Assert.InRange(Shots(sky, 60), 9, 11);
	}

	[Fact]
	public void SlowTimeSlowsTheGameThenEndsAndTheBombKeepsIt()
	{
		PlayToWave();
		// A fixed slow scale lets the test compare Time.timeScale exactly.
		TimeScaleController.instance.slowScale = 0.25f;
		var pickup = DropPickup(3, new Vector3(3, 4, 0));
		Click(ScreenOf(pickup.xForm.position));
		Assert.True(TimeScaleController.instance.timescaling);
		Assert.Equal(0.25f, Time.timeScale);

		// A live bomb slows the game to half speed until the tip is shown, but not slow time.
		WaveManager.instance.bombSpawner.SpawnImmediate(0);
		Frames(3);
		Assert.True(GameObject.Find("Canvas/HUD/GameScreen/BombTip").activeSelf);
		Assert.Equal(0.25f, Time.timeScale);

		Until(() => !TimeScaleController.instance.timescaling, 6);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void TheBeamDamagesWhatItTouchesThenTheCannonIsBack()
	{
		PlayToWave();
		var pickup = DropPickup(4, new Vector3(3, 4, 0));
		Click(ScreenOf(pickup.xForm.position));
		Assert.Equal(GameManager.Weapon.BeamLazer, GameManager.instance.currentWeapon);

		SuckerShipSpawner.instance.maxActiveShips = 1;
		SuckerShipSpawner.instance.spawnDelay = 0.1f;
		Until(() => SuckerShipSpawner.instance.activeShips == 1);
		var ship = Live<SuckerShip>().Single();
		Until(() => ship.water > 0);
		// ScreenOf is taken again each frame, so the press follows the ship wherever it is.
		for (int i = 0; i < 60; i++) { Input.SetMouse(ScreenOf(ship.xForm.position), true); Frames(1); }
		Assert.True(BeamLazer.instance.beamOn);
		Assert.True(ship.dead);
		Input.SetMouse(sky, false);
		Frames(1);
		Assert.False(BeamLazer.instance.beamOn);
		Assert.Equal(0, Shots(sky, 20));

		// 30 seconds outlasts the beam power-up; after it the cannon is back and its timer hidden.
		Seconds(30);
		Assert.Equal(GameManager.Weapon.Cannon, GameManager.instance.currentWeapon);
		Assert.False(Armory.instance.timerRoots[(int)Armory.PowerupType.LazerBeam].activeSelf);
		Assert.True(Shots(sky, 20) > 0);
	}

	[Fact]
	public void TheWaterShipPickupSendsTheWaterShip()
	{
		PlayToWave();
		var pickup = DropPickup(5, new Vector3(3, 4, 0));
		Click(ScreenOf(pickup.xForm.position));
		Assert.True(GameManager.instance.waterShip.activeSelf);
	}

	[Fact]
	public void PauseStopsTimeAndResumeReturnsWithTheMusicWhereItWas()
	{
		PlayToWave();
		Seconds(2);
		var music = GameObject.Find("Music").GetComponent<AudioSource>();
		// The stub AudioSource clock runs on unscaledTime, which a timeScale of 0 does not stop,
		// so the check on resume holds only if the game stops the music and sets its time back.
		float at = music.time;
		Input.PressKey(KeyCode.Escape);
		Frames(1);
		Assert.Equal(HUDManager.Screen.Paused, HUDManager.instance.GetCurrentScreen());
		Assert.Equal(0, Time.timeScale);
		Assert.False(music.isPlaying);
		float timeLeft = WaveManager.instance.currentTime;
		Seconds(3);
		Assert.Equal(timeLeft, WaveManager.instance.currentTime);

		Press("Canvas/HUD/PausedScreen/ResumeButton");
		Frames(1);
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
		Assert.Equal(1, Time.timeScale);
		Assert.InRange(music.time, at, at + 0.1f);

		// SetPaused broadcasts OnApplicationPause(true), which must pause the game and show the
		// pause screen.
		Application.SetPaused(true);
		Frames(1);
		Assert.True(GameManager.paused);
		Assert.Equal(HUDManager.Screen.Paused, HUDManager.instance.GetCurrentScreen());
	}

	[Fact]
	public void RestartFadesAndLoadsTheSceneAgain()
	{
		PlayToWave();
		WaterVolume.instance.LoseWater(30, 0);
		Input.PressKey(KeyCode.Escape);
		Frames(1);
		Press("Canvas/HUD/PausedScreen/RestartButton");
		Assert.True(GameObject.Find("Canvas/Fader").activeSelf);
		var loading = GameManager.instance.loadingObject;
		// Waits until the old GameManager is destroyed (its Unity bool conversion is false) or the
		// game is no longer started.
		Until(() => !GameManager.instance || !GameManager.gameStarted, 2);
		Frames(2);

		// Assert.False on a GameObject uses Unity's bool conversion, so this passes once the
		// loading object is destroyed.
		Assert.False(loading);
		Assert.Equal(HUDManager.Screen.Start, HUDManager.instance.GetCurrentScreen());
		Assert.Equal(100, WaterVolume.remainingWater);
		Assert.False(GameManager.paused);
		Assert.Equal(1, Time.timeScale);
		Assert.Equal(2, Application.loadedLevel);
		// Splits the log at the first pause-screen line and takes what follows, so Start must be
		// logged after it; if Paused never appears, index 1 throws.
		Assert.Contains("== screen: Start", output.ToString().Split("== screen: Paused")[1]);
	}

	[Fact]
	public void NextCharacterChangesCharacterBackgroundColoursAndBeam()
	{
		Press("Canvas/HUD/StartScreen/CharacterButton");
		Press("Canvas/HUD/CharacterScreen/NextButton");
		var selection = CharacterSelection.instance;
		Assert.Equal(GameData.DEFAULT_CHARACTER + 1, selection.GetCurrent());
		Assert.False(selection.chars[GameData.DEFAULT_CHARACTER].prefab.activeSelf);
		Assert.Same(selection.chars[10].background, BackgroundSelection.instance.background.sprite);
		var bubbles = GameObject.Find("Bubbles");
		Assert.Equal(bubbles.GetComponent<ParticleSceneColor>().colors[10].r, bubbles.GetComponent<ParticleSystem>().startColor.r);
		Assert.Same(Player.instance.projectileFiringPoint, BeamLazer.instance.transform.parent);
		Assert.Equal(Clip(AudioManager.SoundType.UiMenuNavOpen), LastSound());

		Press("Canvas/HUD/CharacterScreen/PreviousButton");
		Press("Canvas/HUD/CharacterScreen/PreviousButton");
		Assert.Equal(GameData.DEFAULT_CHARACTER - 1, selection.GetCurrent());

		// Browsing saves nothing: a new launch shows the saved character with its own background.
		Application.Quit();
		NewProcess();
		runner.Start(DataPath);
		selection = CharacterSelection.instance;
		Assert.Same(selection.chars[selection.GetCurrent()].background, BackgroundSelection.instance.background.sprite);
	}

	[Fact]
	public void EverySoundHasItsClipAndAnimationEventsPlayAndSend()
	{
		Assert.All(System.Enum.GetValues(typeof(AudioManager.SoundType)).Cast<AudioManager.SoundType>(), t => Assert.NotNull(Clip(t)));

		var pipe = SuckerShipSpawner.instance.shipPrefab.transform.Find("Pipe");
		Assert.NotNull(pipe.GetComponent<AE_PlaySound>());
		PlayToWave();
		SuckerShipSpawner.instance.maxActiveShips = 1;
		SuckerShipSpawner.instance.spawnDelay = 0.1f;
		Until(() => Live<SuckerShip>().Any(s => s.water > 0));
		Assert.Contains(LastSound(), new[] { Clip(AudioManager.SoundType.SplashLarge), Clip(AudioManager.SoundType.AlarmHarbor) });

		// The spunge ship's fly-over ends through AE_SendMessage.
		var root = GameObject.Find("SpungeShipEasyController").GetComponent<SpungeShipController>().spungeShip;
		root.SetActive(true);
		var body = root.transform.Find("Body").gameObject;
		Assert.True(body.activeSelf);
		Seconds(6.1f);
		Assert.False(body.activeSelf);
	}
}
