// The game scene, built in code as the engine would load it from the scene file: every object the
// scripts find by name, the singletons, the 14 characters, the HUD with its nine screens, the
// spawners and spunge ships, template objects for everything pooled (as prefabs), blank placeholder
// art and clips, and the buttons wired as the scene wires them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Everything here is static. Register hands Build to the engine as a delegate instead of calling
/// it, and Build then creates the scene top-down through the small helpers. Wherever one part looks
/// up another by name or path, the order of the calls inside Build matters.
/// </summary>
public static class GameScene
{
	/// <summary>
	/// Program.Boot loads the scene by this name, so renaming it here also changes the name the
	/// loader asks for.
	/// </summary>
	public const string NAME = "Game";
	public const int INDEX = 2;

	/// <summary>
	/// These are layer numbers, not masks. Mask turns them into bits, so SPUNGE_LAYER 8 becomes 1
	/// &lt;&lt; 8 = 256. UI_LAYER is set on every object that UI makes.
	/// </summary>
	public const int WATER_LAYER = 4, UI_LAYER = 5, SPUNGE_LAYER = 8, SUCKER_LAYER = 9, PICKUP_LAYER = 10;

	/// <summary>
	/// Three arrays built in Build share this order: the backgrounds, CharacterSelection.chars and
	/// the bubble colors. Entry i of each belongs to the same character, so inserting a name shifts
	/// all three together.
	/// </summary>
	static readonly string[] characters = {
		"Beaver", "Fairy", "Spaceballer", "Frankenstein", "GrumpyCat", "Hippie", "Invader", "Knight",
		"Mexican", "Monkey", "Ninja", "Skeleton", "Unicorn", "Viking" };

	/// <summary>Registers the scene under its name as build index 2.</summary>
	public static void Register()
	{
		Engine.RegisterScene(NAME, INDEX, Build);
	}

	// ---- helpers ----

	static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, bool active = true)
	{
		var go = new GameObject(name);
		// The parent is attached before the position is set, so x and y are local to the parent;
		// with no parent they are world coordinates. z is always 0, the plane in front of which
		// the camera sits at z -10.
		if (parent != null) go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, 0);
		// Activation comes last, after parenting. An object built with active false, or under an
		// inactive parent such as Templates, stays out of the active hierarchy.
		go.SetActive(active);
		return go;
	}

	static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

	/// <summary>
	/// Each call makes a new Sprite named after the art and carrying the given size, so two calls
	/// with the same name still give two separate sprites.
	/// </summary>
	static Sprite Art(string name, float w = 1, float h = 1) { return new Sprite(name) { size = new Vector2(w, h) }; }

	static SpriteRenderer Sprite(GameObject go, string art, float w = 1, float h = 1)
	{
		var sr = Add<SpriteRenderer>(go);
		sr.sprite = Art(art, w, h);
		return sr;
	}

	/// <summary>
	/// Adds a RectTransform and puts the object on UI_LAYER. Its local position stays at 0,0, since
	/// UI takes no coordinates.
	/// </summary>
	static GameObject UI(string name, Transform parent, bool active = true)
	{
		var go = Obj(name, parent, 0, 0, active);
		go.AddComponent<RectTransform>();
		go.layer = UI_LAYER;
		return go;
	}

	static Text Label(string name, Transform parent, string text)
	{
		var t = Add<Text>(UI(name, parent));
		t.text = text;
		return t;
	}

	static Image Picture(string name, Transform parent, bool active = true)
	{
		var i = Add<Image>(UI(name, parent, active));
		i.sprite = Art(name);
		return i;
	}

	/// <summary>
	/// A button is an Image named after the button, a child called Text that holds the caption, and
	/// the Button component. The Button is added last and is what the caller gets back to wire
	/// onClick.
	/// </summary>
	static Button Press(string name, Transform parent, string caption)
	{
		var go = UI(name, parent);
		Add<Image>(go).sprite = Art(name);
		Label("Text", go.transform, caption);
		return Add<Button>(go);
	}

	static Animator Anim(GameObject go) { return Add<Animator>(go); }

	static AudioClip Clip(string name, float length = 1) { return new AudioClip(name, length); }

	static Rigidbody2D Body(GameObject go, float gravity = 1, float drag = 0)
	{
		var rb = Add<Rigidbody2D>(go);
		rb.gravityScale = gravity;
		rb.drag = drag;
		return rb;
	}

	/// <summary>
	/// The layer and the optional tag are set on the whole object before the collider is added. The
	/// layer is what the Mask values in Build select. A null tag leaves the object's tag as it was.
	/// </summary>
	static T Collider<T>(GameObject go, int layer, string tag = null) where T : Collider2D
	{
		go.layer = layer;
		if (tag != null) go.tag = tag;
		return Add<T>(go);
	}

	static ParticleSystem Particles(string name, Transform parent, bool active = true)
	{
		return Add<ParticleSystem>(Obj(name, parent, 0, 0, active));
	}

	/// <summary>
	/// ORs one bit per layer into a start value of 0. For example, Mask(8, 9, 10) gives 256 | 512 |
	/// 1024 = 1792, and passing no layers gives 0.
	/// </summary>
	static LayerMask Mask(params int[] layers) { return layers.Aggregate(0, (m, l) => m | (1 << l)); }

	// ---- the scene ----

	static void Build()
	{
		// An inactive root. Every template parented here is inactive in the hierarchy, as a prefab
		// is, and serves only as the object handed to the pools and spawners.
		Transform templates = Obj("Templates", null, 0, 0, false).transform;

		// Camera, music, the game manager and the singletons the others look up in Awake.
		GameObject cam = Obj("Main Camera", null, 0, 0);
		cam.tag = "MainCamera";
		// z -10 puts the camera in front of the z 0 plane on which Obj places everything.
		cam.transform.position = new Vector3(0, 0, -10);
		// Camera.main is assigned explicitly rather than found through the MainCamera tag set
		// above.
		Camera.main = Add<Camera>(cam);
		Add<CameraManager>(cam);
		Add<Letterboxing>(cam);

		GameObject musicGO = Obj("Music");
		var music = Add<AudioSource>(musicGO);
		music.clip = Clip("music", 95);
		music.loop = true;

		GameObject gmGO = Obj("GameManager");
		var gm = Add<GameManager>(gmGO);
		Add<AudioSource>(gmGO);
		gm.startSound = Clip("start", 1.5f);
		gm.endSound = Clip("end", 2.5f);
		// Each of these masks holds a single layer, unlike the beam's and the projectile's masks,
		// which combine three.
		gm.spungeMask = Mask(SPUNGE_LAYER);
		gm.suckerMask = Mask(SUCKER_LAYER);
		gm.pickupMask = Mask(PICKUP_LAYER);
		gm.bombPos = Obj("BombPos", null, 0, 8).transform;
		gm.sunDisc = Obj("SunDisc", null, 8, 9).transform;
		gm.letterBoxes = Obj("LetterBoxes");
		gm.waterShip = Obj("WaterShip", null, 0, 1, false);
		Sprite(gm.waterShip, "watership", 3, 1.5f);

		GameObject bombFX = Obj("WaterBombFX", null, 0, 0, false);
		Add<ParticleSystem>(bombFX);
		gm.waterBombFX = bombFX;

		Add<WaterVolume>(Obj("WaterVolume", null, 0, -1.5f));
		Add<Water>(Obj("Water"));
		// The pool's floor holds a bomb in view while its collider is on; an exploded bomb sinks through.
		Add<BoxCollider2D>(Obj("PoolFloor", null, 0, -5.75f)).size = new Vector2(27.2f, 4);
		Add<TimeScaleController>(Obj("TimeScaleController"));

		GameObject audioGO = Obj("AudioManager");
		Add<AudioSource>(audioGO);
		var audio = Add<AudioManager>(audioGO);
		// Builds one clip per SoundType name, in declaration order, so clip i lines up with the
		// enum value at position i.
		audio.clips = Enum.GetNames(typeof(AudioManager.SoundType)).Select(n => Clip(n)).ToArray();

		GameObject fxGO = Obj("FXManager");
		var fx = Add<FXManager>(fxGO);
		// Each effect template sits under Templates with its count set beside it; the seven counts
		// total 25.
		fx.hitClubEffect = Particles("HitEffect", templates).gameObject; fx.numHitEffects = 5;
		fx.timePickupEffect = Particles("TimePickupEffect", templates).gameObject; fx.numtimePickupEffects = 2;
		fx.waterPickupEffect = Particles("WaterPickupEffect", templates).gameObject; fx.numWaterPickupEffects = 2;
		fx.tokenPickupEffect = Particles("TokenPickupEffect", templates).gameObject; fx.numTokenPickupEffects = 3;
		fx.explosionEffect = Particles("ExplosionEffect", templates).gameObject; fx.numExplosionEffects = 4;
		fx.crateDebrisEffect = Particles("CrateDebrisEffect", templates).gameObject; fx.numCrateDebrisEffects = 3;
		fx.spungeDebrisEffect = Particles("SpungeDebrisEffect", templates).gameObject; fx.numSpungeDebrisEffects = 6;

		GameObject bombFade = Obj("BombFade");
		Anim(bombFade);
		Add<AudioSource>(bombFade).clip = Clip("alert", 1);
		// The fade sprite is 28 by 16, the same size as each background. Its renderer starts
		// disabled while the object itself stays active.
		Sprite(bombFade, "bombfade", 28, 16).enabled = false;

		// Nothing here keeps a reference to BeamSmoke; it can be reached only through its name.
		Particles("BeamSmoke", null);
		GameObject beamGO = Obj("BeamLazer");
		Add<AudioSource>(beamGO);
		var beam = Add<BeamLazer>(beamGO);
		// This mask covers the spunge, sucker and pickup layers. That includes bombs, which sit on
		// SPUNGE_LAYER, and both kinds of ship body, which sit on SUCKER_LAYER.
		beam.targetMask = Mask(SPUNGE_LAYER, SUCKER_LAYER, PICKUP_LAYER);
		beam.startClip = Clip("beamstart", 0.5f);
		beam.loopClip = Clip("beamloop", 2);
		beam.endClip = Clip("beamend", 0.5f);

		// This object must exist before the characters are built further down, because Character
		// finds it with GameObject.Find by this exact name. All 14 barrels aim at this one object.
		var aimGO = Obj("PlayerAimTarget", null, 0, 4);
		Add<AimTarget>(aimGO);

		// Projectiles.
		GameObject shot = Obj("Projectile", templates);
		Sprite(shot, "projectile", 0.3f, 0.3f);
		var projectile = Add<Projectile>(shot);
		projectile.targetMask = Mask(SPUNGE_LAYER, SUCKER_LAYER, PICKUP_LAYER);
		GameObject poolGO = Obj("ProjectilePool");
		// The pool gets the inactive template under Templates, not a live projectile.
		Add<ProjectilePool>(poolGO).projectilePrefab = shot;

		// The canvas and its HUD.
		GameObject canvasGO = Obj("Canvas");
		var canvasRect = canvasGO.AddComponent<RectTransform>();
		// 1280 by 720 is the canvas size the HUD is laid out against.
		canvasRect.sizeDelta = new Vector2(1280, 720);
		Add<Canvas>(canvasGO);
		Add<SpungeCanvasScaler>(canvasGO);
		Transform canvas = canvasGO.transform;
		// BuildHUD must run before the WaveManager lookups below, because they reach into its
		// objects by path.
		BuildHUD(canvas, templates);

		// Enemies and waves.
		var waves = Add<WaveManager>(Obj("WaveManager"));
		// Transform.Find returns null for a missing path. Renaming any object in BuildHUD that
		// these paths name makes the following lines throw a NullReferenceException while the
		// scene builds.
		var hud = canvas.Find("HUD/GameScreen");
		waves.waveRewardRoot = hud.Find("WaveReward").gameObject;
		waves.rewardText = hud.Find("WaveReward/Text").GetComponent<Text>();
		waves.waveLabelRoot = hud.Find("WaveLabel").gameObject;
		waves.waveText = hud.Find("WaveLabel/Text").GetComponent<Text>();
		waves.waveTimerObject = hud.Find("WaveTimer").gameObject;
		waves.timerImage = hud.Find("WaveTimer/Fill").GetComponent<Image>();
		waves.timeText = hud.Find("WaveTimer/Time").GetComponent<Text>();
		waves.currentWaveText = hud.Find("CurrentWave").GetComponent<Text>();
		waves.waveDuration = 30;
		BuildSpawners(waves, templates);

		var suckers = Add<SuckerShipSpawner>(Obj("SuckerShipSpawner"));
		suckers.shipPrefab = SuckerShipTemplate(templates);
		suckers.spawnDelay = 12;
		// The spawner object sits at the origin, so these local positions are also world
		// positions: 16 units to either side at height 8.
		suckers.spawnPoints = new[] { Obj("SuckerSpawnLeft", suckers.transform, -16, 8).transform, Obj("SuckerSpawnRight", suckers.transform, 16, 8).transform };

		BuildPickups(templates);

		// A spunge or bomb dragged past the side of the screen is let go.
		foreach (int side in new[] { -1, 1 })
		{
			GameObject wall = Obj(side < 0 ? "DragWallLeft" : "DragWallRight", null, side * 13.8f, 5);
			var box = Add<BoxCollider2D>(wall);
			box.isTrigger = true;
			box.size = new Vector2(0.4f, 30);
			Add<DragPenetrationTrigger>(wall);
		}

		// Background, characters, decor.
		GameObject bgGO = Obj("Background", null, 0, 4);
		var backgrounds = Add<BackgroundSelection>(bgGO);
		backgrounds.background = Add<SpriteRenderer>(bgGO);
		// Makes one 28 by 16 background per character, in the order of the characters array.
		backgrounds.backgrounds = characters.Select(c => Art("background_" + c, 28, 16)).ToArray();

		var selection = Add<CharacterSelection>(Obj("CharacterSelection"));
		// CharacterInfo i takes the same Sprite object that BackgroundSelection holds at index i.
		// Character(c) builds that character's whole inactive hierarchy here, 14 times over.
		selection.chars = characters.Select((c, i) => new CharacterInfo { name = c, prefab = Character(c), background = backgrounds.backgrounds[i] }).ToArray();

		var sun = Add<OscillatingMover>(Obj("Sun", null, 8, 9));
		// Each mover's posOffset matches its starting height: 9 for the sun and 10 for the cloud.
		sun.speed = 0.1f; sun.height = 0.5f; sun.posOffset = new Vector3(0, 9, 0);
		Sprite(sun.gameObject, "sun", 2, 2);
		var cloud = Add<OscillatingMover>(Obj("Cloud", null, -6, 10));
		cloud.speed = 0.2f; cloud.height = 0.3f; cloud.posOffset = new Vector3(0, 10, 0); cloud.randomPhase = true;
		Sprite(cloud.gameObject, "cloud", 3, 1);
		var bubbles = Particles("Bubbles", null);
		// Red rises with the index: Beaver gets i / 14 = 0, and Viking, at index 13, gets about
		// 0.93. Green and blue are fixed.
		Add<ParticleSceneColor>(bubbles.gameObject).colors = characters.Select((c, i) => new Color(i / 14f, 0.6f, 1)).ToArray();

		Add<GoogleAnalyticsV4>(Obj("GoogleAnalytics"));

		GameObject loading = Obj("LoadingObject", null, 0, 0, false);
		Add<LoadingObject>(loading);
		Label("Text", loading.transform, "Loading...");
		// The loading object starts inactive and is handed to GameManager.
		gm.loadingObject = loading;
	}

	static void BuildHUD(Transform canvas, Transform templates)
	{
		// HUD gets nine screen children, and every one is created inactive. Which screen shows is
		// left to HUDManager and the buttons wired below.
		GameObject hudGO = UI("HUD", canvas);
		Add<HUDManager>(hudGO);
		Transform hud = hudGO.transform;

		// Start screen: play shows the game screen and starts the game.
		Transform start = UI("StartScreen", hud, false).transform;
		Label("Title", start, "Guard the Pool");
		var play = Press("PlayButton", start, "Play");
		// Inside this one listener, the screen switch runs before StartGame.
		play.onClick.AddListener(() =>
		{
			HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
			GameManager.instance.StartGame();
		});
		var characterButton = Press("CharacterButton", start, "Characters");
		characterButton.onClick.AddListener(() => HUDManager.instance.GoToScreen(HUDManager.Screen.Character));

		// Character screen: previous and next.
		Transform chars = UI("CharacterScreen", hud, false).transform;
		var prev = Press("PreviousButton", chars, "<");
		var next = Press("NextButton", chars, ">");
		var back = Press("BackButton", chars, "Back");
		// The sound component lives only on PreviousButton, yet both arrow buttons call its
		// PlaySound. Each arrow's listeners run in the order they were added: the selection first,
		// then the sound.
		var navSound = Add<PlaySoundEffect>(prev.gameObject);
		navSound.sound = AudioManager.SoundType.UiMenuNavOpen;
		prev.onClick.AddListener(() => CharacterSelection.instance.SelectPreviousCharacter());
		prev.onClick.AddListener(navSound.PlaySound);
		next.onClick.AddListener(() => CharacterSelection.instance.SelectNextCharacter());
		next.onClick.AddListener(navSound.PlaySound);
		back.onClick.AddListener(() => HUDManager.instance.GoToScreen(HUDManager.Screen.Start));

		UI("ArmoryShop", hud, false);

		// Game screen.
		GameObject gameGO = UI("GameScreen", hud, false);
		Transform game = gameGO.transform;
		var screen = Add<GameScreen>(gameGO);
		screen.scoreLabel = Label("Score", game, "0");
		screen.multiplierLabel = Label("Multiplier", game, "x1");
		screen.waterLabel = Label("Water", game, "100%");
		screen.waterLevelImage = Picture("WaterLevel", game);
		GameObject waterChange = UI("WaterChange", game);
		screen.spungeScoreAnimator = Anim(waterChange);
		screen.pointsLabel = Label("Text", waterChange.transform, "");
		screen.levelLabel = Label("Level", game, "rank - 1");
		screen.xpLabel = Label("XP", game, "0 / 100");
		screen.xpProgressbar = Picture("XPBar", game);
		// Each tip keeps its label under a Root child that sits between the tip and the text.
		Transform pickupTip = UI("PickupTip", game).transform;
		Label("Text", UI("Root", pickupTip).transform, "Tap it!");
		Transform bombTip = UI("BombTip", game).transform;
		Label("Text", UI("Root", bombTip).transform, "Flick the bomb away!");
		Label("Text", UI("Token", game).transform, "0");
		Press("PauseButton", game, "||");
		Transform waterAd = UI("WaterAd", game, false).transform;
		Press("Button", waterAd, "Watch a video for water");
		// WaveReward, WaveLabel, WaveTimer with its Fill and Time, and CurrentWave are the paths
		// Build looks up for WaveManager. All of them except CurrentWave start inactive.
		Transform reward = UI("WaveReward", game, false).transform;
		Label("Text", reward, "");
		Transform waveLabel = UI("WaveLabel", game, false).transform;
		Label("Text", waveLabel, "");
		Transform timer = UI("WaveTimer", game, false).transform;
		Picture("Fill", timer);
		Label("Time", timer, "");
		Label("CurrentWave", game, "");

		var armory = Add<Armory>(Obj("Armory"));
		// Makes one inactive timer root per PowerupType name, each holding one Fill image, so
		// timerRoots[i] and timerImages[i] belong to the same powerup. The Armory object itself
		// sits outside the canvas.
		string[] powerups = Enum.GetNames(typeof(Armory.PowerupType));
		armory.timerRoots = powerups.Select(p => UI(p + "Timer", game, false)).ToArray();
		armory.timerImages = armory.timerRoots.Select(r => Picture("Fill", r.transform)).ToArray();

		// Paused and game-over screens.
		Transform paused = UI("PausedScreen", hud, false).transform;
		Label("Title", paused, "Paused");
		Press("ResumeButton", paused, "Resume").onClick.AddListener(() => GameManager.instance.PauseGame());
		Press("RestartButton", paused, "Restart").onClick.AddListener(() => GameManager.instance.Restart());
		Transform over = UI("GameOverScreen", hud, false).transform;
		Label("Title", over, "Game Over");
		Press("RestartButton", over, "Play Again").onClick.AddListener(() => GameManager.instance.Restart());

		UI("PrizeScreen", hud, false);
		UI("SettingsScreen", hud, false);
		UI("CreditsScreen", hud, false);

		// Point labels, the fader and the Play Games dialog.
		GameObject labelTemplate = UI("PointLabel", templates);
		Anim(labelTemplate);
		Label("Text", labelTemplate.transform, "");
		Add<PointLabel>(labelTemplate);
		// The PointLabels container is on the canvas and active, while its template stays under
		// Templates.
		var labels = Add<PointLabelManager>(UI("PointLabels", canvas));
		labels.labelPrefab = labelTemplate;

		var fader = Add<ScreenFader>(Obj("ScreenFader"));
		// The fader's Image is a child of the canvas and starts inactive. The ScreenFader
		// component itself is on a separate object outside the canvas.
		fader.fadeImage = Picture("Fader", canvas, false);

		GameObject dialog = UI("PlayGamesDialog", canvas, false);
		Transform body = UI("Body", dialog.transform).transform;
		Press("Achievements", body, "Achievements");
		Press("Leaderboards", body, "Leaderboards");
		Press("SavedGames", body, "Saved Games");
		Press("SignOut", body, "Sign Out");
		// The dialog component is added only after Body and its four buttons exist, on a dialog
		// that starts inactive.
		Add<PlayGamesDialog>(dialog);
	}

	/// <summary>
	/// Every spunge kind shares the same build: a radius 0.5 circle on SPUNGE_LAYER tagged Spunge,
	/// and a body whose gravity scale is the only physics setting that differs. It also gets a
	/// sprite named after the template and a splasher with a fake downward speed of 10.
	/// </summary>
	static GameObject SpungeTemplate(Transform templates, string name, TrackedKillType kind, int hitpoints, int points, float gravity)
	{
		GameObject go = Obj(name, templates);
		Collider<CircleCollider2D>(go, SPUNGE_LAYER, "Spunge").radius = 0.5f;
		Body(go, gravity);
		Sprite(go, name);
		var spunge = Add<Spunge>(go);
		spunge.killType = kind;
		spunge.hitpoints = hitpoints;
		spunge.scorePoints = points;
		Add<PhysicsSplasher>(go).fakeVelocity = new Vector2(0, -10);
		return go;
	}

	static ObjectSpawner Spawner(string name, Transform parent, GameObject[] objects, WaveSpawnSettings[] settings, int maxObjects, SpawnPoint[] points, bool external = false)
	{
		var s = Add<ObjectSpawner>(Obj(name, parent));
		s.spawnObjects = objects;
		s.spawnSettings = settings;
		s.maxObjects = maxObjects;
		s.spawnPoints = points;
		s.externalControlled = external;
		// externalControlled and addAngularVelocity are always opposite, so a spawner driven from
		// outside adds no spin. The ship spawners pass null points, which SpungeShip later fills
		// with the tube points.
		s.addAngularVelocity = !external;
		return s;
	}

	static SpawnPoint Point(string name, Transform parent, float x, float y, float angle, SpawnPoint.SpawnDirection dir)
	{
		GameObject go = Obj(name, parent, x, y);
		// The angle is a rotation about z, in degrees.
		go.transform.localEulerAngles = new Vector3(0, 0, angle);
		var p = Add<SpawnPoint>(go);
		p.direction = dir;
		return p;
	}

	static WaveSpawnSettings[] Settings(int[] possible, float[] cycles, float minVelocity, float maxVelocity)
	{
		// Entry i pairs possible[i] with cycles[i], so cycles must be at least as long as possible
		// or the indexing throws. Spacing is fixed at 0.5, and both speeds are shared by every
		// entry. For spungeWaves, entry 2 gives 3 possible spawns and maxSpawns 7.
		return possible.Select((n, i) => new WaveSpawnSettings { numPossibleSpawns = n, maxSpawns = cycles[i], spacingDelay = 0.5f, minVelocity = minVelocity, maxVelocity = maxVelocity }).ToArray();
	}

	static void BuildSpawners(WaveManager waves, Transform templates)
	{
		Transform t = waves.transform;
		// A plain spunge has 1 hitpoint and gives 10 points, and an armour spunge has 3 hitpoints
		// and gives 25. A hot air spunge has 1 hitpoint, gives 15 points and has a gravity scale
		// of 0.3, against 1 for the others.
		GameObject spunge = SpungeTemplate(templates, "Spunge", TrackedKillType.SpongeGuy, 1, 10, 1);
		GameObject armour = SpungeTemplate(templates, "ArmourSpunge", TrackedKillType.ArmourGuy, 3, 25, 1);
		GameObject hotAir = SpungeTemplate(templates, "HotAirSpunge", TrackedKillType.HotAirGuy, 1, 15, 0.3f);

		// Left points throw to the right and up, right points to the left and up.
		Func<string, SpawnPoint[]> sides = (n) => new[] {
			Point(n + "Left", t, -15, 3, 50, SpawnPoint.SpawnDirection.Right),
			Point(n + "Right", t, 15, 3, -50, SpawnPoint.SpawnDirection.Left) };
		// Both spunge spawners receive this same array object, so a change to one spawner's
		// settings is seen by the other.
		var spungeWaves = Settings(new[] { 2, 2, 3, 3, 4 }, new[] { 5f, 6, 7, 8, 10 }, 8, 9.5f);
		// Spawner A throws only plain spunges, while B throws plain and armoured ones. Each has
		// maxObjects 20 and gets its own pair of side points.
		waves.spungeSpawner_A = Spawner("SpungeSpawner_A", t, new[] { spunge }, spungeWaves, 20, sides("SpawnA"));
		waves.spungeSpawner_B = Spawner("SpungeSpawner_B", t, new[] { spunge, armour }, spungeWaves, 20, sides("SpawnB"));

		GameObject bomb = Obj("Bomb", templates);
		bomb.tag = "Bomb";
		// The bomb goes on SPUNGE_LAYER, so the game manager's spunge mask, the projectile's mask
		// and the beam's mask all include bombs.
		Collider<CircleCollider2D>(bomb, SPUNGE_LAYER, "Bomb").radius = 0.5f;
		Body(bomb, 1, 0.5f);
		Anim(bomb);
		var b = Add<Bomb>(bomb);
		b.mySource = Add<AudioSource>(bomb);
		b.bombSprite = Sprite(bomb, "bomb");
		b.lightSprite = Sprite(Obj("Light", bomb.transform), "bomblight", 0.3f, 0.3f);
		Add<TrailRenderer>(Obj("Trail", bomb.transform));
		Add<PhysicsSplasher>(bomb).fakeVelocity = new Vector2(0, -10);
		// Bomb waves allow 1, 1, 1, 2, 2 possible bombs with maxSpawns 1, 2, 2, 3, 3, and
		// maxObjects is 6.
		waves.bombSpawner = Spawner("BombSpawner", t, new[] { bomb }, Settings(new[] { 1, 1, 1, 2, 2 }, new[] { 1f, 2, 2, 3, 3 }, 8, 9.5f), 6, sides("BombSpawn"));

		// Both ship spawners drop hot air spunges under outside control. Each has one settings
		// entry and slow speeds of 0.2 to 0.5, with maxSpawns 4 for A against 6 for B.
		waves.spungeShipSpawner_A = Spawner("SpungeShipSpawner_A", t, new[] { hotAir }, Settings(new[] { 1 }, new[] { 4f }, 0.2f, 0.5f), 15, null, true);
		waves.spungeShipSpawner_B = Spawner("SpungeShipSpawner_B", t, new[] { hotAir }, Settings(new[] { 1 }, new[] { 6f }, 0.2f, 0.5f), 15, null, true);
		// The easy ship at x -5 has 10 hitpoints and frequencies 2, 2, 3; the hard one at x 5 has
		// 20 hitpoints and frequencies 0.5, 1, 2. WaveManager is given each ship's Body, not its
		// root.
		waves.spungeShipEasy = SpungeShip("SpungeShipEasy", -5, waves.spungeShipSpawner_A, 10, new[] { 2f, 2, 3 });
		waves.spungeShipHard = SpungeShip("SpungeShipHard", 5, waves.spungeShipSpawner_B, 20, new[] { 0.5f, 1, 2 });
	}

	/// <summary>The ship's root (inactive until its controller sends it) holds the animators; its
	/// body, the object the wave manager watches, is returned.</summary>
	static GameObject SpungeShip(string name, float x, ObjectSpawner spawner, int hitpoints, float[] frequency)
	{
		// The root starts inactive at height 9. The controller built at the end of this method is
		// a separate object that holds it.
		GameObject root = Obj(name, null, x, 9, false);
		var rootAnim = Anim(root);
		var source = Add<AudioSource>(root);
		source.clip = Clip("shipengine", 6);
		GameObject body = Obj("Body", root.transform);
		var bodyAnim = Anim(body);
		Collider<PolygonCollider2D>(body, SUCKER_LAYER).points = new[] { new Vector2(-2, -1), new Vector2(2, 1) };
		var rb = Body(body);
		// The body is kinematic, so gravity does not pull the ship down.
		rb.isKinematic = true;
		Sprite(body, name, 4, 2);
		var blink = Add<BlinkController>(Obj("Eyes", body.transform, 0, 0.5f));
		blink.eyes = Sprite(blink.gameObject, "shipeyes", 1, 0.3f);
		// The open sprite is the very one the eye renderer was given; the closed sprite is a
		// separate one of the same size.
		blink.spriteOpen = blink.eyes.sprite;
		blink.spriteClosed = Art("shipeyes_closed", 1, 0.3f);
		GameObject smoke = Obj("DeadSmoke", body.transform, 0, 0, false);
		Add<ParticleSystem>(smoke);

		// Each tube's drop clip makes its spawner drop a spunge from that tube.
		var tubes = new List<Animator>();
		var points = new List<SpawnPoint>();
		// Tube 0 sits at x -1 and tube 1 at x 1 under the body. Each tube's spawn point is added
		// to points in the same pass, so the index i sent by tube i's Drop event is also that
		// tube's place in spawner.spawnPoints. For example, tube 1's event passes 1, and
		// spawnPoints[1] is under Tube1.
		for (int i = 0; i < 2; i++)
		{
			GameObject tube = Obj("Tube" + i, body.transform, i == 0 ? -1 : 1, -1);
			var anim = Anim(tube);
			anim.AddEvent("Drop", 0.4f, spawner.gameObject, "SpawnImmediate", i);
			tubes.Add(anim);
			points.Add(Point("Spawn", tube.transform, 0, -0.5f, 0, SpawnPoint.SpawnDirection.Right));
		}
		// This replaces the null points the spawner got in BuildSpawners, so this method must run
		// after that Spawner call.
		spawner.spawnPoints = points.ToArray();

		var ship = Add<SpungeShip>(root);
		ship.spawner = spawner;
		ship.bodyAnimator = bodyAnim;
		ship.dropTubeAnimators = tubes.ToArray();
		ship.deadSmoke = smoke;
		ship.mySource = source;
		ship.hitpoints = hitpoints;

		// The fly-over clip ends with the ship's End.
		Add<AE_SendMessage>(root);
		// The End event's time is read from ship.animLength right after the component is added.
		// Changing that field later does not move the event.
		rootAnim.AddEvent("SpungeShip", ship.animLength, root, "Message", "End");

		var controllerGO = Obj(name + "Controller");
		var controller = Add<SpungeShipController>(controllerGO);
		// The controller is a separate, active object that holds the inactive root and the wave
		// frequencies.
		controller.spungeShip = root;
		controller.waveFrequency = frequency;
		return body;
	}

	static GameObject SuckerShipTemplate(Transform templates)
	{
		GameObject go = Obj("SuckerShip", templates);
		// The 3 by 1.5 box matches the sprite size given below.
		Collider<BoxCollider2D>(go, SUCKER_LAYER).size = new Vector2(3, 1.5f);
		var rb = Body(go);
		rb.isKinematic = true;
		Sprite(go, "suckership", 3, 1.5f);
		var ship = Add<SuckerShip>(go);

		// The pipe's clips tell the ship through PipeEvents, and play their sound.
		GameObject pipe = Obj("Pipe", go.transform, 0, -1);
		ship.pipeAnimator = Anim(pipe);
		var events = Add<PipeEvents>(pipe);
		events.myShip = ship;
		Add<AE_PlaySound>(pipe).sound = AudioManager.SoundType.SplashLarge;
		// Extend fires two events at 0.5, PipeExtended and then PlaySound, in the order added.
		// Retract fires only PipeRetracted.
		ship.pipeAnimator.AddEvent("Extend", 0.5f, pipe, "PipeExtended");
		ship.pipeAnimator.AddEvent("Extend", 0.5f, pipe, "PlaySound");
		ship.pipeAnimator.AddEvent("Retract", 0.5f, pipe, "PipeRetracted");
		return go;
	}

	/// <summary>
	/// Each pickup's box collider and sprite share the same width and height. Its body has gravity
	/// scale 1 and drag 2, and dropSettings starts as a default PickUpDropSettings.
	/// </summary>
	static T PickupTemplate<T>(Transform templates, string name, float w = 1, float h = 1) where T : Pickup
	{
		GameObject go = Obj(name, templates);
		Collider<BoxCollider2D>(go, PICKUP_LAYER).size = new Vector2(w, h);
		Body(go, 1, 2);
		Sprite(go, name, w, h);
		var p = Add<T>(go);
		p.dropSettings = new PickUpDropSettings();
		return p;
	}

	static PickUpDropSettings Drop(Pickup prefab, float range, float minRange, int pool)
	{
		// maxActive is always equal to poolSize.
		return new PickUpDropSettings { pickupPrefab = prefab.gameObject, range = range, minRange = minRange, poolSize = pool, maxActive = pool };
	}

	static void BuildPickups(Transform templates)
	{
		var spawner = Add<PickupSpawner>(Obj("PickupSpawner"));
		// The entry order gives the indexes used below: 0 token, 1 water, 2 fire rate, 3 time, 4
		// beam lazer and 5 water ship. All entries share range 10, and minRange grows from 2 to 9.
		spawner.pickups = new[] {
			Drop(PickupTemplate<TokenPickup>(templates, "TokenPickup"), 10, 2, 3),
			Drop(PickupTemplate<WaterPickup>(templates, "WaterPickup"), 10, 5, 2),
			Drop(PickupTemplate<FireRatePickup>(templates, "FireRatePickup"), 10, 6, 1),
			Drop(PickupTemplate<TimePickup>(templates, "TimePickup"), 10, 7, 1),
			Drop(PickupTemplate<BeamLazerPickup>(templates, "BeamLazerPickup"), 10, 7, 1),
			Drop(PickupTemplate<WaterShipPickup>(templates, "WaterShipPickup"), 10, 9, 1) };
		// By those indexes, the first spawn list names WaterPickup, FireRatePickup and
		// BeamLazerPickup, and the default drop is TokenPickup.
		spawner.firstSpawnList = new[] { 1, 2, 4 };
		spawner.defaultDropIndex = 0;
		// The crate is a pickup template of its own, 1.2 square, and is kept outside the pickups
		// array.
		spawner.crate = PickupTemplate<CratePickup>(templates, "Crate", 1.2f, 1.2f).gameObject;
		spawner.crate.GetComponent<CratePickup>().tapsToBreak = 2;
	}

	/// <summary>A character: its root, the Player on a floating raft, the turret with its barrel,
	/// firing point, muzzle flash and eyes, and the beam parts it hands to BeamLazer.</summary>
	static GameObject Character(string name)
	{
		// Each of the 14 calls builds a separate inactive root at x -5.5.
		GameObject root = Obj(name, null, -5.5f, 0, false);
		GameObject playerGO = Obj("Player", root.transform);
		var rb = Body(playerGO, 1, 3);
		// The player's collider is on layer 0, outside every mask built in this class.
		Collider<BoxCollider2D>(playerGO, 0).size = new Vector2(2, 1);
		Sprite(playerGO, name, 2, 2);
		Add<FiringRecoil>(playerGO).force = 10;
		playerGO.GetComponent<FiringRecoil>().beamForce = 5;
		Add<Bouyancy>(playerGO).bouyancyRate = 20;
		var com = Obj("COM", playerGO.transform, 0, -0.5f);
		// The center of mass is a child half a unit below the player's origin.
		Add<CenterOfMass2D>(playerGO).com = com.transform;
		// The player's fake splash velocity is -5, half of the -10 used for spunges and bombs.
		Add<PhysicsSplasher>(playerGO).fakeVelocity = new Vector2(0, -5);
		var player = Add<Player>(playerGO);
		player.rootAnimator = Anim(playerGO);
		player.root = root.transform;
		player.flipRefXForm = playerGO.transform;

		GameObject turret = Obj("TurretBase", playerGO.transform, 0, 0.8f);
		// The turret is turned 180 degrees about y, so the barrel and everything under it starts
		// mirrored on x.
		turret.transform.localEulerAngles = new Vector3(0, 180, 0);
		player.turretBase = turret.transform;
		GameObject barrel = Obj("Barrel", turret.transform);
		Sprite(barrel, "barrel", 1.5f, 0.4f);
		player.turretAnimator = Anim(barrel);
		player.barrelLookat = Add<LookAt2D>(barrel);
		// GameObject.Find needs PlayerAimTarget to exist already, which is why Build creates it
		// before the characters.
		player.barrelLookat.target = GameObject.Find("PlayerAimTarget").transform;
		// The firing point sits 1.2 along the 1.5 long barrel. The muzzle flash, particles and
		// beam parts hang under it, so they turn with the barrel.
		GameObject firing = Obj("FiringPoint", barrel.transform, 1.2f, 0);
		player.projectileFiringPoint = firing.transform;
		player.firingFX = Particles("FiringFX", firing.transform);
		GameObject flash = Obj("MuzzleFlash", firing.transform);
		Anim(flash);
		Add<SpriteRenderer>(flash);
		Add<MuzzleFlash>(flash).sprites = new[] { Art("flash1"), Art("flash2"), Art("flash3") };
		GameObject eyes = Obj("Eyes", turret.transform, 0, 0.5f);
		Add<EyeController>(eyes);
		var blink = Add<BlinkController>(eyes);
		// Eye sprites are named after the character, for example Ninja_eyes and Ninja_eyes_closed.
		blink.eyes = Sprite(eyes, name + "_eyes", 0.6f, 0.2f);
		blink.spriteOpen = blink.eyes.sprite;
		blink.spriteClosed = Art(name + "_eyes_closed", 0.6f, 0.2f);

		player.noTargetPos = Obj("NoTarget", playerGO.transform, 0, 4).transform;
		player.attachment = Obj("BeamAttachment", firing.transform, 0, 0, false);
		player.beamRenderer = Add<LineRenderer>(Obj("Beam", firing.transform, 0, 0, false));
		player.beamStartFX = Obj("BeamStartFX", firing.transform);
		player.beamEndFX = Obj("BeamEndFX", null);
		// BeamEndFX is parented to the root rather than the firing point, so it does not turn with
		// the barrel.
		player.beamEndFX.transform.parent = root.transform;
		return root;
	}
}
