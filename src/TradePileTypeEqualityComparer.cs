/*
 * An equality comparer for TradePileType dictionary keys. Two values are equal when they match,
 * and the hash is the hash of the integer value.
 */
using System.Collections.Generic;

public class TradePileTypeEqualityComparer : IEqualityComparer<TradePileType> 
{
	#region Variables
	private static TradePileTypeEqualityComparer defaultInstance;
	#endregion

	#region Properties
	/// <summary>
	/// Created on the first read and reused after that.
	/// </summary>
	public static TradePileTypeEqualityComparer Default 
	{
		get
		{
			if (defaultInstance == null) 
			{
				defaultInstance = new TradePileTypeEqualityComparer();
			}
			return defaultInstance;
		}
	}
	#endregion
	
	#region IEqualityCompare Functions
	public bool Equals(TradePileType x, TradePileType y)
	{
		return x == y;
	}
	
	public int GetHashCode(TradePileType obj)
	{
		return ((int)obj).GetHashCode();
	}
	#endregion
}
