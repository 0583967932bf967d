/// <summary>
/// The achievement ids, as registered with the games service.
/// </summary>
public static class AchievementId
{
	/// <summary>
	/// Each value is the same text as its constant's name. The 21 ids come in seven groups of three
	/// (bronze, silver and gold) for unlock, wave, spunge, armor, sucker, mother and air.
	/// </summary>
	public const string unlockbronze = "unlockbronze";
	public const string unlocksilver = "unlocksilver";
	public const string unlockgold = "unlockgold";
	public const string wavebronze = "wavebronze";
	public const string wavesilver = "wavesilver";
	public const string wavegold = "wavegold";
	public const string spungebronze = "spungebronze";
	public const string spungesilver = "spungesilver";
	public const string spungegold = "spungegold";
	public const string armorbronze = "armorbronze";
	public const string armorsilver = "armorsilver";
	public const string armorgold = "armorgold";
	public const string suckerbronze = "suckerbronze";
	public const string suckersilver = "suckersilver";
	public const string suckergold = "suckergold";
	public const string motherbronze = "motherbronze";
	public const string mothersilver = "mothersilver";
	public const string mothergold = "mothergold";
	public const string airbronze = "airbronze";
	public const string airsilver = "airsilver";
	public const string airgold = "airgold";
}
