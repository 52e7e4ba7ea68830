// The two scenes and the resources the scripts load, built in code as Unity's editor would have saved them.
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Registers "MainMenu" and "PrototypeLevel" with the engine. The street runs along x with the
/// houses' doors at z = 3 facing -z; the tutorial happens around the gate at x = 60; the trade and
/// stash tables sit under the ground at y = -20.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// The five real candy types in CandyType order, with Count left out. Index i ties together the
	/// house at houseX[i], the balloon offset by 2·i on the treehouse and the pile at row position
	/// i on both tables.
	/// </summary>
	private static readonly CandyType[] s_candyTypes = { CandyType.ChocolateBar, CandyType.Jawbreaker, CandyType.Lollipop, CandyType.Snake, CandyType.FakeTeeth };

	/// <summary>
	/// Only hands the builders over as delegates, so nothing is built here. Runner.Start calls this
	/// before its first Load, so "MainMenu" is known by then.
	/// </summary>
	public static void Register()
	{
		SceneManager.RegisterScene("MainMenu", BuildMainMenu);
		SceneManager.RegisterScene("PrototypeLevel", BuildPrototypeLevel);
	}

	#region Main menu
	private static void BuildMainMenu()
	{
		// The input manager is made before the menu object. Its profile is resolved by class name
		// when it is enabled.
		InputObject("MenuKeyboardProfile");

		MainMenuController menu = Make("MainMenu").AddComponent<MainMenuController>();
		menu.mainMenuCanvas = Make("MainMenuCanvas", menu.transform);
		menu.instructionsCanvas = Make("InstructionsCanvas", menu.transform);
		menu.creditsCanvas = Make("CreditsCanvas", menu.transform);
		// Only the main canvas starts visible. The other two stay hidden until the menu turns them
		// on.
		menu.instructionsCanvas.SetActive(false);
		menu.creditsCanvas.SetActive(false);
		// Each button calls the menu method paired with it on click. The array holds them in the
		// order Play, Instructions, Credits, Exit.
		menu.menuItems = new Button[] {
			MenuButton("Play", menu.mainMenuCanvas, menu.PlayGame),
			MenuButton("Instructions", menu.mainMenuCanvas, menu.ShowInstructions),
			MenuButton("Credits", menu.mainMenuCanvas, menu.ShowCredits),
			MenuButton("Exit", menu.mainMenuCanvas, menu.ExitGame)
		};
	}

	private static Button MenuButton(string name, GameObject canvas, UnityEngine.Events.UnityAction action)
	{
		// The button is parented to its canvas, so deactivating the canvas also hides the button.
		Button button = Make(name, canvas.transform).AddComponent<Button>();
		button.onClick.AddListener(action);
		return button;
	}
	#endregion

	#region Prototype level
	private static void BuildPrototypeLevel()
	{
		InputObject("GameKeyboardProfile");
		// Runs on every build of this level, before any object that loads these paths is made.
		RegisterResources();

		// Centre (35, -0.5, 0) with size 120×1×60 spans x -25..95 and z -30..30, with its top face
		// at y = 0. That covers the street and also the parked pools at x -22..-10 and z -25/-20.
		GameObject ground = Make("Ground", null, new Vector3(35, -0.5f, 0));
		ground.layer = LayerMask.NameToLayer("Terrain");
		Box(ground, Vector3.zero, new Vector3(120, 1, 60), false);

		GameObject fade = Make("ScreenFade");
		fade.tag = "ScreenFade";
		fade.AddComponent<Image>().color = Color.black;
		fade.AddComponent<ScreenFade>();

		DebugDisplayController debug = Make("DebugDisplay").AddComponent<DebugDisplayController>();
		debug.debugText = debug.gameObject.AddComponent<Text>();

		AudioManager audio = Make("AudioManager").AddComponent<AudioManager>();
		audio.placeholderSound = Make("PlaceholderSound", audio.transform).AddComponent<AudioSource>();

		// The AudioSource is added before MoonController, so it already exists when the controller
		// is added.
		GameObject moonObject = Make("MoonController");
		moonObject.AddComponent<AudioSource>();
		MoonController moon = moonObject.AddComponent<MoonController>();
		moon.bellClip = Clip("Bell");

		// The player starts a few steps before the gate the tutorial walks it to, (60, 0.1, -3.71).
		GameObject playerObject = Character("Player", new Vector3(57, 0, -3.71f), 0.75f);
		playerObject.tag = "Player";
		// Anchors must run before the Part lookups below. Part throws if a path is missing.
		Anchors(playerObject);
		PlayerController player = playerObject.AddComponent<PlayerController>();
		player.normalMoveSpeed = 3;
		player.crashMoveSpeed = 1.5f;
		player.rushMoveSpeed = 5;
		player.candyBagObject = Part(playerObject, "CandyBag");
		player.headObject = Part(playerObject, "Head");
		player.vomitObject = Part(playerObject, "Head/Vomit");
		player.m_consumeDisplay = Part(playerObject, "Head/ConsumeDisplay");
		player.consumeCandyClip = Clip("ConsumeCandy");
		player.vomitClip = Clip("Vomit");
		player.candyDropClip = Clip("CandyDrop");
		player.m_walkClip = Clip("Walk");
		player.m_runClip = Clip("Run");
		player.m_screamClips = new AudioClip[] { Clip("Scream") };

		// Levels: the cameras GameController switches per state.
		Transform levels = Make("Levels").transform;
		Transform street = Make("StreetLevel", levels).transform;
		// Set to the player's start plus the follow padding: (57, 0 + 5, -3.71 - 8) = (57, 5,
		// -11.71). The first frame then begins where CameraFollow would place it.
		GameObject mainCamera = Make("Main Camera", street, new Vector3(57, 5, -11.71f));
		mainCamera.tag = "MainCamera";
		// Pitched 25° down toward the street.
		mainCamera.transform.eulerAngles = new Vector3(25, 0, 0);
		mainCamera.AddComponent<Camera>();
		CameraFollow follow = mainCamera.AddComponent<CameraFollow>();
		follow.objectToFollow = playerObject;
		follow.yPadding = 5;
		follow.zPadding = -8;
		// The bully camera eases to each wave's spawn point and must get there before the bully's
		// 2.5 s idle ends, so the spawn points (the tutorial's too) lie within about 14 units of it.
		Camera bullyCamera = Make("BullyCamera", street, new Vector3(65, 5, -11.85f)).AddComponent<Camera>();
		Transform tradeLevel = Make("TradeLevel", levels).transform;
		Transform stashLevel = Make("StashLevel", levels).transform;
		Transform background = Make("Background", levels).transform;
		Make("TreehouseCamera", background, new Vector3(30, 6, 12)).AddComponent<Camera>();

		// Houses, doors at z = 3; the last one, by the gate, is the tutorial's.
		HouseController[] houses = new HouseController[5];
		// Doors every 12 units from 8 to 44, then a gap to 64. Only house 4 (FakeTeeth, at x = 64)
		// lies inside the tutorial walls at x 55..73.
		float[] houseX = { 8, 20, 32, 44, 64 };
		for (int i = 0; i < houses.Length; i++)
		{
			houses[i] = House(s_candyTypes[i], new Vector3(houseX[i], 0, 3));
		}

		// Each street stash stands between two houses: x = 14 between 8 and 20, and x = 38 between
		// 32 and 44. Both are level with the doors at z = 3.
		Stash("Stash", new Vector3(14, 0, 3), false);
		Stash("Stash", new Vector3(38, 0, 3), false);
		// The tutorial stash sits in front of the street at z = -4. StashButtonPressIndicator is
		// placed 2.5 above it, at the same x and z.
		GameObject tutorialStash = Stash("TutorialStash", new Vector3(67, 0, -4), true);

		// A rock on the street, out of reach of every door, stash, spawn point and the trade meetup point.
		GameObject rock = Make("Rock", null, new Vector3(32, 0, -4));
		// A centre of 0.3 with radius 0.3 rests the sphere on the ground top at y = 0.
		Sphere(rock, new Vector3(0, 0.3f, 0), 0.3f, false);
		rock.AddComponent<InteractableObject>().interactableType = InteractableObjectType.Rock;
		rock.AddComponent<Rock>();

		float[] spawnX = { 2, 26, 50 };
		foreach (float x in spawnX)
		{
			// Spawn points at x 2, 26 and 50, on the street side at z = -2.
			Make("SpawnPoint", null, new Vector3(x, 0, -2)).tag = "SpawnPoint";
		}

		// The tutorial child: shows the way to the house, trades and is bullied.
		GameObject guideObject = Character("TutorialChild", new Vector3(68, 0, -1), 3);
		Anchors(guideObject);
		TutorialAgentController guide = guideObject.AddComponent<TutorialAgentController>();
		guide.normalMoveSpeed = 2;
		guide.crashMoveSpeed = 1;
		guide.rushMoveSpeed = 3.5f;
		guide.candyBagObject = Part(guideObject, "CandyBag");
		guide.headObject = Part(guideObject, "Head");
		guide.vomitObject = Part(guideObject, "Head/Vomit");
		guide.m_consumeDisplay = Part(guideObject, "Head/ConsumeDisplay");
		guide.eyeObject = Part(guideObject, "Head/Eyes");
		guide.consumeCandyClip = Clip("ConsumeCandy");
		guide.vomitClip = Clip("Vomit");
		guide.candyDropClip = Clip("CandyDrop");
		guide.m_walkClip = Clip("Walk");
		guide.m_runClip = Clip("Run");
		guide.m_screamClip = Clip("Scream");
		guide.m_greetClip = Clip("Greet");

		// The pool of street children, spawned by GameController.
		ChildAgentController[] children = new ChildAgentController[5];
		for (int i = 0; i < children.Length; i++)
		{
			// The pool waits off the street at z = -20, 3 units apart: x -10, -13, -16, -19 and
			// -22 for i = 0..4.
			GameObject childObject = Character("Child" + i, new Vector3(-10 - 3 * i, 0, -20), 3);
			childObject.tag = "ChildNPC";
			Anchors(childObject);
			childObject.AddComponent<InteractableObject>().interactableType = InteractableObjectType.Child;
			ChildAgentController child = childObject.AddComponent<ChildAgentController>();
			child.normalMoveSpeed = 2;
			child.crashMoveSpeed = 1;
			child.rushMoveSpeed = 3.5f;
			child.candyBagObject = Part(childObject, "CandyBag");
			child.headObject = Part(childObject, "Head");
			child.vomitObject = Part(childObject, "Head/Vomit");
			child.m_consumeDisplay = Part(childObject, "Head/ConsumeDisplay");
			child.eyeObject = Part(childObject, "Head/Eyes");
			child.m_consumeCandyClip = Clip("ConsumeCandy");
			child.m_vomitClip = Clip("Vomit");
			child.m_candyDropClip = Clip("CandyDrop");
			child.m_walkClip = Clip("Walk");
			child.m_runClip = Clip("Run");
			child.m_screamClips = new AudioClip[] { Clip("Scream") };
			children[i] = child;
		}

		// The pool of bullies, sent in waves by GameController.
		BullyAgentController[] bullies = new BullyAgentController[3];
		for (int i = 0; i < bullies.Length; i++)
		{
			// A trigger radius of 0 gives bullies no trigger sphere. They get no anchors, so no
			// Part lookups are made for them.
			GameObject bullyObject = Character("Bully" + i, new Vector3(-10 - 3 * i, 0, -25), 0);
			BullyAgentController bully = bullyObject.AddComponent<BullyAgentController>();
			bully.m_hitClip = Clip("Hit");
			bully.m_laughClip = Clip("Laugh");
			bully.m_walkClip = Clip("Walk");
			bully.m_runClip = Clip("Run");
			bullies[i] = bully;
		}

		// Made after every object it references, so each field can be assigned directly.
		GameController game = Make("GameController").AddComponent<GameController>();
		game.player = player;
		game.moon = moon;
		game.childAgents = children;
		game.bullies = bullies;
		game.bullyCamera = bullyCamera;
		// These flank the tutorial house at x = 64, at 60 and 70. They stand at z = 1.5, between
		// the street and the doors.
		game.bullySpawnPoints = new GameObject[] { Make("BullySpawnWest", null, new Vector3(60, 0, 1.5f)), Make("BullySpawnEast", null, new Vector3(70, 0, 1.5f)) };
		game.m_streetMusicSource = game.gameObject.AddComponent<AudioSource>();
		game.m_transitionalMusicSource = game.gameObject.AddComponent<AudioSource>();
		game.m_streetBackgroundMusic = Clip("StreetMusic");
		game.m_bullyBackgroundMusic = Clip("BullyMusic");
		game.m_tradeBackgroundMusic = Clip("TradeMusic");
		// Only the street source starts with a clip. The transitional source is made with none.
		game.m_streetMusicSource.clip = game.m_streetBackgroundMusic;
		game.m_streetMusicSource.loop = true;
		game.m_transitionalMusicSource.loop = true;
		game.m_tutorialAgent = guide;
		// houses[4] is the FakeTeeth house at x = 64, inside the tutorial walls.
		game.m_tutorial_TrickOrTreatHouse = houses[4];
		// Centre (64, 0, 0) with half sizes 9 and 7 encloses x 55..73 and z -7..7. That holds the
		// player start, the guide, the tutorial door and stash, and the meetup point.
		game.m_tutorial_collectCandyBoundaries = Boundaries(new Vector3(64, 0, 0), 9, 7);
		game.m_tutorial_tradeMeetupPoint = Make("TradeMeetupPoint", null, new Vector3(60, 0, -1));
		game.m_tutorial_tradeButtonPressIndicator = Make("TradeButtonPressIndicator", null, new Vector3(59, 2.5f, -1));
		game.m_tutorial_tradeButtonPressIndicator.SetActive(false);
		game.m_tutorial_stashButtonPressIndicator = Make("StashButtonPressIndicator", null, new Vector3(67, 2.5f, -4));
		game.m_tutorial_stashButtonPressIndicator.SetActive(false);
		game.m_tutorial_bullySpawnPoint = Make("TutorialBullySpawnPoint", null, new Vector3(70, 0, 1.5f));
		game.m_tutorial_childWalkOffPoint = Make("ChildWalkOffPoint", null, new Vector3(64, 0, -1));
		game.m_tutorial_stashToUse = tutorialStash;

		// Both tables sit 20 units apart at y = -20, below the ground, whose bottom face is at y =
		// -1.
		BuildTradeTable(Make("TradeTable", tradeLevel, new Vector3(0, -20, 0)).transform);
		BuildStashTable(Make("StashTable", stashLevel, new Vector3(20, -20, 0)).transform);

		// Last: its Start prices the candy from the houses' stock.
		TreehouseController treehouse = Make("Treehouse", background, new Vector3(30, 0, 20)).AddComponent<TreehouseController>();
		treehouse.gameObject.AddComponent<AudioSource>();
		treehouse.m_pricesUpdatedClip = Clip("PricesUpdated");
		for (int i = 0; i < s_candyTypes.Length; i++)
		{
			// Local x = -4 + 2·i gives -4, -2, 0, 2 and 4, so the balloons are centred on the
			// treehouse.
			CandyBalloonController balloon = Make("Balloon" + s_candyTypes[i], treehouse.transform, new Vector3(-4 + 2 * i, 0, 0)).AddComponent<CandyBalloonController>();
			balloon.candyType = s_candyTypes[i];
		}
	}

	private static HouseController House(CandyType candyType, Vector3 door)
	{
		// The root is placed at the door point, and the collider is offset from it.
		GameObject houseObject = Make("House" + candyType, null, door);
		houseObject.tag = "House";
		houseObject.AddComponent<AudioSource>();
		// The house stands behind its door.
		Box(houseObject, new Vector3(0, 1.5f, 2), new Vector3(4, 3, 3.6f), false);
		houseObject.AddComponent<InteractableObject>().interactableType = InteractableObjectType.Door;
		HouseController house = houseObject.AddComponent<HouseController>();
		// With random choice off, each house keeps the type passed in.
		house.useRandomCandyType = false;
		house.candyType = candyType;
		house.doorKnockClip = Clip("DoorKnock");
		house.candyTossClip = Clip("CandyToss");
		return house;
	}

	private static GameObject Stash(string name, Vector3 position, bool tutorial)
	{
		GameObject stash = Make(name, null, position);
		stash.tag = "Stash";
		// A unit cube centred at y = 0.5 rests on the ground.
		Box(stash, new Vector3(0, 0.5f, 0), Vector3.one, false);
		stash.AddComponent<InteractableObject>().interactableType = InteractableObjectType.StashLocation;
		stash.AddComponent<StashEntrance>().isTutorialStash = tutorial;
		return stash;
	}

	/// <summary>
	/// Walls around the tutorial's candy, shown while it is collected.
	/// </summary>
	private static GameObject Boundaries(Vector3 center, float halfX, float halfZ)
	{
		GameObject walls = Make("CollectCandyBoundaries", null, center);
		// Each wall is 0.2 thick and 2 high, centred at y = 1, so it spans y 0..2. The x walls are
		// as long as the z extent and the z walls as long as the x extent, so the four close into
		// a rectangle.
		Box(walls, new Vector3(-halfX, 1, 0), new Vector3(0.2f, 2, 2 * halfZ), false);
		Box(walls, new Vector3(halfX, 1, 0), new Vector3(0.2f, 2, 2 * halfZ), false);
		Box(walls, new Vector3(0, 1, -halfZ), new Vector3(2 * halfX, 2, 0.2f), false);
		Box(walls, new Vector3(0, 1, halfZ), new Vector3(2 * halfX, 2, 0.2f), false);
		// Starts hidden. The tutorial turns the walls on while the candy is collected.
		walls.SetActive(false);
		return walls;
	}

	private static void BuildTradeTable(Transform table)
	{
		// Rows run across x in TradePileType order: Player -0.4, PlayerOffer -0.15, NPCOffer 0.15,
		// NPC 0.4.
		Piles("PlayerCandyPiles", table, -0.4f);
		Piles("PlayerOfferPiles", table, -0.15f);
		Piles("NPCOfferPiles", table, 0.15f);
		Piles("NPCCandyPiles", table, 0.4f);
		TradeController trade = Make("TradeController", table).AddComponent<TradeController>();
		trade.m_pileSelector = Selector(table);
		trade.m_npcFavouriteIndicator = Make("NPCFavouriteIndicator", table);
		trade.m_topDownCamera = TableCamera("TopDownCamera", table);
		// Yawed 90° about y, so it looks along +x from the player's side across the rows.
		trade.m_npcFaceCamera = Make("NPCFaceCamera", table, new Vector3(-1, 1, 0)).AddComponent<Camera>();
		trade.m_npcFaceCamera.transform.eulerAngles = new Vector3(0, 90, 0);
		trade.audioSource = trade.gameObject.AddComponent<AudioSource>();
		trade.m_enterTradeClip = Clip("EnterTrade");
		trade.m_successfulTradeClip = Clip("SuccessfulTrade");
		trade.m_cancelTradeClip = Clip("CancelTrade");
		trade.m_panCameraClip = Clip("PanCamera");
		trade.m_selectPileClip = Clip("SelectPile");
		trade.m_addCandyToPileClip = Clip("AddCandyToPile");
		trade.m_takeCandyFromPileClip = Clip("TakeCandyFromPile");
		trade.m_sadNpcClip = Clip("SadNpc");
		trade.m_normalNpcClip = Clip("NormalNpc");
		trade.m_happyNpcClip = Clip("HappyNpc");
	}

	private static void BuildStashTable(Transform table)
	{
		// Rows follow StashPileType order: Player at -0.25 and Stash at 0.25.
		Piles("PlayerCandyPiles", table, -0.25f);
		Piles("StashCandyPiles", table, 0.25f);
		StashController stash = Make("StashController", table).AddComponent<StashController>();
		stash.m_pileSelector = Selector(table);
		stash.m_topDownCamera = TableCamera("TopDownCamera", table);
		stash.m_stashEnterClip = Clip("StashEnter");
		stash.m_stashExitClip = Clip("StashExit");
		stash.m_selectPileClip = Clip("SelectPile");
		stash.m_putCandyInStashClip = Clip("PutCandyInStash");
		stash.m_takeCandyFromStashClip = Clip("TakeCandyFromStash");
		stash.m_panCameraClip = Clip("PanCamera");
	}

	/// <summary>
	/// A row of five candy piles, one per type, spaced as the tables' selectors expect.
	/// </summary>
	private static void Piles(string name, Transform table, float x)
	{
		Transform row = Make(name, table, new Vector3(x, 0, 0)).transform;
		for (int i = 0; i < s_candyTypes.Length; i++)
		{
			// z = 0.91 − 0.4475·i places the five piles from 0.91 down to -0.88 for i = 0..4. Each
			// pile gets its own Material instance.
			GameObject pileObject = Make(s_candyTypes[i] + "Pile", row, new Vector3(0, 0, 0.91f - i * 0.4475f));
			pileObject.AddComponent<Renderer>().sharedMaterial = new Material();
			pileObject.AddComponent<CandyPile>().candyType = s_candyTypes[i];
		}
	}

	private static Transform Selector(Transform table)
	{
		GameObject selector = Make("PileSelector", table, new Vector3(0, 1, 0));
		selector.AddComponent<Projector>().material = new Material();
		return selector.transform;
	}

	private static Camera TableCamera(string name, Transform table)
	{
		GameObject cameraObject = Make(name, table, new Vector3(0, 3, 0));
		// Pitch 90 looks straight down, and yaw 90 puts +x at the top of the view and -z to the
		// right. Player rows therefore show at the bottom, and piles run left to right in
		// CandyType order.
		cameraObject.transform.eulerAngles = new Vector3(90, 90, 0);
		return cameraObject.AddComponent<Camera>();
	}

	/// <summary>
	/// A character's body: a kinematic rigidbody, a solid body on a child object (so that the root
	/// holds one collider and a door counts the character once), a trigger of the given radius (none
	/// for 0), a nav agent, an animator and an audio source.
	/// </summary>
	private static GameObject Character(string name, Vector3 position, float triggerRadius)
	{
		GameObject character = Make(name, null, position);
		Rigidbody body = character.AddComponent<Rigidbody>();
		// Kinematic and without gravity, so the physics step neither pushes nor drops the
		// character.
		body.isKinematic = true;
		body.useGravity = false;
		// A 0.6×1.8×0.6 box centred at 0.9 stands on y = 0 and reaches 1.8.
		Box(Make("Body", character.transform), new Vector3(0, 0.9f, 0), new Vector3(0.6f, 1.8f, 0.6f), false);
		if (triggerRadius > 0)
		{
			// Centred at 0.5. The player uses radius 0.75, while the guide and street children use
			// 3.
			Sphere(character, new Vector3(0, 0.5f, 0), triggerRadius, true);
		}
		character.AddComponent<NavMeshAgent>();
		character.AddComponent<Animator>();
		character.AddComponent<AudioSource>();
		return character;
	}

	/// <summary>
	/// A child's or the player's anchors: "CandyBag/CollectPoint", "Head", "Head/Vomit",
	/// "Head/Eyes" and "Head/ConsumeDisplay" with a candy orbiting it.
	/// </summary>
	private static void Anchors(GameObject character)
	{
		// The candy bag sits at the right hip, behind the body. CollectPoint sits at its origin.
		Make("CollectPoint", Make("CandyBag", character.transform, new Vector3(0.3f, 0.8f, -0.2f)).transform);
		Transform head = Make("Head", character.transform, new Vector3(0, 1.6f, 0)).transform;
		Make("Vomit", head, new Vector3(0, 0, 0.2f)).AddComponent<ParticleSystem>();
		Make("Eyes", head, new Vector3(0, 0.05f, 0.15f)).AddComponent<Renderer>();
		// The display floats 0.5 above the head, at y = 2.1 on the character.
		Transform display = Make("ConsumeDisplay", head, new Vector3(0, 0.5f, 0)).transform;
		// Starts 0.3 out on x, the same distance as m_radius below.
		GameObject orbiting = Make("Candy", display, new Vector3(0.3f, 0, 0));
		orbiting.AddComponent<Renderer>();
		ConsumeDisplay consume = orbiting.AddComponent<ConsumeDisplay>();
		consume.m_center = display;
		consume.m_radius = 0.3f;
	}
	#endregion

	#region Resources
	/// <summary>
	/// The prefabs and materials the scripts load through Resources.Load.
	/// </summary>
	private static void RegisterResources()
	{
		foreach (CandyType candyType in s_candyTypes)
		{
			Resources.Register("Art/Materials/Candy/" + candyType, new Material());
			// Every candy type gets both a candy and a heart material, so lookups by type find an
			// entry for all five.
			Resources.Register("Art/Materials/Hearts/" + candyType, new Material());

			GameObject candy = Make(candyType.ToString());
			candy.tag = "Candy";
			candy.AddComponent<DroppedCandy>().candyType = candyType;
			// Gravity stays on, but rotation is frozen so the sphere does not roll over.
			candy.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
			Sphere(candy, Vector3.zero, 0.1f, false);
			// Rock, the last type but Child in the player's priority list, so nearby candy hides no
			// door or stash.
			candy.AddComponent<InteractableObject>().interactableType = InteractableObjectType.Rock;
			Resources.Register("Prefabs/Candy/" + candyType, candy);
		}

		foreach (string eyes in new string[] { "eye happy", "eye sad", "eye open" })
		{
			Resources.Register("Art/Models/Characters/Materials/" + eyes, new Material());
		}

		// The prefab's own renderer is on the root, and a second one is on its "Candy" child.
		GameObject heart = Make("Heart");
		heart.AddComponent<Renderer>();
		heart.AddComponent<Heart>();
		Make("Candy", heart.transform).AddComponent<Renderer>();
		Resources.Register("Prefabs/Heart", heart);

		GameObject circle = Make("ProjectedCircle");
		circle.AddComponent<Projector>().material = new Material();
		Resources.Register("Prefabs/ProjectedCircle", circle);
	}
	#endregion

	#region Helpers
	/// <summary>
	/// The scene's InControlManager, made first, naming the keyboard profile of the scene.
	/// </summary>
	private static void InputObject(string profile)
	{
		Make("InControl").AddComponent<InControlManager>().customProfiles.Add(profile);
	}

	private static GameObject Make(string name, Transform parent = null, Vector3 localPosition = default)
	{
		GameObject go = new GameObject(name);
		// The parent is set before localPosition, so the position is relative to the parent. With
		// a null parent it is a world position.
		go.transform.parent = parent;
		go.transform.localPosition = localPosition;
		return go;
	}

	private static GameObject Part(GameObject character, string path)
	{
		// Transform.Find takes a slash path below the character. It returns null for a missing
		// path, and then .gameObject throws.
		return character.transform.Find(path).gameObject;
	}

	private static void Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.center = center;
		box.size = size;
		box.isTrigger = trigger;
	}

	private static void Sphere(GameObject go, Vector3 center, float radius, bool trigger)
	{
		SphereCollider sphere = go.AddComponent<SphereCollider>();
		sphere.center = center;
		sphere.radius = radius;
		sphere.isTrigger = trigger;
	}

	/// <summary>
	/// A blank placeholder clip half a second long.
	/// </summary>
	private static AudioClip Clip(string name)
	{
		// 22050 samples on one channel at 44100 Hz play for 22050 / 44100 = 0.5 s.
		return AudioClip.Create(name, 22050, 1, 44100, false);
	}
	#endregion
}
