/*
 * Compares CandyType values by plain equality and hashes them through their integer value, for use
 * as a dictionary or set comparer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CandyTypeEqualityComparer : IEqualityComparer<CandyType>
{
    private static CandyTypeEqualityComparer defaultInstance;
    public static CandyTypeEqualityComparer Default
    {
        get
        {
            // The instance is created on first read and reused afterwards.
            if (defaultInstance == null) defaultInstance = new CandyTypeEqualityComparer();
            return defaultInstance;
        }
    }

    public bool Equals(CandyType x, CandyType y)
    {
        return (x == y);
    }

    public int GetHashCode(CandyType obj)
    {
        return ((int)obj).GetHashCode();
    }
}
