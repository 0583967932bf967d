/*
 * Drives the GameData save file through four cases: a full round trip, a damaged main file,
 * migration from legacy PlayerPrefs keys, and a truncated file. Each case checks the files on disk
 * under DataPath and the in-memory fields after Load, starting from the clean folder and reset
 * statics that TestGame provides.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveTests : TestGame
{
	static string SavePath(string ext) { return Path.Combine(DataPath, "savegame" + ext); }

	[Fact]
	public void SavedProgressComesBackEncryptedInTheActivityFilesDir()
	{
		GameData.AddTokens(7);
		GameData.SetCharacterUnlocked(3);
		GameData.AddPoints(120);
		// A longer temp file left by a failed swap leaves no tail behind.
		File.WriteAllBytes(SavePath(".tmp"), new byte[4096]);
		Assert.True(GameData.Save());
		Assert.True(new FileInfo(SavePath(".dat")).Length < 4096);

		byte[] file = File.ReadAllBytes(SavePath(".dat"));
		// The save's hex dump must not contain this fixed byte pattern.
		Assert.DoesNotContain("0DF0D0D0", System.BitConverter.ToString(file).Replace("-", ""));

		GameData.ResetData();
		Assert.True(GameData.Load());
		Assert.Equal(7, GameData.playerTokens);
		Assert.True(GameData.GetCharacterUnlocked(3));
		Assert.Equal(120, GameData.highScore);
		// The 120 points count as both high score and XP, and 120 XP is still level 1.
		Assert.Equal(120, GameData.playerXP);
		Assert.Equal(1, GameData.playerLevel);
	}

	[Fact]
	public void DamagedSaveFallsBackToTheBackup()
	{
		GameData.AddTokens(5);
		GameData.Save();
		GameData.AddTokens(1);
		GameData.Save();
		// The second save keeps the first as the .old backup, so the garbage .dat below makes Load
		// fall back to the five-token state rather than six.
		Assert.True(File.Exists(SavePath(".old")));

		File.WriteAllBytes(SavePath(".dat"), Enumerable.Repeat((byte)0x5A, 64).ToArray());
		GameData.ResetData();
		Assert.True(GameData.Load());
		Assert.Equal(5, GameData.playerTokens);
	}

	[Fact]
	public void LegacyPrefsAreMigratedWhenThereIsNoSave()
	{
		PlayerPrefs.SetInt("Player_Tokens", 9);
		PlayerPrefs.SetInt("Player_XP", 260);
		// Bits 0 and 4 are set, so character 4 must come out unlocked.
		PlayerPrefs.SetInt("CharactersUnlocked", 1 | (1 << 4));

		Assert.True(GameData.Load());
		Assert.Equal(9, GameData.playerTokens);
		Assert.Equal(LevelTable.GetLevelForXP(260), GameData.playerLevel);
		Assert.True(GameData.GetCharacterUnlocked(4));
		Assert.True(File.Exists(SavePath(".dat")));

		// Once saved, the binary file wins over the legacy keys.
		PlayerPrefs.SetInt("Player_Tokens", 1);
		Assert.True(GameData.Load());
		Assert.Equal(9, GameData.playerTokens);
	}

	[Fact]
	public void ASaveWithATruncatedTailIsRejected()
	{
		GameData.AddTokens(2);
		GameData.Save();
		File.Delete(SavePath(".old"));
		byte[] file = File.ReadAllBytes(SavePath(".dat"));
		File.WriteAllBytes(SavePath(".dat"), file.Take(file.Length - 16).ToArray());
		GameData.AddTokens(40);

		// With no backup, Load fails on the cut file, and the 42 tokens held in memory are gone: a
		// failed load leaves reset data rather than what was there.
		Assert.False(GameData.Load());
		Assert.Equal(0, GameData.playerTokens);
	}
}
