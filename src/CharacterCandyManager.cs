/*
 * Holds one character's candy counts and the order in which it prefers candy types. The
 * constructor sets a fixed order for the player and the tutorial child and a random shuffle for
 * every other type. It then adds a zero count for each CandyType value, including Count itself,
 * since Enum.GetValues returns it too. The bag methods limit counts by
 * GameController.MaxInventory.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CharacterCandyManager
{
	public enum CharacterType { Player, TutorialChild, RegularNPC, Stash, TutorialStash };

	public Dictionary<CandyType, int> candies = new Dictionary<CandyType, int>( CandyTypeEqualityComparer.Default );
	
	public CandyType[] candyPriority;
	
	/// <summary>
	/// The first entry of candyPriority is the most preferred type.
	/// </summary>
	public CandyType Favourite 
	{
		get { return candyPriority[0]; }
	}
	
	public CharacterCandyManager( CharacterType charType )
	{

		if (charType == CharacterType.Player) 
		{
				candyPriority = new CandyType[] { CandyType.ChocolateBar, CandyType.Snake, CandyType.Lollipop, CandyType.Jawbreaker, CandyType.FakeTeeth };

		}
		else if (charType == CharacterType.TutorialChild)
		{
				candyPriority = new CandyType[] { CandyType.FakeTeeth, CandyType.Jawbreaker, CandyType.Lollipop, CandyType.Snake, CandyType.ChocolateBar };
		}
		else 
		{
				GenerateCandyPriority();
		}
		foreach (CandyType candyType in Enum.GetValues(typeof(CandyType))) 
		{
			candies.Add (candyType, 0);
		}
		if (charType == CharacterType.TutorialStash) {
			candies[CandyType.ChocolateBar] += 6;
		}

	}
	
	private void GenerateCandyPriority()
	{
		candyPriority = new CandyType[(int)CandyType.Count];
		
		for( int i = 0; i < (int)CandyType.Count; i++ )
		{
			candyPriority[i] = ( CandyType ) i;
		}

		// This is a Fisher–Yates shuffle. Random.Range with int arguments excludes its upper
		// bound, so j runs from 0 to i inclusive and each ordering is equally likely.
		for (int i = candyPriority.Length - 1; i >= 0; --i)
		{
			var j = UnityEngine.Random.Range( 0, i + 1 );
			var temp = candyPriority[j];
			candyPriority[j] = candyPriority[i];
			candyPriority[i] = temp;
		}
	}
	
	public int BagCount()
	{
		int totalCount = 0;
		foreach( CandyType candyType in candies.Keys )
		{
			totalCount += candies[candyType];
		}
		return totalCount;
	}
	
	public int FreeSpace()
	{
		return GameController.MaxInventory - BagCount();
	}
	
	/// <summary>
	/// Checks the total over all types, so it refuses once the whole bag is full.
	/// </summary>
	public bool AddCandy( CandyType candyType )
	{
		if( BagCount() < GameController.MaxInventory )
		{
			candies[candyType]++;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Caps only this type's count, not the bag total, and returns the overflow. For example, with
	/// MaxInventory 10, a count of 8 plus 5 becomes 10 and the method returns 3.
	/// </summary>
	public int BulkAddCandy( CandyType candyType, int amount )
	{
		candies[candyType] += amount;
		if( candies[candyType] > GameController.MaxInventory )
		{
			int extra = candies[candyType] - GameController.MaxInventory;
			candies[candyType] = GameController.MaxInventory;
			return extra;	
		}
		return 0;
	}
}
