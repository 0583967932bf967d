using UnityEngine;

public static class LevelTable
{
	public static int[] levelXP = {
		100,
		250,
		500,
		750,
		1000,
		1500,
		2500,
		3500,
		5000,
		6500,
		8500,
		10500,
		13000,
		15500,
		18500,
		21500,
		25000,
		28500,
		32500,
		36500,
		41000,
		45500,
		55500,
		65500,
		71000
	};

    /// <summary>
    /// Level for an XP total. Level 2 is at index 0; at 100 XP it returns 2.
    /// </summary>
    public static int GetLevelForXP(int xp)
    {
        int result = System.Array.BinarySearch(levelXP, xp);

        if (result < 0)
        {
            // BinarySearch returns ~insertionIndex = -index-1, so negating gives index+1. E.g. 150
            // XP gives 2.
            return -result; // no exact match, get the level it would be inserted at
        }
        else
        {
            return result + 2; // exact match, need to inc by 2, because lvl 2 is at index zero
        }
    }
}
