/*
 * Runs the stash table screen as a state machine, ticked from Update only while the game is in the
 * Stash or TutorialStash state. SetupTable stores the entrance and queues TableSetup, which loads
 * player and stash pile amounts from the two candy managers. AutoBalanceInventory and
 * PullFavourite then adjust those amounts automatically before PlayerControl hands input to the
 * player, who moves a selector across piles, shifts candy one piece at a time and can pan the
 * top-down camera up and back down. ExitStash writes the pile amounts back into both candy
 * managers and returns to the street. Every transfer goes through ShiftCandy on the pile at
 * m_selectedPileIdx, so callers set that index first.
 */
using UnityEngine;
using System.Collections.Generic;

using InControl;

public class StashController : MonoBehaviour {

	private static StashController s_instance;
	
	[Header("General")]
	public StashEntrance stashObject;

	InputDevice m_currInput;


	// General
	enum StashState
	{
		Inactive,
		TableSetup,
		AutoBalanceInventory,
		PullFavourite,
		PlayerControl,
		ExitStash,

		PanUp,
		PlayerLookedUp,
		PanDown,
		Count
	}
	/// <summary>
	/// Update calls the delegate stored at this state's index each frame.
	/// </summary>
	StashState m_state;
	
	private delegate void UpdateDelegate();
	private UpdateDelegate[] m_updateDelegates;
	
	// Selection and piles
	Dictionary<StashPileType, CandyPile[]> m_piles;
	/// <summary>
	/// Kept so SelectPile can clear the previous pile's highlight before highlighting the new one.
	/// </summary>
	CandyPile	m_selectedPile;
	/// <summary>
	/// Shared by ShiftCandy and SelectPile; because GetOrderedPiles orders both arrays by candy
	/// index, the same value addresses the same candy type in the player and stash piles.
	/// </summary>
	int			m_selectedPileIdx;
	StashPileType m_selectedPileType;
	public Transform m_pileSelector;


	// Cameras
	[Header("Cameras")]
	public Camera m_topDownCamera;


	//Audio Hooks
	[Header("Audio Hooks")]
	public AudioClip m_stashEnterClip;
	public AudioClip m_stashExitClip;
	[Space(10.0f)]
	public AudioClip m_selectPileClip;
	public AudioClip m_putCandyInStashClip;
	public AudioClip m_takeCandyFromStashClip;
	[Space(10.0f)]
	public AudioClip m_panCameraClip;


	// Panning vars
	private float m_panTime = 0;

	/// <summary>
	/// Euler targets for the camera pans: x of 40 is the raised view, x of 90 looks straight down
	/// at the table.
	/// </summary>
	private readonly Vector3 m_panUpStopAngle 	= new Vector3 (40, 90, 0);
	private readonly Vector3 m_panDownStopAngle = new Vector3 (90, 90, 0);

	
	void Awake()
	{
		s_instance = this;
		
		// Sized by Count so every state has a valid slot; each of the nine states gets a delegate
		// below.
		m_updateDelegates = new UpdateDelegate[(int)StashState.Count];
		m_updateDelegates[(int)	StashState.Inactive] = UpdateStateInactive;
		m_updateDelegates[(int)StashState.PlayerControl] = UpdateStatePlayerControl;

		m_updateDelegates[(int)StashState.TableSetup] = UpdateStateTableSetup;
		m_updateDelegates[(int)StashState.AutoBalanceInventory] = UpdateStateAutoBalanceInventory;
		m_updateDelegates[(int)StashState.PullFavourite] = UpdateStatePullFavourite;

		m_updateDelegates[(int)StashState.ExitStash] = UpdateStateExitStash;

		m_updateDelegates[(int)StashState.PanUp] = UpdateStatePanUp;
		m_updateDelegates[(int)StashState.PlayerLookedUp] = UpdateStatePlayerLookedUp;
		m_updateDelegates[(int)StashState.PanDown] = UpdateStatePanDown;

		m_state = StashState.Inactive;
	}	

	void UpdateStateInactive()
	{
		// Keeps the selector hidden on every frame spent in a stash game state before SetupTable
		// is called.
		m_pileSelector.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		InputManager.OnActiveDeviceChanged -= InputManager_OnActiveDeviceChanged;
		s_instance = null;
	}

    public static StashController Instance { get { return s_instance; } }


    // Use this for initialization
    void Start () {

		m_currInput = InputManager.ActiveDevice;
		InputManager.OnActiveDeviceChanged += InputManager_OnActiveDeviceChanged;

		// Stays empty until TableSetup fills it, so SelectPile and ShiftCandy must not run before
		// that state.
		m_piles = new Dictionary<StashPileType, CandyPile[]>(StashPileTypeEqualityComparer.Default);
		
		m_state = StashState.Inactive;

	}
	
	void InputManager_OnActiveDeviceChanged(InputDevice obj)
	{
		m_currInput = obj;
	}
	
	// Update is called once per frame
	void Update () {

		if(GameController.CurrentState != GameController.GameState.Stash &&
       		GameController.CurrentState != GameController.GameState.TutorialStash
       	  )
		{
			return;
		}
		
		if(m_updateDelegates[(int)m_state] != null)
			m_updateDelegates[(int)m_state]();
	}
	
	private CandyPile[] GetOrderedPiles(string objName)
	{
		// Each pile is placed at its candy's index, so slot i in the player array matches slot i
		// in the stash array; a type with no pile leaves its slot null.
		CandyPile[] piles = new CandyPile[(int)CandyType.Count];
		
		foreach (CandyPile pile in transform.parent.Find(objName).GetComponentsInChildren<CandyPile>())
		{
			piles[CandyPile.GetCandyIndex(pile.candyType)] = pile;
		}
		return piles;
	}
	
	public void SetupTable(StashEntrance stashObj)
	{
		stashObject = stashObj;
		m_state = StashState.TableSetup;
	}
	
	void UpdateStateTableSetup()
	{
		// Runs for a single frame, since it ends by switching to AutoBalanceInventory.
		AudioManager.PlayOneShot(null, m_stashEnterClip, 1);

		m_pileSelector.gameObject.SetActive(true);
		
		// Cleared first because Dictionary.Add throws on a key that is already present when the
		// stash is entered again.
		m_piles.Clear();
		m_piles.Add(StashPileType.Player, GetOrderedPiles("PlayerCandyPiles"));
		m_piles.Add(StashPileType.Stash, GetOrderedPiles("StashCandyPiles"));
		
		
		foreach (var piles in m_piles)
		{
			if (piles.Key == StashPileType.Player)
			{
				foreach (var pile in piles.Value)
				{
					pile.amount = PlayerController.Instance.candyManager.candies[pile.candyType];
				}
			}
			else if (piles.Key == StashPileType.Stash)
			{
				foreach (var pile in piles.Value)
				{
					pile.amount = stashObject.candyManager.candies[pile.candyType];
				}
			}
		}
		
		m_state = StashState.AutoBalanceInventory;
		
		
		// Resets the selection to the first player pile; SelectPile plays no sound here because
		// the state is no longer PlayerControl.
		if (m_selectedPile != null)
		{
			m_selectedPile.highlight = false;
		}
		m_selectedPile = null;
		m_selectedPileIdx = 0;
		m_selectedPileType = StashPileType.Player;
		SelectPile();
	}
	
	void UpdateStateAutoBalanceInventory()
	{
		float highestPrice = TreehouseController.instance.highestCandyPrice;

		for(int candyIdx = 0; candyIdx < m_piles[StashPileType.Player].Length; candyIdx++)
		{
			CandyPile playerCandyPile = m_piles[StashPileType.Player][candyIdx];
			CandyPile stashCandyPile = m_piles[StashPileType.Stash][candyIdx];

			int totalCount = playerCandyPile.amount + stashCandyPile.amount;

			if(totalCount > 0)
			{
				// ShiftCandy acts on m_selectedPileIdx, so the loop points it at the current candy
				// type.
				m_selectedPileIdx = candyIdx;
				
				// With highestPrice 10 and a price of 3, CeilToInt(3.33) gives 4: a player holding
				// 6 sends 2 to the stash, and a player holding 1 pulls 3 if the stash has at least
				// 3; otherwise nothing moves.
				int requiredAmount = Mathf.CeilToInt(highestPrice / TreehouseController.GetCandyPrice(playerCandyPile.candyType));

				if(playerCandyPile.amount >= requiredAmount)
				{
					ShiftCandyToStash(playerCandyPile.amount - requiredAmount);
				}
				else if(stashCandyPile.amount >= requiredAmount - playerCandyPile.amount)
				{
					ShiftCandyFromStash(requiredAmount - playerCandyPile.amount);
				}
			}
		}

		m_state = StashState.PullFavourite;
	}

	void UpdateStatePullFavourite()
	{
		// Pull Favourite from stash
		bool done = true;

		// Moves one favourite candy per matching pile each frame, staying in this state until no
		// favourite remains in the stash.
		for(int candyIdx = 0; candyIdx < m_piles[StashPileType.Stash].Length; candyIdx++)
		{
			CandyPile stashCandyPile = m_piles[StashPileType.Stash][candyIdx];
			
			if(stashCandyPile.candyType == PlayerController.Instance.candyManager.Favourite && stashCandyPile.amount > 0)
			{
				m_selectedPileIdx = candyIdx;
				ShiftCandyFromStash(1);
				done = false;
			}
		}

		if(done)
		{
			m_state = StashState.PlayerControl;
			// Leaves the index matching the highlight that TableSetup placed on the first player
			// pile.
			m_selectedPileIdx = 0;
		}
	}

	void UpdateStateExitStash()
	{
		foreach (var piles in m_piles)
		{
			if (piles.Key == StashPileType.Player)
			{
				foreach (var pile in piles.Value)
				{
					// Overwrites the counts with the pile amounts, so candy moved at the table is
					// what both managers keep.
					PlayerController.Instance.candyManager.candies[pile.candyType] = pile.amount;
				}
			}
			else if (piles.Key == StashPileType.Stash)
			{
				foreach (var pile in piles.Value)
				{
					stashObject.candyManager.candies[pile.candyType] = pile.amount;
				}
			}
		}
		m_pileSelector.gameObject.SetActive(false);

		m_state = StashState.Inactive;

		AudioManager.PlayOneShot(null, m_stashExitClip, 1);

		// The state is set to Inactive before returning, so the next visit waits for SetupTable.
		GameController.ReturnToStreet();
	}

	void UpdateStatePanUp()
	{
		// Lerping from the current angle with a growing m_panTime eases the move; once m_panTime
		// reaches 1 the Lerp lands on the target.
		m_panTime += Time.deltaTime * 0.3f;
		m_topDownCamera.transform.eulerAngles = Vector3.Lerp (m_topDownCamera.transform.eulerAngles, m_panUpStopAngle, m_panTime);
		
		// The pan up lowers x toward 40, so arrival is detected when x comes within 0.1 of the
		// target.
		if (m_topDownCamera.transform.eulerAngles.x - m_panUpStopAngle.x <= 0.1f)
		{
			m_topDownCamera.transform.eulerAngles = m_panUpStopAngle;
			m_state = StashState.PlayerLookedUp;
		}
		
		
	}
	
	void UpdateStatePanDown()
	{
		m_panTime += Time.deltaTime * 0.3f;
		m_topDownCamera.transform.eulerAngles = Vector3.Lerp (m_topDownCamera.transform.eulerAngles, m_panDownStopAngle, m_panTime);
		
		if (m_panDownStopAngle.x - m_topDownCamera.transform.eulerAngles.x <= 0.1f)
		{
			m_topDownCamera.transform.eulerAngles = m_panDownStopAngle;
			m_state = StashState.PlayerControl;
		}

	}
	
	void UpdateStatePlayerLookedUp()
	{
		if (m_currInput.Action4.WasPressed)
		{
			AudioManager.PlayOneShot(null, m_panCameraClip, 1);
			
			m_panTime = 0;
			m_state = StashState.PanDown;
			return;
		} 
		else if (m_currInput.Action2.WasPressed)
		{
			m_state = StashState.ExitStash;
			return;
		}
	}
	
	void UpdateStatePlayerControl()
	{
		// WasReleased means each tap moves the selector exactly one pile.
		if (m_currInput.Direction.Left.WasReleased)
		{	
			MoveSelector(-1);
		}
        else if (m_currInput.Direction.Right.WasReleased)
		{	
			MoveSelector(+1);
		}
		
		// The else-if chain handles at most one button per frame, with Action1 taking precedence.
		if (m_currInput.Action1.WasPressed)
		{
			ShiftCandyToStash(1);
			return;
		} 
		else if (m_currInput.Action3.WasPressed)
		{
			ShiftCandyFromStash(1);
		} 
		else if (m_currInput.Action2.WasPressed)
		{
			m_state = StashState.ExitStash;
			return;
		}
		else if (m_currInput.Action4.WasPressed)
		{
			AudioManager.PlayOneShot(null, m_panCameraClip, 1);
			
			m_panTime = 0;
			
			m_state = StashState.PanUp;
			
			return;
		}
	}
    
	private void ShiftCandyToStash(int desiredAmount)
	{
		StashPileType from = StashPileType.Player;
		StashPileType to  = StashPileType.Stash;
		ShiftCandy(from, to, desiredAmount);
	}
	
	private void ShiftCandyFromStash(int desiredAmount)
	{
		StashPileType from = StashPileType.Stash;
		StashPileType to    = StashPileType.Player;
		ShiftCandy(from, to, desiredAmount);
	}
	
	private void ShiftCandy(StashPileType from, StashPileType to, int desiredAmount)
	{
		int amount = desiredAmount;
		
		// The transfer is capped at what the source pile holds: a pile of 2 asked for 5 moves 2.
		if (m_piles[from][m_selectedPileIdx].amount <= desiredAmount)
		{
			amount = m_piles[from][m_selectedPileIdx].amount;
		}

		m_piles[from][m_selectedPileIdx].amount -= amount;
		m_piles[to][m_selectedPileIdx].amount += amount;
		
		// Automatic balancing and favourite pulling run in other states, so only player-driven
		// shifts make a sound.
		if (m_state == StashState.PlayerControl)
			AudioManager.PlayOneShot(null, from == StashPileType.Player ? m_putCandyInStashClip : m_takeCandyFromStashClip, 0.2f);
	}

	private void MoveSelector(int x)
	{
		// Clamped to the first and last candy type, with no wrap-around.
		m_selectedPileIdx = Mathf.Clamp(m_selectedPileIdx + x, 0, (int)CandyType.Count - 1);
		SelectPile();
	}

	private void SelectPile()
	{
		if (m_selectedPile != null)
		{
			m_selectedPile.highlight = false;
		}
		
		m_selectedPile = m_piles[m_selectedPileType][m_selectedPileIdx];
		m_selectedPile.highlight = true;
		// Index 0 places the selector at 0.91, and each step moves it 0.4475 further along, so
		// index 2 sits at 0.015.
		float posX = 0.91f - (m_selectedPileIdx * 0.4475f);
		
		m_pileSelector.localPosition = new Vector3(-0.25f, m_pileSelector.localPosition.y, posX);
		m_pileSelector.GetComponent<Projector>().material.color = Color.white;
		
		if (m_state == StashState.PlayerControl)
			AudioManager.PlayOneShot(null, m_selectPileClip, 0.2f);
	}
}
