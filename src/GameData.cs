/*
 * Keeps the player's persistent state in static fields: tokens, XP and level, score records, wave
 * records, powerup counts, flag bits, character and background choice, present timing, and
 * achievement counters. Gameplay code changes these fields through the mutators, and AddPoints
 * also raises the high score and the level. Save writes every persisted field in a fixed binary
 * order through Persist, using .dat, .tmp and .old files. Load reads them back through a
 * version-checked reader; on failure it resets to defaults and migrates legacy PlayerPrefs values
 * if any exist. Purchase receipts are routed by product id: powerup ids raise powerup counts, and
 * character ids set bits in a purchased-character mask.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Game data.
/// </summary>
public class GameData
{
	/// <summary>
	/// Each value is a single bit, so values combine in the uint flags field; GetFlag is true only
	/// when every bit of its argument is set, which makes GetFlag(None) always true.
	/// </summary>
	[Flags]
	public enum GameFlag : uint
	{
		None                = 0x00,
		BombTipShown        = 0x01,
		Pickup_1_Used       = 0x02,
		Pickup_2_Used       = 0x04,
		Pickup_3_Used       = 0x08,
		FirstGamePlayed     = 0x10,
	};

	// Private member data
	public static int playerTokens = 0;
	public static int playerXP = 0;
	public static int playerLevel = 0;
	/// <summary>
	/// Four entries, each starting at 3; index i matches entry i of PRODUCT_ID_POWERUP.
	/// </summary>
	static int[] powerupCount = new int[] { POWERUP_COUNT_DEFAULT, POWERUP_COUNT_DEFAULT, POWERUP_COUNT_DEFAULT, POWERUP_COUNT_DEFAULT };
	static int score = 0;
	public static float scoreMultiplier = 1.0f;
    public static bool highScoreBeat = false;
    public static int waveReached = 0;
    public static bool topWaveBeat = false;
    public static int highScore = 0;
    public static int topWave = 0;
	static uint flags = 0;

    const int NUM_POWERUPS = 4;
    const int POWERUP_COUNT_DEFAULT = 3;
    public const int DEFAULT_CHARACTER = 9;
    const int NUM_KILL_TYPES = 5;

	/// <summary>
	/// Written at both the start and the end of the save stream; a mismatch at either end makes the
	/// load return false.
	/// </summary>
	const uint MAGIC_NONCE = 0xD0D0F00D;
	/// <summary>
	/// Written right after the leading magic; a new minor version needs its fields appended in
	/// SaveData and a matching guarded read in Load_v_0_X.
	/// </summary>
	const ushort VERSION_MAJOR = 0;
	const ushort VERSION_MINOR = 4;
	static int characterIndex = DEFAULT_CHARACTER;
	static int backgroundIndex = DEFAULT_CHARACTER;
	/// <summary>
	/// Bit n marks character n as earned; the default sets only bit 9, which is 512.
	/// </summary>
	static int charactersUnlocked = (1 << DEFAULT_CHARACTER);
	static int presentsCollected = 0;
	static System.DateTime presentLastAwardedTime = System.DateTime.UtcNow;
	static int prizesCollected = 0;

	static int waves = 0;
	/// <summary>
	/// Indexed by (int)TrackedKillType and written in index order by SaveData.
	/// </summary>
	static int[] kills = new int[NUM_KILL_TYPES];

    /// <summary>
    /// Bit mask of purchased characters, kept apart from charactersUnlocked and set by
    /// ApplyNonConsumable; SaveData does not write it.
    /// </summary>
    static int charactersIAP = 0;
    /// <summary>
    /// Array position is the character index: ApplyNonConsumable sets that bit, and
    /// GetCharacterProductId maps an index back to its id.
    /// </summary>
    static string[] PRODUCT_ID_CHARACTER = new string[] {
        "beaver",
        "fairy",
        "spaceballer",
        "frankenstein",
        "grumpycat",
        "hippie",
        "invader",
        "knight",
        "mexican",
        "monkey",
        "ninja",
        "skeleton",
        "unicorn",
        "viking",
    };

    
    /// <summary>
    /// The first four ids map to powerupCount slots 0 to 3; "megapack" sits at index 4, which is
    /// past NUM_POWERUPS, so ApplyConsumable adds it to every slot.
    /// </summary>
    static string[] PRODUCT_ID_POWERUP = new string[] {	"laserboost",
                                                        "rapidfire",
                                                        "slowtime",
                                                        "watertopup",
                                                        "megapack" 
    														};

	public static bool GetFlag(GameFlag flag)
	{
		return (flags & ((uint)flag)) == ((uint)flag);
	}

	public static void SetFlag(GameFlag flag)
	{
		flags |= (uint)flag;
	}

	public static void ClearFlag(GameFlag flag)
	{
		flags &= ~((uint)flag);
	}

	public static void SetFlag(GameFlag flag, bool state)
	{
		if (state)
		{
			SetFlag(flag);
		}
		else
		{
			ClearFlag(flag);
		}
	}

	public static void AddToken () {
		playerTokens++;
	}

	public static void AddTokens (int tokens) {
		playerTokens+=tokens;
	}
	public static int GetScore () {
		return score;
	}
	public static void ResetScore () {
		score = 0;
        highScoreBeat = false;
        waveReached = 0;
        topWaveBeat = false;
	}
	public static void AddPoints (int points) 
	{
		// The cast truncates toward zero: 10 points at 1.5 give 15, while 3 points at 1.5 give
		// 4.5, stored as 4. The same adjusted value feeds both score and XP.
		int adjustedPoints = (int)(points*scoreMultiplier);
		score += adjustedPoints;
		playerXP += adjustedPoints;
		if (score > highScore) 
		{
            highScoreBeat = true;
			highScore = score;
		}
		// Level rises by at most one per call, even when one award crosses several thresholds;
		// later calls catch up. The length check stops indexing past the last level.
		if (playerLevel < LevelTable.levelXP.Length)
		{
			if (playerXP >= LevelTable.levelXP[playerLevel])
			{
				playerLevel++;
			}
		}
	}

	public static void SetWaveReached (int newWave) 
	{
        waveReached = newWave;
        // Only a strictly higher wave sets the record flag; equalling topWave leaves it false.
        if (waveReached > topWave) {
            topWave = waveReached;
            topWaveBeat = true;
        }
	}

	public static void IncreaseMultiplier (float amount) {
		scoreMultiplier += amount;
	}
	public static void LoseMultiplier () {
		scoreMultiplier = 1.0f;
	}
	
	public static int GetPowerupCount (int type) {
		// type must be 0 to 3; other values throw on the array index.
		return powerupCount[type];
	}
	public static void ConsumePowerup (int type) {
		// Decrements with no lower bound, so callers compare against GetPowerupCount before
		// consuming.
		powerupCount[type]--;
	}

	public static void SetBombTipShown () {
		SetFlag(GameFlag.BombTipShown);
	}
	public static bool GetBombTipShown () {
		return GetFlag(GameFlag.BombTipShown);
	}

	public static void SetCharacterUnlocked(int index)
	{
		// Masking with 31 keeps the shift in 0 to 31; the assert holds debug builds to 30 so bit
		// 31, the int sign bit, stays clear.
		Debug.Assert(index < 31 /* rather than 32 to avoid hitting sign bit */);
		charactersUnlocked |= (1 << (index & 31));
	}

	public static bool GetCharacterUnlocked(int index)
	{
		// A character counts as available if it was either earned or bought, since the two masks
		// are ORed.
		return ((charactersIAP | charactersUnlocked) & (1 << index)) != 0;
	}

	public static void SetCharacter(int index)
	{
		characterIndex = index;
	}

	public static int GetCharacter()
	{
		// Falls back to character 0 when the stored index is neither earned nor bought.
		if (GetCharacterUnlocked(characterIndex))
			return characterIndex;
		else
			return 0;
	}

	public static void SetBackground(int index)
	{
		backgroundIndex = index;
	}

    public static int GetBackground()
    {
        // Checks the current character, not the background index, so a locked character also
        // forces background 0.
        if (GetCharacterUnlocked(characterIndex))
            return backgroundIndex;
        else
            return 0;
    }
    
    public static void SetPresentCollected()
	{
		presentLastAwardedTime = System.DateTime.UtcNow;
		presentsCollected++;
	}

	public static System.TimeSpan TimeToNextPresent()
	{
		if (presentsCollected == 0)
			return System.TimeSpan.Zero;

		// Presents follow a six-hour cooldown from the last award. The result turns negative once
		// that time passes: an award seven hours ago gives minus one hour. Before the first
		// present it is zero.
		System.DateTime nextPresent = presentLastAwardedTime.AddHours(6);
		return nextPresent.Subtract(System.DateTime.UtcNow);
	}

	public static int GetPresentsCollected()
	{
		return presentsCollected;
	}

    public static void AddPrizeCollected()
    {
        ++prizesCollected;
        // Thresholds 1, 5 and 10 for bronze, silver and gold; ReportAll then sends the updated
        // progress.
        Achievements.SetProgress(AchievementId.unlockbronze, prizesCollected, 1);
        Achievements.SetProgress(AchievementId.unlocksilver, prizesCollected, 5);
        Achievements.SetProgress(AchievementId.unlockgold, prizesCollected, 10);
        Achievements.ReportAll();
    }

    public static void AddWave()
    {
        ++waves;
    }

    public static void AddKill(TrackedKillType type)
    {
        ++kills[(int)type];
    }

    /// <summary>
    /// Pushes cumulative wave and per-enemy kill totals into Achievements against fixed bronze,
    /// silver and gold thresholds, then reports them in one batch.
    /// </summary>
    public static void ApplyAchievements()
    {
        Achievements.SetProgress(AchievementId.wavebronze, waves, 20);
        Achievements.SetProgress(AchievementId.wavesilver, waves, 100);
        Achievements.SetProgress(AchievementId.wavegold, waves, 500);

        Achievements.SetProgress(AchievementId.spungebronze, kills[(int)TrackedKillType.SpongeGuy], 200);
        Achievements.SetProgress(AchievementId.spungesilver, kills[(int)TrackedKillType.SpongeGuy], 500);
        Achievements.SetProgress(AchievementId.spungegold, kills[(int)TrackedKillType.SpongeGuy], 1000);
        Achievements.SetProgress(AchievementId.armorbronze, kills[(int)TrackedKillType.ArmourGuy], 100);
        Achievements.SetProgress(AchievementId.armorsilver, kills[(int)TrackedKillType.ArmourGuy], 250);
        Achievements.SetProgress(AchievementId.armorgold, kills[(int)TrackedKillType.ArmourGuy], 500);
        Achievements.SetProgress(AchievementId.suckerbronze, kills[(int)TrackedKillType.SuckerGuy], 25);
        Achievements.SetProgress(AchievementId.suckersilver, kills[(int)TrackedKillType.SuckerGuy], 50);
        Achievements.SetProgress(AchievementId.suckergold, kills[(int)TrackedKillType.SuckerGuy], 100);
        Achievements.SetProgress(AchievementId.motherbronze, kills[(int)TrackedKillType.MotherGuy], 10);
        Achievements.SetProgress(AchievementId.mothersilver, kills[(int)TrackedKillType.MotherGuy], 20);
        Achievements.SetProgress(AchievementId.mothergold, kills[(int)TrackedKillType.MotherGuy], 50);
        Achievements.SetProgress(AchievementId.airbronze, kills[(int)TrackedKillType.HotAirGuy], 50);
        Achievements.SetProgress(AchievementId.airsilver, kills[(int)TrackedKillType.HotAirGuy], 100);
        Achievements.SetProgress(AchievementId.airgold, kills[(int)TrackedKillType.HotAirGuy], 500);

        Achievements.ReportAll();
    }

    public static string GetCharacterProductId(int index)
    {
        return PRODUCT_ID_CHARACTER[index];
    }

    public static bool HasInAppPurchasedAnyCharacter()
    {
        return charactersIAP != 0;
    }

    public static bool IsConsumable(string product_id)
    {
        return Array.IndexOf(PRODUCT_ID_POWERUP, product_id) >= 0;
    }

    public static void ApplyPurchase(IAP.InAppPurchaseReceipt receipt)
    {
        if (IsConsumable(receipt.product_id))
        {
            // A receipt quantity of 0 counts as 1. The grant is applied before the log write, so a
            // failing log cannot block it.
            ApplyConsumable(receipt.product_id, receipt.quantity == 0 ? 1 : receipt.quantity);

            try {
            string json = receipt.ToJson();
            // Receipts are appended as comma-separated JSON objects with no enclosing brackets, so
            // the file is not a JSON array; file errors are swallowed.
            string path = Application.persistentDataPath + "/consumables.json";
            if (!File.Exists(path))
                File.WriteAllText(path, json);
            else
                File.AppendAllText(path, "," + json);
            }
            catch {}
        }
        else
        {
            ApplyNonConsumable(receipt.product_id);
        }
    }

    public static void ApplyConsumable(string product_id, long quantity)
    {
        int i = Array.IndexOf(PRODUCT_ID_POWERUP, product_id);
        if (i < 0)
            return;
        if (i < NUM_POWERUPS)
        {
            // Each unit gives 50 of one powerup; for example, rapidfire with quantity 2 adds 100
            // to slot 1. megapack adds 100 per unit to all four slots. The state is saved at once.
            powerupCount[i] += 50 * (int)quantity;
        }
        else
        {
            for (i = 0; i < NUM_POWERUPS; ++i)
            {
                powerupCount[i] += 100 * (int)quantity;
            }
        }
        Save();
    }

    public static void ApplyNonConsumable(string product_id)
    {
        int i = Array.IndexOf(PRODUCT_ID_CHARACTER, product_id);
        if (i >= 0)
            charactersIAP |= 1 << (i & 31);

        // When the purchased character is the current selection, the selection screen re-selects
        // it so the now-owned character is applied.
        if (i == characterIndex && CharacterSelection.instance != null)
        {
            CharacterSelection.instance.SelectIndexedCharacter(characterIndex);
        }
    }

	internal static string androidSavePath;

	/// <summary>
	/// Android only: the files directory is fetched once through Unity's Java bridge and cached in
	/// androidSavePath.
	/// </summary>
	static string GetSaveGamePath()
	{
		// Retrieve the internal path for this particular game using the Java API.
		if (androidSavePath == null)
		{
			using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject activity = up.GetStatic<AndroidJavaObject>("currentActivity"))
			using (AndroidJavaObject filesDir = activity.Call<AndroidJavaObject>("getFilesDir"))
			{
				androidSavePath = filesDir.Call<string>("getAbsolutePath");
			}
		}
		return androidSavePath;
	}

	public static bool Save()
	{
		Stopwatch sw = Stopwatch.StartNew();

		string basepath = GetSaveGamePath() + "/savegame";
		// SaveData is passed as the callback that fills the stream; all three paths share the
		// savegame base name.
		bool result = Persist.SaveDataWithBackup(basepath + ".dat", basepath + ".tmp", basepath + ".old", SaveData, true);

		Debug.Log("GameData.Save completed in " + sw.ElapsedMilliseconds + "ms");

		return result;
	}

	public static bool Load()
	{
		Stopwatch sw = Stopwatch.StartNew();

		string basepath = GetSaveGamePath() + "/savegame";
		bool result = Persist.LoadDataOrBackup(basepath + ".dat", basepath + ".tmp", basepath + ".old", LoadData, true);

		Debug.Log("GameData.Load completed in " + sw.ElapsedMilliseconds + "ms");

		if (!result)
		{
			// The reset comes before migration, so any field without a legacy key keeps its
			// default.
			ResetData ();
		}

		// Migration runs only when no binary save could be loaded and the legacy tokens key
		// exists. Saving at once means the next Load uses the binary path, and this branch reports
		// success.
		if (!result && PlayerPrefs.HasKey("Player_Tokens"))
		{
			Debug.Log("GameData.Load updating legacy data...");
			LoadPlayerData();
			Save();
			return true;
		}

		return result;
	}

	/// <summary>
	/// Write order must match Load_v_0_X exactly; the "since" notes give the minor version in which
	/// each field group first appeared.
	/// </summary>
	static void SaveData(Stream output)
	{
		BinaryWriter bout = new BinaryWriter(output);

		bout.Write(MAGIC_NONCE);
		bout.Write(VERSION_MAJOR);
		bout.Write(VERSION_MINOR);

		bout.Write(flags);
		bout.Write(playerTokens); // since 0.0

		for (int i = 0; i < NUM_POWERUPS; ++i)
			bout.Write(powerupCount[i]); // since 0.3

		bout.Write(highScore);
		bout.Write(topWave); // since 0.1
		// Both indices are stored as ushort, so they are read back as values from 0 to 65535.
		bout.Write((ushort)backgroundIndex);
		bout.Write((ushort)characterIndex);
		bout.Write(charactersUnlocked);

		bout.Write(presentsCollected);
		// Stored as raw ticks; the loader rebuilds the time with DateTimeKind.Utc.
		bout.Write(presentLastAwardedTime.Ticks);

		bout.Write(prizesCollected); // since 0.2

		bout.Write(waves);

		for (int i = 0; i < NUM_KILL_TYPES; ++i)
			bout.Write(kills[i]);

		bout.Write(playerXP); // since 0.4
		bout.Write(playerLevel);

		bout.Write(MAGIC_NONCE);
	}

	static bool LoadData(Stream input)
	{
		BinaryReader bin = new BinaryReader(input);

		uint magic = bin.ReadUInt32();
		if (magic != MAGIC_NONCE)
		{
			Debug.Log("BAD MAGIC_NONCE: 0x" + magic.ToString("X8"));
			return false;
		}

		ushort versionMajor = bin.ReadUInt16();
		ushort versionMinor = bin.ReadUInt16();

		// Minor versions 0 to 4 share one layout, and each newer minor only adds fields, so
		// Load_v_0_X can read any of them and skip fields that a given version lacks.
		if (versionMajor == 0 && versionMinor <= VERSION_MINOR)
		{
			return Load_v_0_X(bin, versionMajor, versionMinor);
		}
		else
		{
			Debug.Log("BAD SAVEGAME VERSION: " + versionMajor + "." + versionMinor);
			return false;
		}
	}

	/// <summary>
	/// Each guarded block reads a field group only if the file's minor version contains it; missing
	/// groups keep their in-memory values. For example, a 0.2 file leaves powerupCount, playerXP
	/// and playerLevel unchanged.
	/// </summary>
	static bool Load_v_0_X(BinaryReader bin, ushort versionMajor, ushort versionMinor)
	{
		Debug.Assert(versionMajor == 0);
		Debug.Assert(versionMinor <= VERSION_MINOR);

		flags = bin.ReadUInt32();
		playerTokens = bin.ReadInt32();

		if (versionMinor >= 3)
		{
			for (int i = 0; i < NUM_POWERUPS; ++i)
				powerupCount[i] = bin.ReadInt32();
		}

		highScore = bin.ReadInt32();

		if (versionMinor >= 1)
		{
			topWave = bin.ReadInt32();
		}

		backgroundIndex = bin.ReadUInt16();
		characterIndex = bin.ReadUInt16();
		charactersUnlocked = bin.ReadInt32();

		presentsCollected = bin.ReadInt32();
		presentLastAwardedTime = new System.DateTime(bin.ReadInt64(), System.DateTimeKind.Utc);

		if (versionMinor >= 2)
		{
			prizesCollected = bin.ReadInt32();

			waves = bin.ReadInt32();
			for (int i = 0; i < NUM_KILL_TYPES; ++i)
				kills[i] = bin.ReadInt32();
		}

		if (versionMinor >= 4)
		{
			playerXP = bin.ReadInt32();
			playerLevel = bin.ReadInt32();
		}

		uint magic = bin.ReadUInt32();
		return magic == MAGIC_NONCE;
	}

	/// <summary>
	/// Imports the legacy PlayerPrefs layout. The level is recomputed from XP and the old level key
	/// is deleted. Character defaults here are 0 with mask 1, not DEFAULT_CHARACTER. When no stored
	/// present time exists, the current value is written back as a string.
	/// </summary>
	public static void LoadPlayerData ()
	{
		playerTokens = PlayerPrefs.GetInt("Player_Tokens",0);

		// Player XP.
		playerXP = PlayerPrefs.GetInt("Player_XP",0);		
		playerLevel = LevelTable.GetLevelForXP(playerXP);

		PlayerPrefs.DeleteKey("Player_Level");

		highScore = PlayerPrefs.GetInt("Player_HighScore",0);

		SetFlag(GameFlag.BombTipShown, (0 != PlayerPrefs.GetInt ("Player_BombTipShown", 0)));

		backgroundIndex = PlayerPrefs.GetInt ("BackgroundIndex",0);
		
		characterIndex = PlayerPrefs.GetInt ("CharacterIndex", 0);
		charactersUnlocked = PlayerPrefs.GetInt("CharactersUnlocked", 1);
		
		if (PlayerPrefs.HasKey ("presentLastAwardedTime"))
		{
			// DateTime.Parse reads the string with the current culture's format, the same one used
			// by the ToString call below.
			presentLastAwardedTime = System.DateTime.Parse(PlayerPrefs.GetString("presentLastAwardedTime"));
		}
		else
		{
			PlayerPrefs.SetString("presentLastAwardedTime", presentLastAwardedTime.ToString());
		}
		
		presentsCollected = PlayerPrefs.GetInt("presentsCollected",0);		
	}
	
	/// <summary>
	/// Restores persisted fields to defaults. It leaves topWave, score, scoreMultiplier,
	/// waveReached and charactersIAP unchanged.
	/// </summary>
	public static void ResetData ()
	{
		flags = 0;
		playerTokens = 0;
		
		playerXP = 0;		
		playerLevel = 0;
		
		powerupCount = new int[] { POWERUP_COUNT_DEFAULT, POWERUP_COUNT_DEFAULT, POWERUP_COUNT_DEFAULT, POWERUP_COUNT_DEFAULT };
		
		highScore = 0;
		highScoreBeat = false;
		
		characterIndex = DEFAULT_CHARACTER;
		backgroundIndex = DEFAULT_CHARACTER;
		charactersUnlocked = (1 << DEFAULT_CHARACTER);
		
		presentLastAwardedTime = System.DateTime.UtcNow;
		presentsCollected = 0;

		prizesCollected = 0;

		waves = 0;
		for (int i = 0; i < NUM_KILL_TYPES; ++i)
			kills[i] = 0;
	}
}
