/*
 * Runs the whole play session from one scene-wide controller: Update looks up a delegate for the
 * current GameState in a table built in Awake. In the Tutorial state, a second table keyed by
 * TutorialState walks a scripted sequence one step per frame. Every state change goes through
 * SetState, which posts "OnGameLevelChanged", swaps the background music and switches on the
 * camera set of the street, trade or stash level. In the Street state the session clock runs, a
 * child is spawned at most once a second, and bully waves start at set fractions of the session;
 * each wave is shown through the BullyCam state before play resumes. EnterTrade and EnterStash
 * leave the street, and ReturnToStreet comes back, steering into the tutorial when the trip began
 * from a tutorial variant.
 */
using UnityEngine;
using System.Collections.Generic;
using InControl;

#pragma warning disable 414

/// <summary>
/// Game state and timer.  There only needs to be a single game controller in
/// the game that manages all the different game states and the timing of the
/// game.  Takes care of transitioning state between levels.
/// </summary>
public class GameController : MonoBehaviour
{
	public const int MaxInventory = 25;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy. CurrentState, CurrentTutorialState, SetState and
	/// SetTutorialState read it without a null check, so they need a live controller, while the
	/// candy helpers fall back to defaults when it is null.
	/// </summary>
	private static GameController s_instance;

	private GameState m_gameState;
	/// <summary>
	/// Indexed by (int)GameState and sized to GameState.Count. Only Street, BullyCam, GameOver and
	/// Tutorial get a handler, so Update does no per-frame work in the trade, stash and menu
	/// states.
	/// </summary>
	private UpdateDelegate[] m_updateDelegates;

	/// <summary>
	/// Indexed by (int)TutorialState. WaitForTradeToComplete, BullyTargetChild and
	/// WaitForStashToComplete have no handler, so the tutorial stays in them until something
	/// outside the per-frame steps calls SetTutorialState.
	/// </summary>
	private UpdateDelegate[] m_tutorialDelegates;

	/// <summary>
	/// The four camera lists stay null until Start fills them, and SetState walks them, so Start
	/// fills them before its own SetState call.
	/// </summary>
	private GameObject[] m_streetCameras = null;
	private GameObject[] m_tradeCameras = null;
	private GameObject[] m_stashCameras = null;
	private GameObject[] m_treehouseCameras = null;

	/// <summary>
	/// Counts seconds spent in GameOver after the fade-out ends; m_returnToMenu makes the scene
	/// switch happen once.
	/// </summary>
	private float m_gameOverTimer = 0.0f;
	private bool m_returnToMenu;

	/// <summary>
	/// Session length in seconds. currSessionLength grows only in UpdateStateStreet, so time spent
	/// in the tutorial, trading, stashing or watching the bully camera does not use up the session.
	/// </summary>
	[Header("Game Session")]
	public float gameSessionLength = 900.0f;
	public float currSessionLength = 0.0f;

	[Header("World Entities")]
	public PlayerController player = null;        // Player
	public MoonController moon = null;            // Moon/sky controller
	public ChildAgentController[] childAgents;    // Trick or treater prefab	
	public BullyAgentController[] bullies;	      // Bully prefab
	public List<HouseController> houses = null;   // Houses (to map door positions)
	public List<StashEntrance> stashes = null;   // Stash entrances

	[Header("Bullies")]
	public Camera bullyCamera;
	/// <summary>
	/// Keys are fractions of the session (0.25 means a quarter done), and values record whether
	/// that wave has fired; filled in Start.
	/// </summary>
	private Dictionary<float, bool> m_bullyIntervals;
	/// <summary>
	/// Point the bully camera glides to: the x of the bully spawn point, the camera's own y, and a
	/// fixed z of -11.85.
	/// </summary>
	private Vector3 bullyCamEndPos;
	/// <summary>
	/// Set by SpawnBullies and consumed once the camera arrives, so the bully is started moving
	/// once per wave.
	/// </summary>
	private bool m_bulliesReady = false;
	/// <summary>
	/// The bully activated by the latest SpawnBullies call; the BullyCam handlers watch its state
	/// to know when to hand control back.
	/// </summary>
	private BullyAgentController m_bullyCamAgent = null;

	[Header("Spawn Points")]
	public GameObject[] bullySpawnPoints;
	public GameObject[] spawnPoints;

	/// <summary>
	/// Material per candy type, filled in Awake with five entries. GetCandyColor and
	/// GetCandyMaterial index it directly, so a type without an entry throws KeyNotFoundException.
	/// </summary>
	[Header("Candy Market")]
	private Dictionary<CandyType, Material> m_candyMaterials = new Dictionary<CandyType, Material>(CandyTypeEqualityComparer.Default);
	/// <summary>
	/// Built lazily by GetRandomCandyType and rebuilt whenever its length differs from
	/// CandyType.Count.
	/// </summary>
	private CandyType[] m_candyTypes;
	/// <summary>
	/// Replaced wholesale in Start by the fixed price table.
	/// </summary>
	public Dictionary<CandyType, int> candyMarketValues = new Dictionary<CandyType, int>(CandyTypeEqualityComparer.Default);
	/// <summary>
	/// Set in Start to the number of declared CandyType values, which includes the Count member
	/// itself.
	/// </summary>
	public int numCandyTypes;
	public CandyType goldStandardCandy;

	[Header("Music Hooks")]
	public AudioSource m_streetMusicSource;
	public AudioSource m_transitionalMusicSource;

	public AudioClip m_streetBackgroundMusic;
	public AudioClip m_bullyBackgroundMusic;
	public AudioClip m_tradeBackgroundMusic;

	[Header("Tutorial")]
	public TutorialState m_tutorialState;

	[Space(10)]
	public TutorialAgentController m_tutorialAgent = null;
	public HouseController m_tutorial_TrickOrTreatHouse = null;
	public List<GameObject> m_tutorial_playerCandyToCollect = null;
	public GameObject m_tutorial_collectCandyBoundaries = null;
	public GameObject m_tutorial_tradeMeetupPoint = null;
	public GameObject m_tutorial_tradeButtonPressIndicator = null;
	public GameObject m_tutorial_stashButtonPressIndicator = null;
	public GameObject m_tutorial_bullySpawnPoint = null;
	public BullyAgentController m_tutorial_bullyAgent = null;
	public GameObject m_tutorial_childWalkOffPoint = null;
	public GameObject m_tutorial_stashToUse = null;

	/// <summary>
	/// Candy still to drop per type in the tutorial house scene. Each drop takes one from the count
	/// and spawns two pieces, one for the child and one for the player, so the 22 counted here give
	/// 22 pieces to each side. Every CandyType below Count must appear, since
	/// TutorialStateHouseDropCandy indexes it for each.
	/// </summary>
	private Dictionary<CandyType, int> m_tutorial_houseCandyDrops =
		new Dictionary<CandyType, int>(CandyTypeEqualityComparer.Default) { { CandyType.Snake, 3},
										   {CandyType.Jawbreaker, 5},
										   {CandyType.ChocolateBar, 4},
										   {CandyType.Lollipop, 6},
										   {CandyType.FakeTeeth, 4} };

	/// <summary>
	/// Where the player is walked after the fade-in; TutorialStateWalkToGate waits until the player
	/// is within 0.1 units of it.
	/// </summary>
	private Vector3 m_tutorial_gatePosition = new Vector3(60.0f, 0.1f, -3.71f);
	/// <summary>
	/// Toggled by Shift+F12 while the tutorial runs; UpdateStateTutorial turns it into a time scale
	/// of 15.
	/// </summary>
	private bool m_tutorialTurboMode = false;

	/// <summary>
	/// Timer shared by the tutorial steps. SetTutorialState resets it, but steps that assign
	/// m_tutorialState directly do not, so ChildWalkToPlayer zeroes it itself and TrickOrTreat
	/// preloads it to 0.5.
	/// </summary>
	private float m_tutorialTimer = 0.0f;
	/// <summary>
	/// Counts highlight toggles in NotifyPlayerToStash; it is never reset, so the five-flash check
	/// passes once.
	/// </summary>
	private int m_tutorialFlashes = 0;
    private float childSpawnTimer;
	/// <summary>
	/// Saved copy of the tutorial bully's target quota while the tutorial forces it to 1; written
	/// back in TutorialStateBullyAndChildRunOff before the reference is dropped.
	/// </summary>
	private int m_oldBullyQuota = 3;

	public static GameState CurrentState { get { return s_instance.m_gameState; } }
	public float currSessionRemaining 
	{
		// Clamped to [0, gameSessionLength]: with 900 s and 912 s elapsed it reads 0 rather than
		// -12, and that zero is what UpdateStateStreet tests to end the game.
		get { return Mathf.Clamp(gameSessionLength - currSessionLength, 0.0f, gameSessionLength); }
	}

	public static GameController instance { get { return s_instance; } }

	// Current state of the tutorial
	public static TutorialState CurrentTutorialState { get { return s_instance.m_tutorialState; } }

	// Delegate for defining state updates within tutorial function
	private delegate void UpdateDelegate();

	// List of all game states
	public enum GameState
	{
		Tutorial = 0,
		TutorialTrade,
		TutorialStash,
		Street,
		Stash,
		Trade,
		BullyCam,
		GameOver,
		ReturnToMenu,
		/// <summary>
		/// Sizes m_updateDelegates; it is not a playable state.
		/// </summary>
		Count,
	};

	// List of all potential tutorial states
	public enum TutorialState
	{
		Initialize = 0,
		FadeIn,
		WalkToGate,
		ChildWalkToPlayer,
		ChildMotionToFollow,
		WalkToHouse,
		TrickOrTreat,
		HouseDropCandy,
		CollectCandy,
		WalkToPathForTrade,
		WaitForPlayerToInitiateTrade,
		WaitForTradeToComplete,
		WaitForTreehouseUpdate,
		PostTradeWalkOff,	
		BullyCam,
		BullyTargetChild,
		WaitForChildToBeBullied,
		BullyAndChildRunOff,
		WaitForPlayerToCollectCandy,
		NotifyPlayerToStash,
		WalkToStash,
		WaitForPlayerToEnterStash,
		WaitForStashToComplete,
		Finished,
		/// <summary>
		/// Sizes m_tutorialDelegates; it is not a tutorial step.
		/// </summary>
		Count,
	};

	/// <summary>
	/// Unity callback to perform on destory.
	/// </summary>
	void OnDestroy()
	{
		// Clears the static reference so the static accessors and candy helpers no longer reach a
		// destroyed controller.
		s_instance = null;
	}

	/// <summary>
	/// Executed once on instantiation of the object.
	/// </summary>
	void Awake()
	{
		// Setup the singleton instance
		s_instance = this;

		// Materials are loaded from Resources by path; an asset missing at its path stores null,
		// which GetCandyMaterial then hands out as is.
		m_candyMaterials.Add(CandyType.ChocolateBar, Resources.Load<Material>("Art/Materials/Candy/ChocolateBar"));
		m_candyMaterials.Add(CandyType.Jawbreaker, Resources.Load<Material>("Art/Materials/Candy/Jawbreaker"));
		m_candyMaterials.Add(CandyType.Lollipop, Resources.Load<Material>("Art/Materials/Candy/Lollipop"));
		m_candyMaterials.Add(CandyType.Snake, Resources.Load<Material>("Art/Materials/Candy/Snake"));
		m_candyMaterials.Add(CandyType.FakeTeeth, Resources.Load<Material>("Art/Materials/Candy/FakeTeeth"));

		// Updates per state -- these will just be empty if no delegate is set
		m_updateDelegates = new UpdateDelegate[(int)GameState.Count];
		m_updateDelegates[(int)GameState.Street] = UpdateStateStreet;
		m_updateDelegates[(int)GameState.BullyCam] = UpdateStateBullyCam;
		m_updateDelegates[(int)GameState.GameOver] = UpdateStateGameOver;
		m_updateDelegates[(int)GameState.Tutorial] = UpdateStateTutorial;

		// Updates per tutorial state
		m_tutorialDelegates = new UpdateDelegate[(int)TutorialState.Count];
		m_tutorialDelegates[(int)TutorialState.Initialize] = TutorialStateInitialize;
		m_tutorialDelegates[(int)TutorialState.FadeIn] = TutorialStateFadeIn;
		m_tutorialDelegates[(int)TutorialState.WalkToGate] = TutorialStateWalkToGate;
		m_tutorialDelegates[(int)TutorialState.ChildWalkToPlayer] = TutorialStateChildWalkToPlayer;
		m_tutorialDelegates[(int)TutorialState.ChildMotionToFollow] = TutorialStateChildMotionToFollow;
		m_tutorialDelegates[(int)TutorialState.WalkToHouse] = TutorialStateWalkToHouse;
		m_tutorialDelegates[(int)TutorialState.TrickOrTreat] = TutorialStateTrickOrTreat;
		m_tutorialDelegates[(int)TutorialState.HouseDropCandy] = TutorialStateHouseDropCandy;
		m_tutorialDelegates[(int)TutorialState.CollectCandy] = TutorialStateCollectCandy;
		m_tutorialDelegates[(int)TutorialState.WalkToPathForTrade] = TutorialStateWalkToPathForTrade;
		m_tutorialDelegates[(int)TutorialState.WaitForPlayerToInitiateTrade] = TutorialStateWaitForPlayerToInitiateTrade;
		m_tutorialDelegates[(int)TutorialState.WaitForTreehouseUpdate] = TutorialStateWaitForTreehouseUpdate;
		m_tutorialDelegates[(int)TutorialState.PostTradeWalkOff] = TutorialStatePostTradeWalkOff;
		m_tutorialDelegates[(int)TutorialState.BullyCam] = TutorialStateBullyCam;
		m_tutorialDelegates[(int)TutorialState.BullyAndChildRunOff] = TutorialStateBullyAndChildRunOff;
		m_tutorialDelegates[(int)TutorialState.WaitForChildToBeBullied] = TutorialStateWaitForChildToBeBullied;
		m_tutorialDelegates[(int)TutorialState.WaitForPlayerToCollectCandy] = TutorialStateWaitForPlayerToCollectCandy;
		m_tutorialDelegates[(int)TutorialState.NotifyPlayerToStash] = TutorialStateNotifyPlayerToStash;
		m_tutorialDelegates[(int)TutorialState.WalkToStash] = TutorialStateWalkToStash;
		m_tutorialDelegates[(int)TutorialState.WaitForPlayerToEnterStash] = TutorialStateWaitForPlayerToEnterStash;
		m_tutorialDelegates[(int)TutorialState.Finished] = TutorialStateFinished;

		// Setup the tutorial state as well
		m_tutorialState = TutorialState.Initialize;
		// Assigned directly instead of through SetState, so no notification, music or camera
		// change happens here. Start later calls SetState(Tutorial), which finds the state
		// unchanged and only sets the cameras.
		m_gameState = GameState.Tutorial;

		// Setup for fadein
		GameObject fadeObject = GameObject.FindGameObjectWithTag("ScreenFade");
		// Turns the screen-fade image on so it is showing before TutorialStateInitialize asks
		// ScreenFade to fade in.
		UnityEngine.UI.Image fadeImage = fadeObject.GetComponent<UnityEngine.UI.Image>();
		fadeImage.enabled = true;
	}

	/// <summary>
	/// Resets the shared tutorial timer with each change, so the new step starts timing from zero.
	/// </summary>
	public static void SetTutorialState(TutorialState newState)
	{
		s_instance.m_tutorialTimer = 0.0f;
		s_instance.m_tutorialState = newState;
	}

	/// <summary>
	/// Runs the current tutorial step, then applies turbo mode. Time.timeScale is rewritten every
	/// frame only while this runs, so during TutorialTrade and TutorialStash it keeps its last
	/// value, and TutorialStateFinished sets it back to 1 on the way out.
	/// </summary>
	private void UpdateStateTutorial()
	{
		DebugDisplayController.Log("Tutorial State = " + m_tutorialState.ToString());

		if (m_tutorialDelegates[(int)m_tutorialState] != null)
		{
			m_tutorialDelegates[(int)m_tutorialState]();
		}

		// Debug flag
		if (Input.GetKeyDown(KeyCode.F12))
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				m_tutorialTurboMode = !m_tutorialTurboMode;
			}
		}

		if (m_tutorialTurboMode)
		{
			Time.timeScale = 15.0f;
		}
		else
		{
			Time.timeScale = 1.0f;
		}
	}

	/// <summary>
	/// Waits a quarter second before starting a one-second fade-in; the state is assigned directly,
	/// so the timer is not reset here.
	/// </summary>
	private void TutorialStateInitialize()
	{
		m_tutorialTimer += Time.deltaTime;
		if (m_tutorialTimer >= 0.25f)
		{
			m_tutorialState = TutorialState.FadeIn;
			ScreenFade.FadeIn(1.0f);
		}
	}

	private void TutorialStateFadeIn()
	{
		// Moves on only once ScreenFade reports Idle, then sends the player to the gate.
		if (ScreenFade.CurrentState == ScreenFade.FadeState.Idle)
		{
			player.MoveTo(m_tutorial_gatePosition);
			m_tutorialState = TutorialState.WalkToGate;
		}
	}

	private void TutorialStateWalkToGate()
	{
		if (Vector3.Distance(player.transform.position, m_tutorial_gatePosition) <= 0.1f)
		{
			m_tutorialState = TutorialState.ChildWalkToPlayer;
		}
	}

	private void TutorialStateChildWalkToPlayer()
	{
		// The destination is re-issued every frame so it follows the player's current position. On
		// arrival within 1.5 units the timer is zeroed by hand, because the state is assigned
		// directly.
		m_tutorialAgent.SetDestination(player.gameObject);
		if (Vector3.Distance(m_tutorialAgent.transform.position, player.transform.position) <= 1.5f)
		{
			m_tutorialTimer = 0.0f;
			m_tutorialState = TutorialState.ChildMotionToFollow;

			m_tutorialAgent.PlayGreetingClip();
		}
	}

	private void TutorialStateChildMotionToFollow()
	{
		// Two-second pause for the greeting before the walk to the house.
		m_tutorialTimer += Time.deltaTime;
		if (m_tutorialTimer >= 2.0f)
		{
			m_tutorialState = TutorialState.WalkToHouse;
		}
	}

	private void TutorialStateWalkToHouse()
	{
		// Each frame the child heads to the house and the player is sent to the child's current
		// spot, so the player trails behind. On arrival the player is parked one unit to the -x
		// side of the child.
		m_tutorialAgent.SetDestination(m_tutorial_TrickOrTreatHouse.gameObject);
		player.MoveTo(m_tutorialAgent.transform.position);

		if (Vector3.Distance(m_tutorialAgent.transform.position, m_tutorial_TrickOrTreatHouse.transform.position) <= 1.5f)
		{
			player.MoveTo(m_tutorialAgent.transform.position - new Vector3(1.0f, 0.0f, 0.0f));
			m_tutorialState = TutorialState.TrickOrTreat;
		}
	}

	private void TutorialStateTrickOrTreat()
	{
		// Runs for a single frame: it starts the knock, starts a fresh candy list and sets the
		// timer to 0.5, which is already past the 0.15 s drop interval, so the first candy drops
		// as soon as the house stops playing audio.
		m_tutorial_TrickOrTreatHouse.PlayDoorKnockClip();

		m_tutorialState = TutorialState.HouseDropCandy;
		m_tutorial_playerCandyToCollect = new List<GameObject>();
		m_tutorialTimer = 0.5f;
	}

	private void TutorialStateHouseDropCandy()
	{
		// Drops at most one pair per call. It waits while the house is playing a clip and until
		// 0.15 s have passed, then takes the first type in enum order that still has candy. With
		// 22 pieces per side this is 22 drops; the call after the last one finds no type left and
		// moves to CollectCandy.
		m_tutorialTimer += Time.deltaTime;
		if (m_tutorial_TrickOrTreatHouse.IsPlayingAudioClip()) return;
		if (m_tutorialTimer < 0.15f) return;
		m_tutorialTimer = 0.0f;

		bool dropMoreCandy = false;

		for (int i = 0; i < (int)(CandyType.Count); ++i)
		{
			CandyType type = (CandyType)(i);
			if (m_tutorial_houseCandyDrops[type] > 0)
			{
				// The child's copy lands on the +0.5 side and joins its tracked list; the player's
				// copy goes to the -0.5 side.
				m_tutorialAgent.m_trackedCandy.Add(DropTutorialCandy(type, m_tutorial_TrickOrTreatHouse.transform.position, 0.5f));
				m_tutorial_playerCandyToCollect.Add(DropTutorialCandy(type, m_tutorial_TrickOrTreatHouse.transform.position, -0.5f));
				m_tutorial_houseCandyDrops[type]--;
				dropMoreCandy = true;
				break;
			}
		}

		if (dropMoreCandy) return;

		m_tutorialState = TutorialState.CollectCandy;
		m_tutorial_collectCandyBoundaries.SetActive(true);
		// Turns the candy boundaries on, stops the player and lets the child search for its own
		// pieces.
		player.StopMoving();

		m_tutorialAgent.SetState(TutorialAgentController.AgentState.SearchForCandy);
	}

	private GameObject DropTutorialCandy(CandyType candyType, Vector3 doorPosition,
										 float direction)
	{
		// Spawns the piece half a unit up and offset along x by direction. The explosion centre is
		// mirrored to the other side of the door and 0.5 further along z, so the impulse throws
		// the piece outward on its own side and toward -z.
		GameObject candyObject = DroppedCandy.Spawn(candyType, doorPosition + new Vector3(direction, 0.5f, -0.2f)).gameObject;
		candyObject.GetComponentInChildren<Rigidbody>().AddExplosionForce(5.0f, doorPosition + new Vector3(-direction, 0.0f, 0.5f), 0.0f, 0.5f, ForceMode.Impulse);
		candyObject.GetComponentInChildren<DroppedCandy>().Initialize(candyType);

		m_tutorial_TrickOrTreatHouse.PlayCandyTossClip();

		return candyObject;
	}

	private void TutorialStateCollectCandy()
	{
		// Walks backwards so RemoveAt does not shift entries still to be checked. A destroyed
		// piece compares equal to null through Unity's overloaded equality, an inactive one is
		// treated the same, and both count as collected.
		for (int i = m_tutorial_playerCandyToCollect.Count - 1; i >= 0; i--)
		{
			if (m_tutorial_playerCandyToCollect[i] == null || !m_tutorial_playerCandyToCollect[i].activeSelf)
			{
				m_tutorial_playerCandyToCollect.RemoveAt(i);
			}
		}

		// Both the player's pieces and the child's tracked pieces must be gone before the walk to
		// the trade spot starts.
		if (m_tutorial_playerCandyToCollect.Count == 0 && m_tutorialAgent.m_trackedCandy.Count == 0)
		{
			m_tutorialState = TutorialState.WalkToPathForTrade;
			m_tutorial_collectCandyBoundaries.SetActive(false);
		}
	}

	private void TutorialStateWalkToPathForTrade()
	{
		m_tutorialAgent.SetDestination(m_tutorial_tradeMeetupPoint);
		// The player is sent one unit to the -x side of the meet point. The step ends only when
		// the child is within 1.5 units of the point and the player within 0.5 of that offset
		// spot.
		player.MoveTo(m_tutorial_tradeMeetupPoint.transform.position - new Vector3(1.0f, 0.0f, 0.0f));

		if (Vector3.Distance(m_tutorialAgent.transform.position, m_tutorial_tradeMeetupPoint.transform.position) <= 1.5f
			&& Vector3.Distance(player.transform.position, m_tutorial_tradeMeetupPoint.transform.position - new Vector3(1.0f, 0.0f, 0.0f)) <= 0.5f)
		{
			player.StopMoving();
			m_tutorialState = TutorialState.WaitForPlayerToInitiateTrade;
		}
	}

	private void TutorialStateWaitForPlayerToInitiateTrade()
	{
		// The indicator is shown every frame while waiting and hidden on the press; Action1 is
		// read from InControl's active device.
		m_tutorial_tradeButtonPressIndicator.SetActive(true);
		if (InputManager.ActiveDevice.Action1.WasPressed)
		{
			m_tutorial_tradeButtonPressIndicator.SetActive(false);
			// The tutorial step is set before SetState(TutorialTrade), which stops
			// UpdateStateTutorial from running; ReturnToStreet picks the next step when the trade
			// ends.
			m_tutorialState = TutorialState.WaitForTradeToComplete;
			SetState(GameState.TutorialTrade);
			TradeController.Instance.SetupTable(m_tutorialAgent);
		}
	}

	private void TutorialStateWaitForTreehouseUpdate()
	{
	}

	private void TutorialStatePostTradeWalkOff()
	{
		// Turns the child's NavMeshAgent back on if it is off before sending the child to the
		// walk-off point.
		if (!m_tutorialAgent.GetComponent<UnityEngine.NavMeshAgent>().enabled)
		{
			m_tutorialAgent.GetComponent<UnityEngine.NavMeshAgent>().enabled = true;
		}

		m_tutorialAgent.SetDestination(m_tutorial_childWalkOffPoint);

		m_tutorialTimer += Time.deltaTime;
		// After 1.5 s the tutorial bully is spawned. SpawnBullies sets m_tutorial_bullyAgent in
		// the Tutorial state, so the null test keeps this from running twice. The music swap is
		// done by hand because the game state stays Tutorial and SetState is not called.
		if (m_tutorialTimer > 1.5f && m_tutorial_bullyAgent == null)
		{
			m_streetMusicSource.volume = 0.0f;
			m_transitionalMusicSource.volume = 0.05f;
			m_transitionalMusicSource.clip = m_bullyBackgroundMusic;
			m_transitionalMusicSource.Play();

			SpawnBullies();
			m_oldBullyQuota = m_tutorial_bullyAgent.m_targetQuota;
			// Quota of one for the tutorial bully; the old value is kept in m_oldBullyQuota.
			m_tutorial_bullyAgent.m_targetQuota = 1;
			SetTutorialState(TutorialState.BullyCam);
		}
	}

	private void TutorialStateBullyCam()
	{
		// Same camera glide as UpdateStateBullyCam: each frame the camera covers deltaTime*2 of
		// the remaining distance, about 3.3% at 60 fps, so it eases in. The next phase starts once
		// the camera is within 0.1 units.
		if (Vector3.Distance(bullyCamera.transform.position, bullyCamEndPos) > 0.1f)
		{
			bullyCamera.transform.position = Vector3.Lerp(bullyCamera.transform.position,
														  bullyCamEndPos,
														  Time.deltaTime * 2.0f);
		}
		else
		{
			if (m_bulliesReady)
			{
				// Idle then Moving in the same frame, once per wave because m_bulliesReady is
				// cleared.
				m_tutorial_bullyAgent.SetState(BullyAgentController.AgentState.Idle);
				m_tutorial_bullyAgent.SetState(BullyAgentController.AgentState.Moving);
				m_bulliesReady = false;
			}
			else
			{
				// m_bullyCamAgent and m_tutorial_bullyAgent are the same bully here, since
				// SpawnBullies sets both in the Tutorial state. When it idles again, it is slowed
				// to 1.5, allowed to attack, has m_useLoS cleared and is aimed at the tutorial
				// child.
				if (m_bullyCamAgent.m_agentState == BullyAgentController.AgentState.Idle)
				{
					m_tutorial_bullyAgent.SetSpeed(1.5f);
					m_tutorial_bullyAgent.m_canAttack = true;
					m_tutorial_bullyAgent.m_useLoS = false;
					m_tutorial_bullyAgent.SetTarget(m_tutorialAgent.gameObject);
					SetTutorialState(TutorialState.WaitForChildToBeBullied);
				}
			}
		}
	}

	private void TutorialStateWaitForChildToBeBullied()
	{
		// While the bully is idle with no hits yet, it is aimed at the child again each frame
		// until the child reports Bullied.
		if (m_tutorial_bullyAgent.m_agentState == BullyAgentController.AgentState.Idle &&
			m_tutorial_bullyAgent.m_targetsHit == 0)
		{
			m_tutorial_bullyAgent.SetTarget(m_tutorialAgent.gameObject);
		}

		if (m_tutorialAgent.m_agentState == TutorialAgentController.AgentState.Bullied)
		{
			// Line of sight is switched back on once the hit lands.
			m_tutorial_bullyAgent.m_useLoS = true;
			SetTutorialState(TutorialState.BullyAndChildRunOff);
		}
	}

	private void TutorialStateBullyAndChildRunOff()
	{
		// Check if the child is unloaded and the bully agent is unloaded
		if (m_tutorialAgent == null && m_tutorial_bullyAgent == null)
		{
			// put music back here
			m_streetMusicSource.volume = 0.05f;
			// Runs only after both the child and the bully references read null; street music
			// comes back and the bully track stops.
			m_transitionalMusicSource.volume = 0.0f;
			m_transitionalMusicSource.Stop();
			SetTutorialState(TutorialState.WaitForPlayerToCollectCandy);
		}
		else
		{
			// The bully reference is dropped as soon as its object goes inactive, after its normal
			// quota is put back. m_tutorialAgent is never set to null here; it reads as null only
			// once its object is destroyed.
			if (m_tutorial_bullyAgent != null && !m_tutorial_bullyAgent.gameObject.activeSelf)
			{
				m_tutorial_bullyAgent.m_targetQuota = m_oldBullyQuota;
				m_tutorial_bullyAgent = null;
			}
		}
	}

	private void TutorialStateWaitForPlayerToCollectCandy()
	{
		// Same backwards sweep as TutorialStateCollectCandy, but only the player's pieces count
		// now.
		for (int i = m_tutorial_playerCandyToCollect.Count - 1; i >= 0; i--)
		{
			if (m_tutorial_playerCandyToCollect[i] == null || !m_tutorial_playerCandyToCollect[i].activeSelf)
			{
				m_tutorial_playerCandyToCollect.RemoveAt(i);
			}
		}

		if (m_tutorial_playerCandyToCollect.Count == 0)
		{
			SetTutorialState(TutorialState.NotifyPlayerToStash);
			// The highlight starts on; NotifyPlayerToStash then flips it.
			m_tutorial_stashToUse.GetComponent<InteractableObject>().alwaysHighlight = true;
		}
	}

	private void TutorialStateNotifyPlayerToStash()
	{
		// Flips the highlight every 0.5 s. Starting from on, five flips give off, on, off, on,
		// off, so after about 2.5 s the stash ends unhighlighted and the walk begins.
		m_tutorialTimer += Time.deltaTime;
		if (m_tutorialTimer >= 0.5f)
		{
			m_tutorialTimer = 0.0f;
			m_tutorial_stashToUse.GetComponent<InteractableObject>().alwaysHighlight =
				!m_tutorial_stashToUse.GetComponent<InteractableObject>().alwaysHighlight;
			m_tutorialFlashes++;
		}

		if (m_tutorialFlashes == 5)
		{
			SetTutorialState(TutorialState.WalkToStash);
		}
	}

	private void TutorialStateWalkToStash()
	{
		// The player is sent to the stash every frame and stopped within 1.5 units of it.
		player.MoveTo(m_tutorial_stashToUse.transform.position);
		if (Vector3.Distance(player.transform.position, m_tutorial_stashToUse.transform.position) <= 1.5f)
		{
			player.StopMoving();
			SetTutorialState(TutorialState.WaitForPlayerToEnterStash);
		}
	}

	private void TutorialStateWaitForPlayerToEnterStash()
	{
		// Same indicator pattern as the trade wait. SetState(TutorialStash) halts tutorial updates
		// until ReturnToStreet sets Finished.
		m_tutorial_stashButtonPressIndicator.SetActive(true);
		if (InputManager.ActiveDevice.Action1.WasPressed)
		{
			m_tutorial_stashButtonPressIndicator.SetActive(false);
			SetTutorialState(TutorialState.WaitForStashToComplete);
			SetState(GameState.TutorialStash);
			StashController.Instance.SetupTable(m_tutorial_stashToUse.GetComponent<StashEntrance>());
		}
	}

	private void TutorialStateFinished()
	{
		// Runs while the game state is still Tutorial. Switching to Street ends the tutorial
		// dispatch, and timeScale is reset here because UpdateStateTutorial will no longer do it.
		m_tutorialTurboMode = false;
		SetState(GameState.Street);
		Time.timeScale = 1.0f;
	}

	/// <summary>
	/// Gets the diffuse color for the given candy type.
	/// </summary>
	/// <returns>The candy color.</returns>
	/// <param name="candyType">Candy type.</param>
	public static Color GetCandyColor(CandyType candyType)
	{
		// Magenta stands in for the colour when no controller exists.
		if (s_instance == null)
			return Color.magenta;
		else
			return s_instance.m_candyMaterials[candyType].color;
	}

	/// <summary>
	/// Gets the material for the given candy.
	/// </summary>
	/// <returns>The candy material.</returns>
	/// <param name="candyType">Candy type.</param>
	public static Material GetCandyMaterial(CandyType candyType)
	{
		// Null when no controller exists; otherwise the material loaded in Awake.
		if (s_instance == null)
			return null;
		else
			return s_instance.m_candyMaterials[candyType];
	}

	/// <summary>
	/// Gets a random candy type
	/// </summary>
	/// <returns>The random candy type</returns>
	public static CandyType GetRandomCandyType()
	{
		// With no controller it yields ChocolateBar. Random.Range with int bounds excludes the
		// upper bound, so indexes run from 0 to Count-1 and the Count member is never returned.
		if (s_instance == null)
			return CandyType.ChocolateBar;

		if (s_instance.m_candyTypes == null || s_instance.m_candyTypes.Length != (int)CandyType.Count)
		{
			s_instance.m_candyTypes = new CandyType[(int)CandyType.Count];
			for (int i = 0; i < (int)CandyType.Count; i++)
			{
				s_instance.m_candyTypes[i] = (CandyType)i;
			}
		}

		return s_instance.m_candyTypes[Random.Range(0, (int)CandyType.Count)];
	}

	// Return the closest house to the agent, ignoring houses that have already been targeted
	/// <summary>
	/// Finds the closest house. Used for child agent, want to find the next house to go visit to get candies
	/// </summary>
	/// <returns>The house.</returns>
	/// <param name="agentTransform">Agent transform.</param>
	/// <param name="housesToIgnore">Houses to ignore.</param>
	public GameObject ClosestHouse(Transform agentTransform, List<int> housesToIgnore = null)
	{
		// Houses in housesToIgnore are matched by GameObject instance ID, and a null
		// agentTransform measures from the controller's own position. The strict less-than keeps
		// the earlier house on a tie, and the result is null when houses is empty or every house
		// is ignored.
		float shortestDistance = Mathf.Infinity;
		GameObject closestHouse = null;
		Vector3 origin = agentTransform != null ? agentTransform.position : this.transform.position;

		// Goes to each house and finds the shortest distance
		foreach (HouseController house in houses)
		{
			if (housesToIgnore != null && housesToIgnore.Contains(house.gameObject.GetInstanceID()))
			{
				continue;
			}

			float distance = Vector3.Distance(origin, house.gameObject.transform.position);
			if (distance < shortestDistance)
			{
				shortestDistance = distance;
				closestHouse = house.gameObject;
			}
		}
		return closestHouse;
	}

	private GameObject[] GetCameraObjects(params GameObject[] containers)
	{
		// Uses the GetComponentsInChildren overload that skips inactive objects, so a camera must
		// be on an active object when Start runs to be gathered. A camera on the container itself
		// is included.
		List<GameObject> objList = new List<GameObject>();
		foreach (GameObject obj in containers)
		{
			Camera[] cameras = obj.GetComponentsInChildren<Camera>();
			foreach (Camera camera in cameras)
			{
				objList.Add(camera.gameObject);
			}
		}
		return objList.ToArray();
	}

	void Start()
	{
		// Camera lists are gathered before the SetState call below, which toggles them; each path
		// is looked up under the "Levels" object.
		m_tradeCameras = GetCameraObjects(GameObject.Find("Levels").transform.Find("TradeLevel").gameObject);
		m_stashCameras = GetCameraObjects(GameObject.Find("Levels").transform.Find("StashLevel").gameObject);
		m_streetCameras = GetCameraObjects(GameObject.Find("Levels").transform.Find("StreetLevel").gameObject);
		m_treehouseCameras = GetCameraObjects(GameObject.Find("Levels").transform.Find("Background/TreehouseCamera").gameObject);

		// The state is already Tutorial from Awake, so this call only sets the cameras.
		SetState(GameState.Tutorial);

		// Setup sky controller
		if (moon == null)
		{
			moon = GameObject.Find("MoonController").GetComponent<MoonController>();
		}

		if (player == null)
		{
			player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerController>();
		}

		numCandyTypes = (System.Enum.GetValues(typeof(CandyType))).Length;

		// Fixed market price per candy type.
		candyMarketValues = new Dictionary<CandyType, int>(CandyTypeEqualityComparer.Default)  { {CandyType.Snake, 16},
																  { CandyType.Lollipop, 8},
																  { CandyType.FakeTeeth, 4},
																  { CandyType.ChocolateBar, 2},
															  {CandyType.Jawbreaker, 1} };

		// Note: this code is only run once at the start, there's no other way to add objects as
		// for now you cannot add/remove house because of the way "target" houses are allocated

		GameObject[] helperObjs = GameObject.FindGameObjectsWithTag("House");

		foreach (GameObject helper in helperObjs)
		{
			HouseController house = helper.GetComponent<HouseController>();
			if (house == null)
			{
				continue;
			}

			// Appends to the serialized lists, which must already exist, and skips tagged objects
			// without the component.
			houses.Add(house);
		}

		GameObject[] stashHelperObjs = GameObject.FindGameObjectsWithTag("Stash");

		foreach (GameObject stash in stashHelperObjs)
		{
			StashEntrance stashObject = stash.GetComponent<StashEntrance>();
			if (stashObject == null)
			{
				continue;
			}

			stashes.Add(stashObject);
		}

		// Child spawn points come from the tag, replacing any assigned in the Inspector.
		spawnPoints = GameObject.FindGameObjectsWithTag("SpawnPoint");

		// Waves at a quarter, half and three quarters of the session. Each flag is flipped once in
		// CheckBullyTimes, so a session gets at most three street waves.
		m_bullyIntervals = new Dictionary<float, bool>() {
			{0.25f, false},
			{0.50f, false},
			{0.75f, false}
		};
	}

	public static void EnterTrade(ChildAgentController npcController)
	{
		// The state is set first, so the trade cameras are on before TradeController sets up the
		// table.
		SetState(GameState.Trade);
		TradeController.Instance.SetupTable(npcController);
	}

	public static void EnterStash(StashEntrance stashObject)
	{
		SetState(GameState.Stash);
		StashController.Instance.SetupTable(stashObject);
	}

	public static void ReturnToStreet()
	{
		//Always going to return to street, changing the GameState will change level automatically via state machine
		if (CurrentState == GameState.TutorialTrade)
		{
			// From the tutorial trade, an accepted trade moves on to WaitForTreehouseUpdate. Any
			// other ending sends the tutorial back to waiting for the trade button.
			SetState(GameState.Tutorial);
			if (TradeController.CurrentState == TradeController.TradeState.AcceptTrade)
			{
				SetTutorialState(TutorialState.WaitForTreehouseUpdate);
			}
			else
			{
				SetTutorialState(TutorialState.WaitForPlayerToInitiateTrade);
			}
		}
		else if (CurrentState == GameState.TutorialStash)
		{
			// The tutorial stash trip ends the tutorial: Finished switches to Street on the next
			// tutorial update.
			SetState(GameState.Tutorial);
			SetTutorialState(TutorialState.Finished);
		}
		else
		{
			SetState(GameState.Street);
		}

		// Reached on every path, tutorial or not.
		PlayerController.EnterStreet();
	}

	void Update()
	{
		DebugDisplayController.Log("Game State = " + m_gameState.ToString());

		// A null entry means the state has no per-frame work.
		if (m_updateDelegates[(int)m_gameState] != null)
		{
			m_updateDelegates[(int)m_gameState]();
		}

		// *** Debug Return to Menu shortcut [RIGHT ALT] + [RIGHT CTRL] + F12
		if (Input.GetKeyDown(KeyCode.F12) &&
			Input.GetKey(KeyCode.RightAlt) &&
			Input.GetKey(KeyCode.RightControl))
		{
			// The debug shortcut needs Right Alt and Right Ctrl held when F12 goes down.
			AppController.SwitchScene("MainMenu");
		}
	}

	private void UpdateStateStreet()
	{
		// Advances the session clock and the spawn timer. A child is spawned at most once per
		// second and only if the pool has an inactive one; the timer is reset to zero, so a
		// reading of 1.02 s drops the extra 0.02 s.
		currSessionLength += Time.deltaTime;
        childSpawnTimer += Time.deltaTime;

        // Check for children
        if (childSpawnTimer >= 1.0f)
        {
            childSpawnTimer = 0.0f;
	
			if (ChildAgentController.InactiveAgents() > 0)
			{
				ChildAgentController.Spawn(RandomSpawnPoint());
			}
        }

		// The game ends once the remaining time reaches zero; otherwise the bully waves are
		// checked in the same frame.
		if (currSessionRemaining <= 0.0f)
		{
			EndGame();
		} else
		{
			CheckBullyTimes();
		}
	}

	private void EndGame()
	{
		// Enters GameOver and starts a 1.5 s fade-out, which UpdateStateGameOver waits for.
		SetState(GameState.GameOver);
		ScreenFade.FadeOut(1.5f);
		m_returnToMenu = false;
	}

	private void UpdateStateGameOver()
	{
		// Waits out the fade, then ten more seconds, so the menu loads about 11.5 s after EndGame
		// at normal time scale.
		if (ScreenFade.CurrentState == ScreenFade.FadeState.FadeOut)
		{
			return;
		}

		DebugDisplayController.Log("GameOver Sequence NYI");

		m_gameOverTimer += Time.deltaTime;

		if (m_gameOverTimer >= 10.0f && !m_returnToMenu)
		{
			AppController.SwitchScene("MainMenu");
			m_returnToMenu = true;
		}
	}

	private void CheckBullyTimes()
	{
		// Fraction of the session done: 240 s of 900 gives 0.267, past the 0.25 key, so that wave
		// fires if it has not yet.
		float percentComplete = currSessionLength / gameSessionLength;

		// We need a list of keys so we can alter the collection as it iterates
		List<float> keys = new List<float>(m_bullyIntervals.Keys);

		for (int i = 0; i < keys.Count; i++)
		{		

			if (m_bullyIntervals[keys[i]] == false && percentComplete >= keys[i])
			{
				m_bullyIntervals[keys[i]] = true;
				SpawnBullies();
				// One wave per call. When SpawnBullies switches to BullyCam the street update
				// stops, so any other threshold already passed fires on a later Street frame.
				break;
			}
		}
	}

	private void SpawnBullies()
	{
		// A random spawn point is chosen, and the bully exits at the other of the first two: index
		// 0 exits at 1, and any other index exits at 0, so at least two spawn points are needed.
		// In the tutorial, both are replaced by the tutorial spawn point.
		int spawnPointIndex = UnityEngine.Random.Range(0, bullySpawnPoints.Length);
		GameObject bullySpawnPoint = bullySpawnPoints[spawnPointIndex];
		GameObject bullyExitPoint = bullySpawnPoints[spawnPointIndex == 0 ? 1 : 0];

		if (CurrentState == GameState.Tutorial)
		{
			bullySpawnPoint = m_tutorial_bullySpawnPoint;
			bullyExitPoint = m_tutorial_bullySpawnPoint;
		}		

		// Stays null if every bully is already active; the wave then has no bully to show.
		m_bullyCamAgent = null;

		foreach (BullyAgentController bully in bullies)
		{
			// Takes the first inactive bully only.
			if (bully.gameObject.activeSelf) continue;

			m_bullyCamAgent = bully;
			// Placed at the spawn point's x and y with z fixed at 1.5 and facing 180 degrees. It
			// moves at speed 3 and cannot attack until a BullyCam handler enables it.
			bully.transform.position = new Vector3(bullySpawnPoint.transform.position.x,
												   bullySpawnPoint.transform.position.y, 1.5f);

			bully.transform.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
			bully.SetSpeed(3.0f);
			bully.gameObject.SetActive(true);
			bully.SetDestination(bullySpawnPoint.transform.position);
			bully.m_exitPoint = bullyExitPoint.transform.position;
			bully.m_canAttack = false;

			if (CurrentState == GameState.Tutorial)
			{
				m_tutorial_bullyAgent = bully;
				// The tutorial bully's exit is one unit to +x of the point it came from.
				bully.m_exitPoint = bullyExitPoint.transform.position + Vector3.right;
			}

			break;
		}

		// The ready flag and camera target are set even when no bully was free. Outside the
		// tutorial, BullyCam is entered only when a bully was found; in the tutorial, the caller
		// moves to the BullyCam step itself.
		m_bulliesReady = true;
		bullyCamEndPos = new Vector3(bullySpawnPoint.transform.position.x, bullyCamera.transform.position.y, -11.85f);

		if (CurrentState != GameState.Tutorial && m_bullyCamAgent != null)
		{
			SetState(GameState.BullyCam);
		}
	}


	private void UpdateStateBullyCam()
	{
		// Same glide as the tutorial step. It returns to Street once the bully, set moving on
		// arrival, becomes Idle again, now at speed 1.5 and able to attack. m_bullyCamAgent is set
		// here, since SpawnBullies enters BullyCam only after finding a bully.
		if (Vector3.Distance(bullyCamera.transform.position, bullyCamEndPos) > 0.1f)
		{
			bullyCamera.transform.position = Vector3.Lerp(bullyCamera.transform.position,
														  bullyCamEndPos,
														  Time.deltaTime * 2.0f);
		}
		else
		{
			if (m_bulliesReady)
			{
				m_bullyCamAgent.SetState(BullyAgentController.AgentState.Idle);
				m_bullyCamAgent.SetState(BullyAgentController.AgentState.Moving);
				m_bulliesReady = false;
			}
			else
			{
				if (m_bullyCamAgent.m_agentState == BullyAgentController.AgentState.Idle)
				{
					m_bullyCamAgent.SetSpeed(1.5f);
					m_bullyCamAgent.m_canAttack = true;
					SetState(GameState.Street);
				}
			}
		}
	}

	private GameObject RandomSpawnPoint()
	{
		// Random.Range with int bounds excludes the upper bound, so any index it returns is in
		// range.
		return spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];
	}

	public static void SetState(GameState gameState)
	{
		// The notification and music change only when the state actually changes, but the cameras
		// are set on every call, so calling with the current state re-applies them.
		if (s_instance.m_gameState != gameState)
		{
			s_instance.m_gameState = gameState;
			NotificationCenter.DefaultCenter.PostNotification(s_instance, "OnGameLevelChanged");
			s_instance.UpdateBackgroundMusic();
		}

		// Tutorial variants share the trade and stash cameras with the real trade and stash.
		// Street, BullyCam, GameOver and Tutorial use the street cameras, and in ReturnToMenu only
		// the treehouse cameras stay on.
		ToggleCameras(s_instance.m_tradeCameras, (gameState == GameState.Trade || gameState == GameState.TutorialTrade));
		ToggleCameras(s_instance.m_streetCameras, (gameState == GameState.Street || gameState == GameState.BullyCam || gameState == GameState.GameOver || gameState == GameState.Tutorial));
		ToggleCameras(s_instance.m_stashCameras, (gameState == GameState.Stash || gameState == GameState.TutorialStash));
		ToggleCameras(s_instance.m_treehouseCameras, true);
	}

    private void UpdateBackgroundMusic()
    {
		// BullyCam plays bully music over a muted street track, and Street, Tutorial and GameOver
		// bring the street music back. Every other state, the tutorial trade and stash included,
		// plays trade music.
		if (m_gameState == GameState.BullyCam)
		{
			m_streetMusicSource.volume = 0.0f;
			m_transitionalMusicSource.volume = 0.05f;
			m_transitionalMusicSource.clip = m_bullyBackgroundMusic;
			m_transitionalMusicSource.Play();
		}
		else if (m_gameState == GameState.Street ||
				 m_gameState == GameState.Tutorial ||
				 m_gameState == GameState.GameOver)
		{
			m_streetMusicSource.volume = 0.05f;
			m_transitionalMusicSource.volume = 0.0f;
			m_transitionalMusicSource.Stop();
		}
		else // Stash/Trade
		{
			m_streetMusicSource.volume = 0.0f;
			m_transitionalMusicSource.volume = 0.05f;
			m_transitionalMusicSource.clip = m_tradeBackgroundMusic;
			m_transitionalMusicSource.Play();
		}
    }

	/// <summary>
	/// True only between Street and Trade or Stash, in either direction; the tutorial variants and
	/// BullyCam give false.
	/// </summary>
	private static bool RequireScreenTransition(GameState oldState, GameState newState)
	{
		//only need to fade between Street and Trade/Stash
		if (oldState == GameState.Street && (newState == GameState.Trade || newState == GameState.Stash))
			return true;
		if (oldState == GameState.Stash && (newState == GameState.Street))
			return true;
		if (oldState == GameState.Trade && (newState == GameState.Street))
			return true;

		return false;
	}

	private static void ToggleCameras(GameObject[] cameras, bool enabled)
	{
		// Sets every object in the list active or inactive to match the flag.
		foreach (GameObject cameraObj in cameras)
		{
			cameraObj.SetActive(enabled);
		}
	}
}
