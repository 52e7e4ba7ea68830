// Rule tests: the limits, thresholds and formulas the game's jobs rest on, driven through the game's own code.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Mood = ChildAgentBase.EmotionalState;

public class RuleTests
{
	#region Helpers
	/// <summary>
	/// Sets the market's prices, in CandyType order (ChocolateBar, Jawbreaker, Lollipop, Snake, FakeTeeth).
	/// </summary>
	private static void Prices(params int[] prices)
	{
		Dictionary<CandyType, int> table = Play.Get<Dictionary<CandyType, int>>(TreehouseController.instance, "m_candyPrices");
		for (int i = 0; i < prices.Length; i++)
		{
			table[(CandyType)i] = prices[i];
		}
	}

	/// <summary>
	/// Sets a bag's counts, in CandyType order.
	/// </summary>
	private static void Fill(CharacterCandyManager bag, params int[] counts)
	{
		for (int i = 0; i < counts.Length; i++)
		{
			bag.candies[(CandyType)i] = counts[i];
		}
	}

	private static int[] Counts(CharacterCandyManager bag)
	{
		int[] counts = new int[(int)CandyType.Count];
		for (int i = 0; i < counts.Length; i++)
		{
			counts[i] = bag.candies[(CandyType)i];
		}
		return counts;
	}

	/// <summary>
	/// On the street, opens the trade table with the first spawned child, whose favourite is given,
	/// after the prices and the bags (in CandyType order) are set; returns once the child's opening
	/// offer is made.
	/// </summary>
	private static ChildAgentController OpenTrade(CandyType favourite, int[] prices, int[] playerBag, int[] childBag)
	{
		Play.Street();
		Runner.Frames(1.1f);
		ChildAgentController child = System.Array.Find(GameController.instance.childAgents, c => c.gameObject.activeSelf);
		List<CandyType> priority = new List<CandyType> { CandyType.ChocolateBar, CandyType.Jawbreaker, CandyType.Lollipop, CandyType.Snake, CandyType.FakeTeeth };
		priority.Remove(favourite);
		priority.Insert(0, favourite);
		child.candyManager.candyPriority = priority.ToArray();
		Prices(prices);
		Fill(PlayerController.Instance.candyManager, playerBag);
		Fill(child.candyManager, childBag);
		GameController.EnterTrade(child);
		Runner.Frames(0.2f);
		Assert.Equal(TradeController.TradeState.PlayerOffer, TradeController.CurrentState);
		return child;
	}

	/// <summary>
	/// Runs frames for the given seconds and counts the bully waves that start in them.
	/// </summary>
	private static int Waves(float seconds)
	{
		int waves = 0;
		for (float t = 0; t < seconds; t += Runner.FrameTime)
		{
			GameController.GameState before = GameController.CurrentState;
			Runner.Frames(0);
			if (before != GameController.GameState.BullyCam && GameController.CurrentState == GameController.GameState.BullyCam)
				waves++;
		}
		return waves;
	}
	#endregion

	#region Candy and sugar
	/// <summary>
	/// The bag takes a 25th candy but not a 26th, which flies back out and stays in the world;
	/// a favourite is eaten even with a full bag.
	/// </summary>
	[Fact]
	public void FullBagThrowsCandyBackButFavouriteIsEaten()
	{
		Play.Street();
		PlayerController player = PlayerController.Instance;
		player.transform.position = new Vector3(85, 0, -10);
		Fill(player.candyManager, 0, 24, 0, 0, 0);

		DroppedCandy kept = Play.Drop(CandyType.Lollipop);
		Runner.Frames(0.1f);
		DroppedCandy thrown = Play.Drop(CandyType.Lollipop);
		DroppedCandy favourite = Play.Drop(CandyType.ChocolateBar);
		Runner.Frames(2.5f);

		Assert.Equal(new[] { 0, 24, 1, 0, 0 }, Counts(player.candyManager));
		Assert.False(kept.gameObject.activeSelf);
		Assert.True(thrown.gameObject.activeSelf);
		Assert.False(favourite.gameObject.activeSelf);
		Assert.Equal(player.candySugarAmount, Play.Get<float>(player, "m_sugarLevel"));
	}

	/// <summary>
	/// A bagged candy goes back to the pool; reused, it flies to the bag as it did the first time.
	/// </summary>
	[Fact]
	public void PooledCandyFliesAgainAsTheFirstTime()
	{
		Play.Street();
		PlayerController.Instance.transform.position = new Vector3(85, 0, -10);
		DroppedCandy candy = Play.Drop(CandyType.Lollipop);
		int Flight()
		{
			int frames = 0;
			for (; frames < 600 && candy.gameObject.activeSelf; frames++)
				Runner.Frames(0);
			return frames;
		}
		int first = Flight();
		Assert.Same(candy, Play.Drop(CandyType.Lollipop));
		Assert.InRange(Flight(), first - 1, first + 1);
	}

	/// <summary>
	/// Rush from 10, crash on reaching 15 with vomiting for vomitDuration, and a candy eaten during
	/// recovery crashes again.
	/// </summary>
	[Fact]
	public void SugarRushesAtTenCrashesAtFifteenAndAgainDuringRecovery()
	{
		Play.Street();
		PlayerController player = PlayerController.Instance;
		player.transform.position = new Vector3(85, 0, -10);
		ParticleSystem vomit = player.vomitObject.GetComponent<ParticleSystem>();

		Play.Set(player, "m_sugarLevel", 9.25f);
		Play.Set(player, "m_eatAmount", 1.0f);
		Assert.Equal(PlayerController.SugarState.Normal, player.SugarLevelState);
		Runner.Frames(1.1f);
		Assert.Equal(PlayerController.SugarState.Rush, player.SugarLevelState);
		Assert.Equal(player.rushMoveSpeed, player.m_moveSpeed);

		Play.Set(player, "m_sugarLevel", 14.25f);
		Play.Set(player, "m_eatAmount", 1.0f);
		for (int i = 0; i < 70 && !vomit.isPlaying; i++)
			Runner.Frames(0);
		Assert.Equal(-10.0f, Play.Get<float>(player, "m_sugarLevel"));
		Runner.Frames(player.vomitDuration - 0.1f);
		Assert.True(vomit.isPlaying);
		Runner.Frames(0.2f);
		Assert.False(vomit.isPlaying);

		Assert.Equal(PlayerController.SugarState.Recovery, player.SugarLevelState);
		Play.Set(player, "m_eatAmount", 1.0f);
		for (int i = 0; i < 70 && !vomit.isPlaying; i++)
			Runner.Frames(0);
		Assert.True(vomit.isPlaying);
		Assert.Equal(PlayerController.SugarState.Crash, player.SugarLevelState);
	}
	#endregion

	#region Trading
	/// <summary>
	/// The child's mood from the offer's value against the child's own offer (its chocolate bars,
	/// 40 each): the player offers a snake by keys, or the child takes it as its favourite.
	/// </summary>
	[Theory]
	[InlineData(CandyType.FakeTeeth, 0, 40, false, Mood.Sad)]    // nothing offered on either side
	[InlineData(CandyType.FakeTeeth, 1, 40, true, Mood.Happy)]   // equal value
	[InlineData(CandyType.Snake, 1, 30, false, Mood.Normal)]     // 75% with the child's favourite
	[InlineData(CandyType.Snake, 1, 29, false, Mood.Sad)]        // below 75% with the favourite
	[InlineData(CandyType.FakeTeeth, 1, 30, true, Mood.Sad)]     // 75% without the favourite
	public void ChildMoodFollowsOfferValue(CandyType childFavourite, int childChocolates, int snakePrice, bool offerByKeys, Mood expected)
	{
		ChildAgentController child = OpenTrade(childFavourite, new[] { 40, 100, 100, snakePrice, 100 }, new[] { 0, 0, 0, 1, 0 }, new[] { childChocolates, 0, 0, 0, 0 });
		if (offerByKeys)
		{
			Runner.Line("D");
			Runner.Line("D");
			Runner.Line("D");
			Runner.Line("Space");
		}
		Assert.Equal(expected, child.emotionalState);
	}

	/// <summary>
	/// A sad child does not accept when looked up at; Escape then leaves both bags as they were.
	/// </summary>
	[Fact]
	public void SadChildRefusesAndEscapeLeavesBags()
	{
		ChildAgentController child = OpenTrade(CandyType.FakeTeeth, new[] { 40, 100, 100, 10, 100 }, new[] { 0, 2, 0, 1, 0 }, new[] { 1, 0, 3, 0, 0 });
		Runner.Line("D");
		Runner.Line("D");
		Runner.Line("D");
		Runner.Line("Space");
		Assert.Equal(Mood.Sad, child.emotionalState);

		Runner.Line("Tab");
		Runner.Frames(2);
		Assert.Equal(TradeController.TradeState.PlayerLookedUp, TradeController.CurrentState);
		Runner.Line("Space");
		Runner.Frames(0.2f);
		Assert.Equal(TradeController.TradeState.PlayerLookedUp, TradeController.CurrentState);
		Assert.Equal(GameController.GameState.Trade, GameController.CurrentState);

		Runner.Line("Escape");
		Assert.Equal(GameController.GameState.Street, GameController.CurrentState);
		Assert.Equal(new[] { 0, 2, 0, 1, 0 }, Counts(PlayerController.Instance.candyManager));
		Assert.Equal(new[] { 1, 0, 3, 0, 0 }, Counts(child.candyManager));
	}

	/// <summary>
	/// In the tutorial's trade the child is happy only while the player offers everything and takes
	/// nothing but the player's favourite.
	/// </summary>
	[Fact]
	public void TutorialChildHappyOnlyWithEverythingOfferedForTheFavourite()
	{
		Play.Level();
		ChildAgentBase child = GameController.instance.m_tutorialAgent;
		Fill(PlayerController.Instance.candyManager, 0, 2, 0, 1, 0);
		Fill(child.candyManager, 1, 0, 2, 0, 0);
		GameController.SetTutorialState(GameController.TutorialState.WaitForPlayerToInitiateTrade);
		Runner.Frames(0);
		Runner.Line("Space");
		Runner.Frames(0.2f);
		Assert.Equal(GameController.GameState.TutorialTrade, GameController.CurrentState);
		Assert.Equal(TradeController.TradeState.PlayerOffer, TradeController.CurrentState);
		Assert.Equal(Mood.Happy, child.emotionalState);

		Runner.Line("D");
		Runner.Line("Q");   // a jawbreaker taken back
		Assert.Equal(Mood.Sad, child.emotionalState);
		Runner.Line("Space");
		Assert.Equal(Mood.Happy, child.emotionalState);

		Runner.Line("W");   // the child's side
		Runner.Line("D");
		Runner.Line("Space");   // a lollipop asked for
		Assert.Equal(Mood.Sad, child.emotionalState);
	}
	#endregion

	#region Stash
	/// <summary>
	/// With the highest price 60, the bag keeps ceil(60 / price) of each type, sending the rest to
	/// the stash or pulling from it where it holds enough; every favourite is pulled out; Escape
	/// writes both inventories back, and the favourites go to be eaten.
	/// </summary>
	[Fact]
	public void StashBalancesToHighestPricePullsFavouriteAndWritesBack()
	{
		Play.Street();
		PlayerController player = PlayerController.Instance;
		StashEntrance stash = GameController.instance.stashes.Find(s => !s.isTutorialStash);
		Prices(50, 25, 40, 35, 60);
		TreehouseController.instance.highestCandyPrice = 60;
		// Needs (ChocolateBar 2, Jawbreaker 3, Lollipop 2, Snake 2, FakeTeeth 1).
		Fill(player.candyManager, 0, 7, 1, 0, 3);
		Fill(stash.candyManager, 4, 0, 5, 1, 2);
		Play.Set(player, "m_consumeTimer", 0.0f);

		GameController.EnterStash(stash);
		Runner.Frames(0.5f);
		Runner.Line("Escape");

		Assert.Equal(GameController.GameState.Street, GameController.CurrentState);
		Assert.Equal(new[] { 0, 3, 2, 0, 1 }, Counts(player.candyManager));
		Assert.Equal(new[] { 0, 4, 4, 1, 4 }, Counts(stash.candyManager));
		Assert.Equal(4.0f, Play.Get<float>(player, "m_eatAmount"));
	}
	#endregion

	#region Market
	/// <summary>
	/// Each opening price is ceil((1 - 2 × the type's share of all house stock) × 100).
	/// </summary>
	[Fact]
	public void OpeningPricesFollowHouseStock()
	{
		Play.Level();
		int total = 0;
		int[] stock = new int[(int)CandyType.Count];
		foreach (HouseController house in GameController.instance.houses)
		{
			stock[(int)house.candyType] += house.candyAmount;
			total += house.candyAmount;
		}
		for (int i = 0; i < stock.Length; i++)
		{
			Assert.Equal(Mathf.CeilToInt((1.0f - (stock[i] / (float)total) * 2) * 100), TreehouseController.GetCandyPrice((CandyType)i));
		}
	}

	/// <summary>
	/// A queued trade (two jawbreakers for a snake, both at 100 with a stock of 100) moves both
	/// prices to 95, but only after the interval, and only on the street or at the tutorial's
	/// WaitForTreehouseUpdate step, which it then ends.
	/// </summary>
	[Fact]
	public void QueuedTradeAppliedAfterIntervalOnStreetOrTreehouseStep()
	{
		Play.Street();
		TreehouseController treehouse = TreehouseController.instance;
		treehouse.m_tradeQueueProcessInterval = 1;
		Prices(50, 100, 50, 100, 50);
		Dictionary<CandyType, int> stock = Play.Get<Dictionary<CandyType, int>>(treehouse, "m_candyAmounts");
		stock[CandyType.Jawbreaker] = 100;
		stock[CandyType.Snake] = 100;

		Transform table = TradeController.Instance.transform.parent;
		CandyPile[] playerOffer = table.Find("PlayerOfferPiles").GetComponentsInChildren<CandyPile>();
		CandyPile[] npcOffer = table.Find("NPCOfferPiles").GetComponentsInChildren<CandyPile>();
		foreach (CandyPile pile in playerOffer)
			pile.amount = pile.candyType == CandyType.Jawbreaker ? 2 : 0;
		foreach (CandyPile pile in npcOffer)
			pile.amount = pile.candyType == CandyType.Snake ? 1 : 0;

		TreehouseController.PerformTrade(playerOffer, npcOffer);
		Play.Set(treehouse, "m_tradeQueueTimer", 0.0f);
		GameController.SetState(GameController.GameState.Trade);
		Runner.Frames(2);
		GameController.SetState(GameController.GameState.Stash);
		Runner.Frames(2);
		GameController.SetState(GameController.GameState.Tutorial);
		GameController.SetTutorialState(GameController.TutorialState.WaitForTradeToComplete);
		Runner.Frames(2);
		Assert.Equal(100, TreehouseController.GetCandyPrice(CandyType.Jawbreaker));
		Assert.Equal(100, TreehouseController.GetCandyPrice(CandyType.Snake));

		GameController.SetState(GameController.GameState.Street);
		Runner.Frames(0.9f);
		Assert.Equal(100, TreehouseController.GetCandyPrice(CandyType.Jawbreaker));
		Runner.Frames(0.2f);
		Assert.Equal(95, TreehouseController.GetCandyPrice(CandyType.Jawbreaker));
		Assert.Equal(95, TreehouseController.GetCandyPrice(CandyType.Snake));
		Assert.Equal(50, TreehouseController.GetCandyPrice(CandyType.Lollipop));

		TreehouseController.PerformTrade(playerOffer, npcOffer);
		Play.Set(treehouse, "m_tradeQueueTimer", 0.0f);
		GameController.SetState(GameController.GameState.Tutorial);
		GameController.SetTutorialState(GameController.TutorialState.WaitForTreehouseUpdate);
		Runner.Frames(0.9f);
		Assert.Equal(95, TreehouseController.GetCandyPrice(CandyType.Jawbreaker));
		Runner.Frames(0.2f);
		Assert.Equal(90, TreehouseController.GetCandyPrice(CandyType.Jawbreaker));
		Assert.Equal(GameController.TutorialState.PostTradeWalkOff, GameController.CurrentTutorialState);
	}
	#endregion

	#region Houses
	/// <summary>
	/// A knock at the fake teeth house (7 a visitor) drops one candy per dropSpeed; a knock on
	/// cooldown gets nothing; after the cooldown a house with 3 left hands out 3, and then, empty,
	/// nothing.
	/// </summary>
	[Fact]
	public void HouseDropsOneCandyPerDropSpeedAndNothingOnCooldownOrEmpty()
	{
		Play.Street();
		HouseController house = GameController.instance.m_tutorial_TrickOrTreatHouse;
		house.trickOrTreatCooldown = 3;
		int stock = house.candyAmount;
		PlayerController.Instance.transform.position = house.transform.position + new Vector3(0, 0, -1.5f);

		Runner.Line("Space");
		List<int> dropFrames = new List<int>();
		for (int frame = 0, left = house.candyToDrop; frame < 150; frame++)
		{
			Runner.Frames(0);
			Assert.True(left - house.candyToDrop <= 1);
			if (house.candyToDrop < left)
				dropFrames.Add(frame);
			left = house.candyToDrop;
		}
		Assert.Equal(stock - 7, house.candyAmount);
		Assert.Equal(7, dropFrames.Count);
		for (int i = 1; i < dropFrames.Count; i++)
			Assert.InRange(dropFrames[i] - dropFrames[i - 1], 14, 16);

		Runner.Line("Space");
		Runner.Frames(1);
		Assert.Equal(stock - 7, house.candyAmount);
		Assert.Equal(0, house.candyToDrop);

		Runner.Frames(1);
		house.candyAmount = 3;
		Runner.Line("Space");
		Runner.Frames(1);
		Assert.Equal(0, house.candyAmount);

		Runner.Frames(3);
		Runner.Line("Space");
		Runner.Frames(1);
		Assert.Equal(0, house.candyAmount);
		Assert.Equal(0, house.candyToDrop);
	}
	#endregion

	#region Session
	/// <summary>
	/// Bully waves come at 25, 50 and 75% of the session, none before, each once.
	/// </summary>
	[Fact]
	public void BullyWavesAtQuarterHalfAndThreeQuartersOnce()
	{
		Play.Street();
		GameController game = GameController.instance;
		foreach (float fraction in new[] { 0.25f, 0.5f, 0.75f })
		{
			game.currSessionLength = fraction * game.gameSessionLength - 0.5f;
			Assert.Equal(0, Waves(0.4f));
			Assert.Equal(1, Waves(0.2f));
			// The bully camera pans to the bully, then the street goes on.
			for (int i = 0; i < 3600 && GameController.CurrentState == GameController.GameState.BullyCam; i++)
				Runner.Frames(0);
			Assert.Equal(GameController.GameState.Street, GameController.CurrentState);
			Assert.Equal(0, Waves(1));
		}

		// With every bully already out, a wave has none to show and the street goes on.
		foreach (BullyAgentController bully in game.bullies)
			bully.gameObject.SetActive(true);
		Play.Get<Dictionary<float, bool>>(game, "m_bullyIntervals")[0.75f] = false;
		Assert.Equal(0, Waves(0.2f));
		Assert.Equal(GameController.GameState.Street, GameController.CurrentState);
	}

	/// <summary>
	/// Two level changes off the street in a row pause an agent once, so one return to the street
	/// sets it going again: the tutorial child, a street child and a bully.
	/// </summary>
	[Fact]
	public void AgentsPausedByTwoLevelChangesGoOnAfterOneReturnToTheStreet()
	{
		Play.Level();
		TutorialAgentController tutorialChild = GameController.instance.m_tutorialAgent;
		GameController.SetState(GameController.GameState.TutorialTrade);
		GameController.SetState(GameController.GameState.Tutorial);
		GameController.SetState(GameController.GameState.Street);
		Assert.NotEqual(TutorialAgentController.AgentState.Paused, tutorialChild.m_agentState);

		Play.Street();
		Runner.Frames(1.1f);
		ChildAgentController child = System.Array.Find(GameController.instance.childAgents, c => c.gameObject.activeSelf);
		BullyAgentController bully = GameController.instance.bullies[0];
		bully.gameObject.SetActive(true);
		GameController.SetState(GameController.GameState.Trade);
		GameController.SetState(GameController.GameState.Stash);
		GameController.SetState(GameController.GameState.Street);
		Assert.NotEqual(ChildAgentController.AgentState.Paused, child.m_agentState);
		Assert.NotEqual(BullyAgentController.AgentState.Paused, bully.m_agentState);
	}

	/// <summary>
	/// At the session's end the screen fades out, and the menu loads 10 s after the fade, not before.
	/// </summary>
	[Fact]
	public void GameOverReturnsToMenuTenSecondsAfterFade()
	{
		Play.Street();
		GameController.instance.currSessionLength = GameController.instance.gameSessionLength;
		Runner.Frames(0.1f);
		Assert.Equal(GameController.GameState.GameOver, GameController.CurrentState);
		Assert.Equal(ScreenFade.FadeState.FadeOut, ScreenFade.CurrentState);
		for (int i = 0; i < 600 && ScreenFade.CurrentState == ScreenFade.FadeState.FadeOut; i++)
			Runner.Frames(0);

		Runner.Frames(9.8f);
		Assert.NotNull(GameController.instance);
		Runner.Frames(0.4f);
		Assert.Null(GameController.instance);
		Assert.NotNull(GameObject.Find("MainMenu"));
	}
	#endregion
}
