/// <summary>
/// The kill kinds GameData counts, one slot each. The mother ship is the MotherGuy kind.
/// </summary>
public enum TrackedKillType
{
	SpongeGuy = 0,
	ArmourGuy = 1,
	SuckerGuy = 2,
	MotherGuy = 3,
	HotAirGuy = 4,
	MotherShip = MotherGuy,
}
