/*
 * Exercises the water rules through the running scene. The constructor turns off every automatic
 * spawner, so each test starts a wave with PlayToWave, spawns its own spunges, bombs or ships
 * through the helpers, and drives time with Frames, Seconds and Until. Each test then checks
 * remaining water, pending water, score, HUD text, achievement progress and the wave state.
 * Pending water is the amount carried by enemies that can still come back to the pool.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Water, spunges, sucker ships, waves, grabbing and kills, through the scene.</summary>
public class WaterTests : TestGame
{
	/// <summary>Only what a test spawns itself comes.</summary>
	public WaterTests()
	{
		// Spawners set to externalControlled spawn only when a test calls SpawnImmediate. A ship
		// cap of zero keeps sucker ships away. Disabling every live SpungeShipController stops
		// mother ships from launching on their own.
		var w = WaveManager.instance;
		w.spungeSpawner_A.externalControlled = w.spungeSpawner_B.externalControlled = w.bombSpawner.externalControlled = true;
		SuckerShipSpawner.instance.maxActiveShips = 0;
		foreach (var c in Live<SpungeShipController>()) c.enabled = false;
	}

	/// <summary>
	/// Spawns at index 0 and waits three frames for the spunge to appear. Single() throws unless
	/// exactly one spunge is live, so this only works when no other spunge is in play.
	/// </summary>
	Spunge SpawnSpunge()
	{
		WaveManager.instance.spungeSpawner_A.SpawnImmediate(0);
		Frames(3);
		return Live<Spunge>().Single();
	}

	/// <summary>
	/// Works like SpawnSpunge but uses the bomb spawner, and it likewise needs no other live bomb.
	/// </summary>
	Bomb SpawnBomb()
	{
		WaveManager.instance.bombSpawner.SpawnImmediate(0);
		Frames(3);
		return Live<Bomb>().Single();
	}

	/// <summary>One sucker ship comes, and no other after it.</summary>
	SuckerShip SpawnSuckerShip()
	{
		// The cap is raised only until one ship is active and is then set back to zero, so the
		// short delay cannot bring a second ship.
		SuckerShipSpawner.instance.maxActiveShips = 1;
		SuckerShipSpawner.instance.spawnDelay = 0.1f;
		Until(() => SuckerShipSpawner.instance.activeShips == 1);
		SuckerShipSpawner.instance.maxActiveShips = 0;
		return Live<SuckerShip>().Single();
	}

	[Fact]
	public void ASpungeSoaksWaterThenEscapesWithIt()
	{
		PlayToWave();
		var spunge = SpawnSpunge();
		Until(() => spunge.state == Spunge.SpungeState.Soaking);
		Seconds(2);
		Assert.True(WaterVolume.remainingWater < 100);
		// While soaking, every unit taken from the pool is expected to be counted as pending, and
		// that amount equals the spunge's full capacity.
		Assert.Equal(100 - WaterVolume.remainingWater, WaterVolume.potentialWaterCount, 3);
		Assert.Equal(spunge.capacity, WaterVolume.potentialWaterCount, 3);

		Until(() => spunge.state == Spunge.SpungeState.Escape);
		Until(() => !spunge.gameObject.activeSelf);
		Assert.Equal(0, WaterVolume.potentialWaterCount, 3);
		// Together with the capacity check, this means a full spunge carries off 3 of the starting
		// 100, which leaves 97 for the HUD to print.
		Assert.Equal(97, WaterVolume.remainingWater, 1);
		Assert.Equal(0, WaveManager.instance.spungeSpawner_A.activeObjects);
		Assert.Contains("Canvas/HUD/GameScreen/Water: 97%", output.ToString());
	}

	[Fact]
	public void AKilledSpungeGivesItsWaterBackAndCounts()
	{
		PlayToWave();
		var spunge = SpawnSpunge();
		Until(() => spunge.state == Spunge.SpungeState.Soaking);
		Seconds(2);
		float held = spunge.capacity, left = WaterVolume.remainingWater;

		spunge.Damage();
		Assert.True(WaterVolume.instance.returningWater);
		// Right after the kill the water is returning but not yet added, so the total only grows
		// during the following second.
		Assert.Equal(left, WaterVolume.remainingWater);
		Seconds(1);
		Assert.False(WaterVolume.instance.returningWater);
		Assert.Equal(left + held, WaterVolume.remainingWater, 3);
		Assert.Equal(0, WaterVolume.potentialWaterCount, 3);
		Assert.Equal(10, GameData.GetScore());
		Assert.Contains(Live<PointLabel>(), l => l.label.text == "10");

		GameData.ApplyAchievements();
		Assert.Equal(0.5, GooglePlayGames.PlayGamesPlatform.Instance.achievements[AchievementId.spungebronze], 3);
	}

	[Fact]
	public void RankAndXpShowWhenTheGameScreenComesAndAsPointsAreWon()
	{
		// Starting at 95 of 100 XP, one 10-point kill gives 105. That fills rank 1 and carries 5
		// into rank 2, whose bar reads 5 of 150.
		GameData.playerXP = 95;
		PlayToWave();
		Assert.Equal("95 / 100", Text("GameScreen/XP"));
		SpawnSpunge().Damage();
		Frames(1);
		Assert.Equal("rank - 2", Text("GameScreen/Level"));
		Assert.Equal("5 / 150", Text("GameScreen/XP"));

		Input.PressKey(KeyCode.Escape);
		Frames(1);
		Press("Canvas/HUD/PausedScreen/RestartButton");
		Until(() => !GameManager.gameStarted, 2);
		Frames(2);
		PlayToWave();
		// After the restart the XP bar still shows the carried-over value, so XP outlives the game
		// that earned it.
		Assert.Equal("5 / 150", Text("GameScreen/XP"));
	}

	[Fact]
	public void ASuckerShipSucksWhileItsPipeIsOutAndLeavesWithTheWater()
	{
		PlayToWave();
		var ship = SpawnSuckerShip();
		Until(() => ship.water > 0);
		Assert.True(WaterVolume.remainingWater < 100);

		Until(() => !ship.gameObject.activeSelf);
		Assert.Equal(0, SuckerShipSpawner.instance.activeShips);
		// A ship that escapes is expected to take 10 units, unlike the 3 taken by a spunge.
		Assert.Equal(90, WaterVolume.remainingWater, 1);
		Assert.Equal(0, WaterVolume.potentialWaterCount, 3);
	}

	[Fact]
	public void AShotDownSuckerShipReturnsItsWaterAndDropsACrate()
	{
		PlayToWave();
		var ship = SpawnSuckerShip();
		Until(() => ship.water >= 2);
		float held = ship.water;
		// Calling Damage more times than the ship has hitpoints leaves it dead no matter how the
		// hits are counted.
		for (int i = 0; i < ship.hitpoints + 5; i++) ship.Damage();
		Seconds(1);

		Assert.True(ship.dead);
		// None of the sucked water is lost for good, so whatever is not back in the pool must
		// still be pending.
		Assert.Equal(100 - 0.0, WaterVolume.remainingWater + WaterVolume.potentialWaterCount, 1);
		Assert.Equal(50, GameData.GetScore());
		Assert.Single(Live<CratePickup>());
		GameData.ApplyAchievements();
		Assert.Equal(4, GooglePlayGames.PlayGamesPlatform.Instance.achievements[AchievementId.suckerbronze], 3);

		// The wreck falls through the pool's floor and out of play.
		Until(() => SuckerShipSpawner.instance.activeShips == 0);
	}

	[Fact]
	public void AnExplodingBombTakesLessWaterTheHigherItIs()
	{
		PlayToWave();
		var bomb = SpawnBomb();
		// Holding the bomb kinematic and still at a fixed height makes the loss depend only on
		// that height: at 6.5 it takes 12.5 units, and the label is expected to read -12.
		bomb.rBody.isKinematic = true;
		bomb.rBody.velocity = Vector2.zero;
		bomb.xForm.position = new Vector3(0, 6.5f, 0);
		Until(() => bomb.dead, 8);
		Assert.Equal(87.5f, WaterVolume.remainingWater, 2);
		Assert.Contains("Canvas/HUD/GameScreen/WaterChange/Text: -12", output.ToString());
	}

	[Fact]
	public void AShotDownSpungeShipGivesItsWaterAndCountsAsAMotherShip()
	{
		PlayToWave();
		// This drops the pool to 60, so the later 75 means the shot-down mother ship and its
		// spunges give back 15 units.
		WaterVolume.instance.LoseWater(40, 0);
		var root = GameObject.Find("SpungeShipEasyController").GetComponent<SpungeShipController>().spungeShip;
		Frames(2);
		root.SetActive(true);
		Seconds(2);
		Assert.NotEmpty(Live<Spunge>());

		var ship = root.GetComponent<SpungeShip>();
		for (int i = 0; i < 10; i++) ship.Damage(ship.xForm.position);
		Assert.True(ship.dead);
		Seconds(1);
		Assert.Equal(75, WaterVolume.remainingWater, 1);
		GameData.ApplyAchievements();
		Assert.Equal(10, GooglePlayGames.PlayGamesPlatform.Instance.achievements[AchievementId.motherbronze], 3);
	}

	[Fact]
	public void TheGameEndsOnlyWhenNoWaterIsLeftPendingOrReturning()
	{
		PlayToWave();
		WaterVolume.instance.LoseWater(100, 0);
		// Pending water is a static field set directly here, so a value of 2 alone keeps the game
		// alive at zero water.
		WaterVolume.potentialWaterCount = 2;
		Frames(2);
		Assert.False(GameManager.gameOver);

		WaterVolume.potentialWaterCount = 0;
		// A return of zero still marks water as returning for a moment, which delays game over
		// until it finishes.
		WaterVolume.instance.ReturnWater(0, 0);
		Frames(2);
		Assert.False(GameManager.gameOver);

		Seconds(1);
		Assert.True(GameManager.gameOver);
		Assert.Equal(HUDManager.Screen.GameOver, HUDManager.instance.GetCurrentScreen());
		Assert.True(GameData.GetFlag(GameData.GameFlag.FirstGamePlayed));
		Assert.Equal(GameObject.Find("GameManager").GetComponent<GameManager>().endSound, GameObject.Find("GameManager").GetComponent<AudioSource>().clip);
		Assert.Contains("event,Game,GameOver,Wave_01,0", Analytics().hits);
	}

	[Fact]
	public void SpungesSoakingTogetherLeaveNothingPendingAndTheGameEnds()
	{
		PlayToWave();
		WaterVolume.instance.LoseWater(96, 0);
		// i % 2 alternates spawn indexes 0 and 1, so the three spunges do not all start at the
		// same point.
		for (int i = 0; i < 3; i++) WaveManager.instance.spungeSpawner_A.SpawnImmediate(i % 2);
		Until(() => Live<Spunge>().Length == 3 && Live<Spunge>().All(s => s.state == Spunge.SpungeState.Soaking));
		Until(() => Live<Spunge>().Length == 0);
		Assert.Equal(0.0f, WaterVolume.potentialWaterCount);
		// With only 4 units left, three soaking spunges drain the pool, and once they are gone
		// nothing is pending.
		Until(() => GameManager.gameOver, 3);
	}

	[Fact]
	public void AWaveCompletesOnceAllHaveGoneAndEveryFifthBringsTheBanner()
	{
		WaveManager.instance.waveDuration = 2;
		PlayToWave();
		Assert.Equal("Wave-1", WaveManager.instance.currentWaveText.text);
		var spunge = SpawnSpunge();
		// Setting the stage to 5 makes the ending wave the fifth, which brings the reward banner
		// and moves the next wave to 6.
		WaveManager.instance.waveStage = 5;
		Seconds(3);
		// The wave time has run out, but a live spunge keeps the wave from completing until it is
		// killed.
		Assert.False(WaveManager.instance.waveActive);
		Assert.False(WaveManager.instance.waveLabelRoot.activeSelf);

		spunge.Damage();
		Seconds(2);
		Assert.Equal("Wave\nComplete!", WaveManager.instance.waveText.text);
		Seconds(3);
		Assert.Equal("you defeated\nspunge force 5!", WaveManager.instance.rewardText.text);
		Assert.True(WaveManager.instance.waveRewardRoot.activeInHierarchy);
		Seconds(6.5f);
		Assert.Equal("Wave-6", WaveManager.instance.currentWaveText.text);
		Assert.True(WaveManager.instance.waveActive);
		Assert.Equal(6, GameData.waveReached);
	}

	[Fact]
	public void ASpawnerOverItsCapHoldsItsCycles()
	{
		PlayToWave();
		var spawner = WaveManager.instance.spungeSpawner_A;
		spawner.maxActiveObjects = 1;
		// SpawnImmediate is expected to ignore the cap of 1, which leaves two spunges live before
		// the spawner runs on its own.
		for (int i = 0; i < 2; i++) { spawner.SpawnImmediate(i); Frames(3); }
		spawner.externalControlled = false;
		Frames(1);
		Seconds(spawner.delayTime + 1);
		Assert.True(WaveManager.instance.waveActive);
		Assert.Equal(2, Live<Spunge>().Length);
	}

	[Fact]
	public void ADraggedSpungeIsFlungAndLetGoAtTheSideOfTheScreen()
	{
		PlayToWave();
		var spunge = SpawnSpunge();
		Until(() => spunge.state == Spunge.SpungeState.Soaking);
		Vector2 at = ScreenOf(spunge.xForm.position);
		Frames(30);

		Input.SetTouch(at, TouchPhase.Began); Frames(1);
		Assert.True(spunge.held);
		// Four upward moves of 8 pixels, one per frame, make a 32-pixel flick, and releasing it
		// gives the spunge an upward velocity.
		for (int i = 1; i <= 4; i++) { Input.SetTouch(at + new Vector2(0, 8 * i), TouchPhase.Moved); Frames(1); }
		Input.SetTouch(at + new Vector2(0, 32), TouchPhase.Ended); Frames(1);
		Assert.False(spunge.held);
		Assert.True(spunge.rBody.velocity.y > 5);
		Assert.Equal(Spunge.SpungeState.Falling, spunge.state);

		// Dragged into the wall at the side, it is let go mid-drag.
		Until(() => spunge.state == Spunge.SpungeState.Soaking);
		Frames(30);
		at = ScreenOf(spunge.xForm.position);
		Input.SetTouch(at, TouchPhase.Began); Frames(1);
		// The wall's world x of 13.8 is turned into screen space, and the drag runs in ten steps
		// to 10 pixels past it. The loop stops as soon as the spunge is let go.
		float wall = ScreenOf(new Vector3(13.8f, 0, 0)).x;
		for (int i = 1; i <= 10 && spunge.held; i++) { Input.SetTouch(new Vector2(at.x + (wall + 10 - at.x) * i / 10, at.y), TouchPhase.Moved); Frames(1); }
		Assert.False(spunge.held);
		Assert.Null(GameManager.instance.currentSpunge);
		Input.SetTouch(new Vector2(wall, at.y), TouchPhase.Ended); Frames(1);
	}

	[Fact]
	public void ABombThatLeavesTheScreenIsDefusedForPoints()
	{
		PlayToWave();
		var bomb = SpawnBomb();
		bomb.rBody.isKinematic = true;
		bomb.xForm.position = new Vector3(0, 5, 0);
		Frames(2);
		// The bomb was on screen at (0,5), so moving it to x 30 counts as leaving the screen,
		// which defuses it for 25 points.
		bomb.xForm.position = new Vector3(30, 5, 0);
		Frames(2);

		Assert.False(bomb.gameObject.activeSelf);
		Assert.Equal(25, GameData.GetScore());
		Assert.Equal(0, WaveManager.instance.bombSpawner.activeObjects);
		Assert.Equal(100, WaterVolume.remainingWater);

		// One that never comes on screen explodes there and earns nothing.
		bomb = SpawnBomb();
		bomb.rBody.isKinematic = true;
		bomb.xForm.position = new Vector3(30, 5, 0);
		Until(() => !bomb.gameObject.activeSelf, 4);
		Assert.True(bomb.dead);
		Assert.Equal(25, GameData.GetScore());
	}

	[Fact]
	public void ABombLeftAloneFloatsInThePoolUntilItExplodes()
	{
		PlayToWave();
		var spunge = SpawnSpunge();
		Until(() => spunge.state == Spunge.SpungeState.Soaking);
		var bomb = SpawnBomb();
		Until(() => bomb.dead || !bomb.gameObject.activeSelf, 10);

		Assert.True(bomb.dead);
		Assert.Equal(0, GameData.GetScore());
		// The HUD shows a whole number, so the range lets the real loss exceed the label by up to
		// one unit.
		int lost = -int.Parse(Text("GameScreen/WaterChange/Text"));
		Assert.InRange(100 - WaterVolume.remainingWater - WaterVolume.potentialWaterCount, lost, lost + 1);

		// The exploded bomb sinks out of play; the blast leaves the spunge free to escape once it is full.
		Until(() => WaveManager.instance.bombSpawner.activeObjects == 0);
		Until(() => !spunge.gameObject.activeSelf);
	}
}
