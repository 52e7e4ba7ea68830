// Job tests: one per job of PLAN.md "The jobs", each played by keys and frames on a scene the example builds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Game = GameController.GameState;
using Mood = ChildAgentBase.EmotionalState;
using Step = GameController.TutorialState;

public class JobTests
{
	#region Helpers
	/// <summary>
	/// Runs frames until the condition holds, for at most the seconds given; returns the condition.
	/// </summary>
	private static bool Until(Func<bool> condition, float seconds)
	{
		for (int i = 0; i < seconds / Runner.FrameTime && !condition(); i++)
		{
			Runner.Frames(Runner.FrameTime);
		}
		return condition();
	}

	/// <summary>
	/// Runs input lines as the start reads them ("KEY[+KEY] [SECONDS]" or "wait SECONDS").
	/// </summary>
	private static void Keys(params string[] lines)
	{
		foreach (string line in lines)
		{
			Runner.Line(line);
		}
	}

	private static PlayerController Player { get { return PlayerController.Instance; } }

	private static Dictionary<CandyType, int> Bag { get { return PlayerController.Instance.candyManager.candies; } }

	private static int Price(CandyType type) { return TreehouseController.GetCandyPrice(type); }
	#endregion

	/// <summary>
	/// Job 1: W/S and the arrows select, Return opens Instructions and Credits, Escape goes back,
	/// Play loads the level; in the built start, Exit quits.
	/// </summary>
	[Fact]
	public void MainMenu_SelectsOpensScreensPlaysAndExits()
	{
		Scenes.Register();
		Runner.Load("MainMenu");
		MainMenuController menu = GameObject.Find("MainMenu").GetComponent<MainMenuController>();
		Keys("S", "Return");
		Assert.True(menu.instructionsCanvas.activeSelf);
		Assert.False(menu.mainMenuCanvas.activeSelf);
		Runner.Line("Escape");
		Assert.True(menu.mainMenuCanvas.activeSelf);
		Keys("DownArrow", "Return");
		Assert.True(menu.creditsCanvas.activeSelf);
		Keys("Escape", "W", "UpArrow", "Return");
		Assert.NotNull(GameController.instance);

		// Stdin stays open: the start stops only if the game quits.
		System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true
		};
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
		using (System.Diagnostics.Process start = System.Diagnostics.Process.Start(info))
		{
			_ = start.StandardOutput.ReadToEndAsync();
			Task<string> errors = start.StandardError.ReadToEndAsync();
			start.StandardInput.Write("S\nS\nS\nReturn\n");
			start.StandardInput.Flush();
			bool exited = start.WaitForExit(30000);
			if (!exited)
			{
				start.Kill();
			}
			Assert.True(exited, "the start did not quit on Exit");
			Assert.Equal("", errors.Result);
			Assert.Equal(0, start.ExitCode);
		}
	}

	/// <summary>
	/// Job 2: the tutorial played by the keys of example/play.txt, from the fade-in to the street.
	/// </summary>
	[Fact]
	public void Tutorial_PlaysThroughToTheStreetSession()
	{
		Play.Level();
		Runner.Line("LeftShift+F12");
		Assert.Equal(15.0f, Time.timeScale);
		Runner.Line("LeftShift+F12");
		Assert.Equal(1.0f, Time.timeScale);

		Assert.True(Until(() => GameController.CurrentTutorialState == Step.CollectCandy, 40));
		Runner.Line("S+A 0.5");
		Assert.True(Until(() => GameController.CurrentTutorialState == Step.WaitForPlayerToInitiateTrade, 15));
		Runner.Line("Space");
		Assert.Equal(Game.TutorialTrade, GameController.CurrentState);
		Keys("wait 1", "Tab", "wait 4", "Space");
		Assert.Equal(Step.WaitForTreehouseUpdate, GameController.CurrentTutorialState);
		Assert.True(Until(() => GameController.CurrentTutorialState == Step.WaitForPlayerToCollectCandy, 45));
		Runner.Line("D 1.6");
		Assert.True(Until(() => GameController.CurrentTutorialState == Step.WaitForPlayerToEnterStash, 15));
		Runner.Line("Space");
		Assert.Equal(Game.TutorialStash, GameController.CurrentState);
		Keys("wait 1", "Escape");
		Assert.True(Until(() => GameController.CurrentState == Game.Street, 1));
		Assert.Equal(Step.Finished, GameController.CurrentTutorialState);
	}

	/// <summary>
	/// Job 3: W/the up arrow walk at the normal speed, at the rush speed in a sugar rush; D turns.
	/// </summary>
	[Fact]
	public void Walking_KeysMoveAndTurnThePlayerAtTheSugarSpeed()
	{
		Play.Street();
		Vector3 start = Player.transform.position;
		Runner.Press(1, KeyCode.W);
		Assert.InRange(Player.transform.position.z - start.z, 2.8f, 3.2f);

		Play.Set(Player, "m_sugarLevel", 12.0f);
		start = Player.transform.position;
		Runner.Press(1, KeyCode.UpArrow);
		Assert.InRange(Player.transform.position.z - start.z, 4.8f, 5.3f);

		Play.Set(Player, "m_sugarLevel", 0.0f);
		Runner.Press(1, KeyCode.D);
		Assert.True(Player.transform.forward.x > 0.99f);
	}

	/// <summary>
	/// Job 4: Space at a door: one visitor gets FakeTeeth's 7, dropped one per dropSpeed; E again
	/// within the cooldown gets nothing.
	/// </summary>
	[Fact]
	public void TrickOrTreat_KnockHandsOutOneCandyPerDropSpeedThenCoolsDown()
	{
		Play.Street();
		HouseController house = GameObject.Find("HouseFakeTeeth").GetComponent<HouseController>();
		int stock = house.candyAmount;
		Player.transform.position = house.transform.position + new Vector3(0, 0, -1.5f);
		Runner.Line("Space");
		Assert.Equal(stock - 7, house.candyAmount);
		Runner.Frames(0.5f);
		Assert.InRange(house.candyToDrop, 3, 5);
		Runner.Frames(2);
		Assert.Equal(0, house.candyToDrop);

		Runner.Line("E");
		Runner.Frames(0.5f);
		Assert.Equal(stock - 7, house.candyAmount);
	}

	/// <summary>
	/// Job 5: walking onto candy bags it or eats the favourite one per cooldown; rush, then crash with
	/// vomiting; a full bag takes no more.
	/// </summary>
	[Fact]
	public void Candy_TouchedCandyIsBaggedOrEatenUntilRushCrashAndAFullBag()
	{
		Play.Street();
		Vector3 ahead = Player.transform.position + new Vector3(0, 0.3f, 1.5f);
		Play.Drop(CandyType.Jawbreaker, ahead);
		Play.Drop(CandyType.ChocolateBar, ahead);
		Play.Drop(CandyType.ChocolateBar, ahead);
		Runner.Frames(0.5f);
		Play.Set(Player, "m_sugarLevel", 13.9f);
		Runner.Press(0.5f, KeyCode.W);
		Assert.Equal(1, Bag[CandyType.Jawbreaker]);
		Assert.Equal(0, Bag[CandyType.ChocolateBar]);
		Assert.True(Player.m_consumeDisplay.activeSelf);

		Assert.True(Until(() => Player.SugarLevelState == PlayerController.SugarState.Rush, 1.1f));
		Assert.Equal(1.0f, Play.Get<float>(Player, "m_eatAmount"));
		Assert.True(Until(() => Player.SugarLevelState == PlayerController.SugarState.Recovery, 1.1f));
		Assert.True(Player.vomitObject.GetComponent<ParticleSystem>().isPlaying);

		Bag[CandyType.Lollipop] = 24;
		Play.Drop(CandyType.Snake);
		Runner.Frames(1);
		Assert.Equal(0, Bag[CandyType.Snake]);
		Assert.Equal(25, Player.candyManager.BagCount());
	}

	/// <summary>
	/// Job 6: Space by a child opens the table with its offer; S/D/Space ask for its candy, W/D/Q take
	/// the player's back; the child's mood follows; Tab and Space accept unless it is sad.
	/// </summary>
	[Fact]
	public void Trading_OfferMoodLookUpAndAcceptMoveCandyBothWays()
	{
		Play.Street();
		Runner.Frames(1.1f);
		ChildAgentController child = GameController.instance.childAgents.First(c => c.gameObject.activeSelf);
		child.candyManager.candyPriority = new[] { CandyType.Snake, CandyType.Jawbreaker, CandyType.Lollipop, CandyType.FakeTeeth, CandyType.ChocolateBar };
		child.candyManager.candies[CandyType.Jawbreaker] = 1;
		Bag[CandyType.Snake] = 3;
		Player.transform.position = child.transform.position + new Vector3(1, 0, 0);
		Runner.Line("Space");
		Assert.Equal(Game.Trade, GameController.CurrentState);
		Runner.Frames(0.2f);
		Dictionary<TradePileType, CandyPile[]> piles = Play.Get<Dictionary<TradePileType, CandyPile[]>>(TradeController.Instance, "m_piles");
		// The child's opening offer: the player's snakes, its favourite.
		Assert.Equal(3, piles[TradePileType.PlayerOffer][CandyPile.GetCandyIndex(CandyType.Snake)].amount);

		// S to the child's side, D to its jawbreaker, Space asks for it: three snakes please the child.
		Keys("S", "D", "Space");
		Assert.Equal(1, piles[TradePileType.NPCOffer][CandyPile.GetCandyIndex(CandyType.Jawbreaker)].amount);
		Assert.Equal(Mood.Happy, child.emotionalState);
		// W back, D D to the snakes, Q Q takes two back: one snake for a jawbreaker is too little.
		Keys("W", "D", "D", "Q", "Q");
		Assert.Equal(1, piles[TradePileType.PlayerOffer][CandyPile.GetCandyIndex(CandyType.Snake)].amount);
		Assert.Equal(Mood.Sad, child.emotionalState);

		// Looking up, Space: the sad child refuses; down again, two more snakes; up, Space accepts.
		Keys("Tab", "wait 3", "Space");
		Assert.Equal(TradeController.TradeState.PlayerLookedUp, TradeController.CurrentState);
		Keys("Tab", "wait 3", "Space", "Space");
		Assert.Equal(Mood.Happy, child.emotionalState);
		Keys("Tab", "wait 3", "Space");
		Assert.Equal(Game.Street, GameController.CurrentState);
		Assert.Equal(0, Bag[CandyType.Snake]);
		Assert.Equal(1, Bag[CandyType.Jawbreaker]);
		Assert.Equal(0, child.candyManager.candies[CandyType.Jawbreaker]);
		Assert.Equal(2, Play.Get<ICollection>(TreehouseController.instance, "m_tradeUpdateQueue").Count);
	}

	/// <summary>
	/// Job 7: Space at a stash: the bag keeps three lollipops for the highest price and gets the
	/// favourites out; D/Q/Space move candy; Tab, Escape write both back; the favourites are eaten.
	/// </summary>
	[Fact]
	public void Stash_BalancesPullsTheFavouriteMovesCandyAndWritesBack()
	{
		Play.Street();
		StashEntrance stash = GameObject.Find("Stash").GetComponent<StashEntrance>();
		Bag[CandyType.Lollipop] = 5;
		Bag[CandyType.Snake] = 1;
		stash.candyManager.candies[CandyType.ChocolateBar] = 2;
		TreehouseController.instance.highestCandyPrice = 3 * Price(CandyType.Lollipop);
		Player.transform.position = stash.transform.position + new Vector3(0, 0, -1.5f);
		Runner.Line("Space");
		Assert.Equal(Game.Stash, GameController.CurrentState);
		Runner.Frames(0.2f);
		Dictionary<StashPileType, CandyPile[]> piles = Play.Get<Dictionary<StashPileType, CandyPile[]>>(StashController.Instance, "m_piles");
		Assert.Equal(3, piles[StashPileType.Player][CandyPile.GetCandyIndex(CandyType.Lollipop)].amount);
		Assert.Equal(2, piles[StashPileType.Player][CandyPile.GetCandyIndex(CandyType.ChocolateBar)].amount);

		// D D to the lollipops, Q takes one out; D to the snake, Space puts it in; Tab, Escape leaves.
		Keys("D", "D", "Q", "D", "Space", "Tab", "wait 3", "Escape");
		Assert.Equal(Game.Street, GameController.CurrentState);
		Assert.Equal(4, Bag[CandyType.Lollipop]);
		Assert.Equal(0, Bag[CandyType.Snake]);
		Assert.Equal(0, Bag[CandyType.ChocolateBar]);
		Assert.Equal(1, stash.candyManager.candies[CandyType.Lollipop]);
		Assert.Equal(1, stash.candyManager.candies[CandyType.Snake]);
		Assert.Equal(0, stash.candyManager.candies[CandyType.ChocolateBar]);
		Runner.Frames(2.5f);
		Assert.Equal(1.5f, Play.Get<float>(Player, "m_sugarLevel"), 3);
	}

	/// <summary>
	/// Job 8: opening prices from the houses' stock; a queued trade (three snakes for a jawbreaker)
	/// lowers both prices at the 15 s interval; the balloons move to the new prices.
	/// </summary>
	[Fact]
	public void Market_PricesFromStockFoldTradesEachIntervalAndMoveBalloons()
	{
		Play.Street();
		int total = GameController.instance.houses.Sum(h => h.candyAmount);
		foreach (HouseController house in GameController.instance.houses)
		{
			Assert.Equal(Mathf.CeilToInt((1.0f - (house.candyAmount / (float)total) * 2) * 100), Price(house.candyType));
		}

		CandyPile[] offer = GameObject.Find("PlayerOfferPiles").GetComponentsInChildren<CandyPile>();
		CandyPile[] counter = GameObject.Find("NPCOfferPiles").GetComponentsInChildren<CandyPile>();
		offer.Single(p => p.candyType == CandyType.Snake).amount = 3;
		counter.Single(p => p.candyType == CandyType.Jawbreaker).amount = 1;
		int snake = Price(CandyType.Snake), jawbreaker = Price(CandyType.Jawbreaker), lollipop = Price(CandyType.Lollipop);
		TreehouseController.PerformTrade(offer, counter);
		Runner.Frames(14);
		Assert.Equal(snake, Price(CandyType.Snake));
		Runner.Frames(1.5f);
		Assert.True(Price(CandyType.Snake) < snake);
		Assert.True(Price(CandyType.Jawbreaker) < jawbreaker);
		Assert.Equal(lollipop, Price(CandyType.Lollipop));

		Runner.Frames(3);
		TreehouseController market = TreehouseController.instance;
		foreach (CandyBalloonController balloon in market.GetComponentsInChildren<CandyBalloonController>())
		{
			float share = (Price(balloon.candyType) - market.lowestCandyPrice) / (market.highestCandyPrice - market.lowestCandyPrice);
			Assert.Equal(7 * share, balloon.transform.localPosition.y, 3);
		}
	}

	/// <summary>
	/// Job 9: a child a second onto a spawn point; the first knocks at the house nearest its spawn
	/// point and collects; the second, bag full, stashes it; all pause off the street.
	/// </summary>
	[Fact]
	public void Children_SpawnTrickOrTreatCollectStashAndPauseOffTheStreet()
	{
		Play.Street();
		ChildAgentController[] pool = GameController.instance.childAgents;
		Runner.Frames(1);
		ChildAgentController first = pool.Single(c => c.gameObject.activeSelf);
		Vector3 spawn = first.transform.position;
		Assert.Contains(GameController.instance.spawnPoints, p => p.transform.position == spawn);
		HouseController nearest = GameController.instance.houses.OrderBy(h => Vector3.Distance(h.transform.position, spawn)).First();
		int stock = nearest.candyAmount;

		Runner.Frames(1);
		ChildAgentController second = pool.Single(c => c.gameObject.activeSelf && c != first);
		CandyType leastLiked = second.candyManager.candyPriority[4];
		second.candyManager.candies[leastLiked] = 25;

		Runner.Frames(3);
		Assert.All(pool, c => Assert.True(c.gameObject.activeSelf));

		Assert.True(Until(() => Play.Get<List<int>>(first, "m_housesDone").Contains(nearest.gameObject.GetInstanceID()), 15));
		Assert.True(Until(() => nearest.candyAmount < stock, 1));
		Assert.True(Until(() => pool.Any(c => c != second && c.candyManager.BagCount() + Play.Get<int>(c, "m_eatAmount") + c.m_sugarLevel > 0), 10));
		Assert.True(Until(() => second.candyManager.BagCount() == 0, 25));
		Assert.True(Play.Get<StashEntrance>(second, "m_stashLocation").candyManager.candies[leastLiked] >= 25);

		StashEntrance stash = GameController.instance.stashes[0];
		Player.transform.position = stash.transform.position + new Vector3(0, 0, -1.5f);
		Runner.Line("Space");
		Assert.All(pool, c => Assert.Equal(ChildAgentController.AgentState.Paused, c.m_agentState));
		Assert.All(pool, c => Assert.False(c.GetComponent<NavMeshAgent>().enabled));
	}

	/// <summary>
	/// Job 10: at 25% of the session the bully camera shows a bully; on the street it goes for the
	/// player with candy in reach, who drops it all; its quota met, it leaves.
	/// </summary>
	[Fact]
	public void Bullies_WaveComesHitsThePlayerWithCandyAndLeaves()
	{
		Play.Street();
		GameController game = GameController.instance;
		game.currSessionLength = 0.25f * game.gameSessionLength - 0.05f;
		Runner.Frames(0.1f);
		Assert.Equal(Game.BullyCam, GameController.CurrentState);
		BullyAgentController bully = game.bullies.Single(b => b.gameObject.activeSelf);
		Vector3 spawn = bully.transform.position;
		bully.m_targetQuota = 0;
		Assert.True(Until(() => GameController.CurrentState == Game.Street, 40));
		Assert.InRange(game.bullyCamera.transform.position.x, spawn.x - 0.1f, spawn.x + 0.1f);
		Assert.True(bully.gameObject.activeSelf && bully.transform.position == spawn, "the bully left before the bully camera got to it");

		// On its way out, with its quota met, it passes the player by; with one more to go, it does not.
		Bag[CandyType.Jawbreaker] = 3;
		Player.transform.position = spawn + new Vector3(spawn.x < 35 ? 3 : -3, 0, 0);
		Assert.True(Until(() => bully.m_agentState == BullyAgentController.AgentState.Moving, 5));
		Runner.Frames(0.2f);
		Assert.True(bully.m_target == null);
		bully.m_targetQuota = 1;
		Assert.True(Until(() => bully.m_targetsHit == 1, 5));
		Assert.True(Until(() => Player.candyManager.BagCount() == 0, 2));
		Assert.True(Until(() => !bully.gameObject.activeSelf, 90));
	}

	/// <summary>
	/// Job 11: the moon moves and rings at 600, 450 and 300 s left; at the end the screen fades out
	/// and 10 s later the menu loads; Right Alt+Right Ctrl+F12 goes there at once.
	/// </summary>
	[Fact]
	public void SessionEnd_MoonRingsFadesOutAndReturnsToTheMenu()
	{
		Play.Street();
		GameController game = GameController.instance;
		MoonController moon = GameObject.Find("MoonController").GetComponent<MoonController>();
		AudioSource bell = moon.GetComponent<AudioSource>();
		// The bully waves are another job's: they count as come.
		Dictionary<float, bool> waves = Play.Get<Dictionary<float, bool>>(game, "m_bullyIntervals");
		foreach (float wave in waves.Keys.ToList())
		{
			waves[wave] = true;
		}
		foreach (float left in new[] { 600.0f, 450.0f, 300.0f })
		{
			Assert.False(bell.isPlaying);
			game.currSessionLength = game.gameSessionLength - left;
			Runner.Frames(Runner.FrameTime);
			Assert.True(bell.isPlaying);
			Assert.Equal(Mathf.Lerp(0, 65, game.currSessionLength / game.gameSessionLength), moon.transform.position.x, 1);
			Runner.Frames(0.6f);
		}

		game.currSessionLength = game.gameSessionLength - 0.05f;
		Runner.Frames(0.1f);
		Assert.Equal(Game.GameOver, GameController.CurrentState);
		Assert.Equal(ScreenFade.FadeState.FadeOut, ScreenFade.CurrentState);
		Assert.True(Until(() => ScreenFade.CurrentState == ScreenFade.FadeState.Idle, 5));
		Assert.Equal(Color.black, GameObject.FindGameObjectWithTag("ScreenFade").GetComponent<Image>().color);
		Runner.Frames(9);
		Assert.NotNull(GameController.instance);
		Assert.True(Until(() => GameObject.Find("MainMenu") != null, 2));

		Play.Street();
		Runner.Line("RightAlt+RightControl+F12");
		Assert.NotNull(GameObject.Find("MainMenu"));
	}

	/// <summary>
	/// Job 12: the fade-in, the camera following, the circle over a door in reach, the heart and the
	/// consume display for a favourite, a pile's height and highlight.
	/// </summary>
	[Fact]
	public void Presentation_FadeCameraCircleHeartConsumeDisplayAndPiles()
	{
		Play.Level();
		Image fade = GameObject.FindGameObjectWithTag("ScreenFade").GetComponent<Image>();
		Assert.True(fade.enabled);
		Assert.True(Until(() => !fade.enabled, 5));

		Play.Street();

		Transform door = GameObject.Find("HouseFakeTeeth").transform;
		Player.transform.position = door.position + new Vector3(0, 0, -3);
		Runner.Press(0.4f, KeyCode.W);
		Assert.Equal(Player.transform.position + new Vector3(0, 5, -8), Camera.main.transform.position);
		Projector[] circles = GameObject.Find("ProjectorContainer").GetComponentsInChildren<Projector>();
		Assert.Contains(circles, c => c.transform.position == door.position + new Vector3(0, 2, 0));

		Heart heart = Play.Get<Heart>(Player, "m_heartDisplay");
		Play.Drop(CandyType.ChocolateBar);
		Runner.Frames(0.1f);
		Assert.True(heart.GetComponent<Renderer>().enabled);
		Assert.True(Player.m_consumeDisplay.activeSelf);
		Runner.Frames(3.5f);
		Assert.False(heart.GetComponent<Renderer>().enabled);
		Assert.False(Player.m_consumeDisplay.activeSelf);

		CandyPile pile = GameObject.Find("NPCOfferPiles").GetComponentsInChildren<CandyPile>()[0];
		pile.amount = 25;
		pile.highlight = true;
		Runner.Frames(Runner.FrameTime);
		Assert.Equal(pile.maxY, pile.transform.localPosition.y, 4);
		Assert.Equal(0.005f, pile.GetComponent<Renderer>().material.GetFloat("_Outline"), 4);
	}

	/// <summary>
	/// Job 13: the stash's one-shots play on copies of the placeholder source, removed once played; a
	/// knock plays on the house's source; the music follows the state there and back.
	/// </summary>
	[Fact]
	public void Audio_OneShotsAndTheMusicFollowingTheState()
	{
		Play.Street();
		GameController game = GameController.instance;
		StashEntrance stash = GameObject.Find("Stash").GetComponent<StashEntrance>();
		Player.transform.position = stash.transform.position + new Vector3(0, 0, -1.5f);
		Runner.Line("Space");
		List<AudioSource> copies = AudioManager.Get().generatedSources;
		AudioSource enter = copies.Single(s => s.clip == StashController.Instance.m_stashEnterClip);
		Assert.True(enter.isPlaying);
		Assert.True(game.m_transitionalMusicSource.isPlaying);
		Assert.Equal(game.m_tradeBackgroundMusic, game.m_transitionalMusicSource.clip);
		Assert.Equal(0.0f, game.m_streetMusicSource.volume);
		Runner.Frames(0.6f);
		Assert.DoesNotContain(enter, copies);
		Assert.True(enter == null);

		Runner.Line("Escape");
		Assert.False(game.m_transitionalMusicSource.isPlaying);
		Assert.Equal(0.05f, game.m_streetMusicSource.volume);

		HouseController house = GameObject.Find("HouseChocolateBar").GetComponent<HouseController>();
		Player.transform.position = house.transform.position + new Vector3(0, 0, -1.5f);
		Runner.Line("Space");
		AudioSource door = house.GetComponent<AudioSource>();
		Assert.Equal(house.doorKnockClip, door.clip);
		Assert.True(door.isPlaying);
		Assert.Equal(0.5f, door.volume);

		Assert.True(game.m_streetMusicSource.isPlaying, "the street music is not playing on the street");
	}

	/// <summary>
	/// Job 14: Space beside a rock removes it.
	/// </summary>
	[Fact]
	public void Rock_InteractingRemovesIt()
	{
		Play.Street();
		GameObject rock = GameObject.Find("Rock");
		Player.transform.position = rock.transform.position + new Vector3(1, 0, 0);
		Runner.Line("Space");
		Assert.True(rock == null);
	}

	/// <summary>
	/// Job 15: logged lines show on the debug text while it is enabled, and not while it is not.
	/// </summary>
	[Fact]
	public void DebugDisplay_ShowsLoggedLinesWhileEnabled()
	{
		Play.Street();
		Text text = GameObject.Find("DebugDisplay").GetComponent<DebugDisplayController>().debugText;
		text.enabled = true;
		DebugDisplayController.Log("hello");
		Runner.Frames(Runner.FrameTime);
		Assert.Contains("hello", text.text);
		Assert.True(text.text.Split("Game State").Length <= 2, "lines logged while the text was hidden are shown");
		Runner.Frames(Runner.FrameTime);
		Assert.Contains("Game State = Street", text.text);
		Assert.DoesNotContain("hello", text.text);

		text.enabled = false;
		DebugDisplayController.Log("hidden");
		Runner.Frames(Runner.FrameTime);
		Assert.DoesNotContain("hidden", text.text);
	}

	/// <summary>
	/// Job 16: no pad is connected; a vibration request reaches the device.
	/// </summary>
	[Fact]
	public void GamePad_ReportsNoPadAndPassesVibration()
	{
		Assert.False(XInputDotNetPure.GamePad.GetState(XInputDotNetPure.PlayerIndex.One).IsConnected);
		XInputDotNetPure.GamePad.SetVibration(XInputDotNetPure.PlayerIndex.Two, 0.25f, 0.75f);
		float[] left = (float[])typeof(XInputDotNetPure.Imports).GetField("s_leftMotor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		float[] right = (float[])typeof(XInputDotNetPure.Imports).GetField("s_rightMotor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		Assert.Equal(0.25f, left[1]);
		Assert.Equal(0.75f, right[1]);
	}
}
