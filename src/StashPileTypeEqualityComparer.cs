/*
 * Compares StashPileType values for use as dictionary keys: two values are equal when they match,
 * and the hash is the hash of the integer value. One shared instance is created on the first read
 * of Default.
 */
using System.Collections.Generic;

public class StashPileTypeEqualityComparer : IEqualityComparer<StashPileType>
{
	private static StashPileTypeEqualityComparer defaultInstance;

	public static StashPileTypeEqualityComparer Default 
	{
		get
		{
			if (defaultInstance == null) 
			{
				defaultInstance = new StashPileTypeEqualityComparer();
			}
			return defaultInstance;
		}
	}

	public bool Equals(StashPileType x, StashPileType y)
	{
		return x == y;
	}

	public int GetHashCode(StashPileType obj)
	{
		return ((int)obj).GetHashCode();
	}
}
