using UnityEngine;
using InControl;

using System.Collections.Generic;


public class PlayerController : MonoBehaviour {
	
	// Singleton
	private static PlayerController s_instance;

	// Player state machine and specific callback for a given state
	private enum PlayerState { Wander, Moving, Paused, Trading, Bullied, Stun, Count }
	/// <summary>
	/// Indexes m_updateDelegates, so every value below Count must be a valid slot; Paused and
	/// Trading have no delegate and do nothing in Update.
	/// </summary>
	private PlayerState m_playerState;
	private delegate void UpdateDelegate();
	private UpdateDelegate[] m_updateDelegates;

	public CharacterCandyManager candyManager;

	// Movement-related vars
	[Header("Movement")]
	public float normalMoveSpeed;
	public float crashMoveSpeed;
	public float rushMoveSpeed;
	[HideInInspector]
	public float m_moveSpeed;

	// Interact with what type of objects in what order of priority
	[Header("Interact")]
	public InteractableObjectType[] interactablePriority = {
		InteractableObjectType.Door,
		InteractableObjectType.Outhouse,
		InteractableObjectType.StashLocation,
		InteractableObjectType.Rock,
        InteractableObjectType.Child
	};
	// How close do we need to be to an object to be able to interact with it?
	public float interactableDistance = 2.0f;

	// Candy consume vars
	public GameObject m_consumeDisplay;

	// We want a bit of time between eating candy. How long?
	[Header("Candy Consumption")]
	public float consumeCooldown = 1.0f;
	float m_consumeTimer = 0.0f;
	// How fast do we recover from a sugar crash?
	public float sugarCrashRecoverySpeed = 0.2f;

	// How much sugar does a candy add to our system?
	public float candySugarAmount = 0.75f;
	// All the amount of candy we urgently need to consume
	private float m_eatAmount = 0;

	// How much sugar do we currently have - we're in rush state after a certain level
	// and if we exceed a higher level, it causes a sugar crash.
	// Eating candy before sugar is restored to normal will cause
	// us to immediately go into crash state again.
	private float m_sugarLevel = 0.0f;
	/// <summary>
	/// Sugar thresholds: at 10 or above we are in Rush; reaching 15 snaps the level to -10 (crash),
	/// and anything below 0 is recovery back up to 0.
	/// </summary>
	private float m_sugarRushLevel = 10.0f;
	private float m_sugarCrashLevel = -10.0f;
	private float m_sugarRushToCrash = 15.0f;
	bool m_runAnim = false;

	// What state of sugar are we in?
	public enum SugarState { Normal, Rush, Crash, Recovery, Count }
	// Calculated value: where are we sugar-wise?
	public SugarState SugarLevelState
	{
		get {
			// Only exact equality counts as Crash; the crash level is assigned directly when candy
			// is eaten, and the first recovery tick moves the level off it, so Crash lasts a
			// single frame and then reads as Recovery.
			if(m_sugarLevel == m_sugarCrashLevel)
				return SugarState.Crash;
			else if(m_sugarLevel < 0)
				return SugarState.Recovery;
			else if(m_sugarLevel < m_sugarRushLevel)
				return SugarState.Normal;
			else
				return SugarState.Rush;
		}
	}

	// Telling us which vomit, which duration
	float m_vomitTimer = 0.0f;
	bool m_vomit = false;
	public float vomitDuration = 3.0f;
    [Header("Model Points / Anchors")]
    public GameObject candyBagObject;
    GameObject m_candyBagEndPoint;


    public GameObject headObject;
	public GameObject vomitObject;
	bool m_canCollectCandy = true;

    //Audio Hooks
	[Header("Audio Hooks")]
	public AudioClip consumeCandyClip;
	public AudioClip vomitClip;
	public AudioClip candyDropClip;

	public AudioClip m_walkClip;
	public AudioClip m_runClip;
	public AudioClip[] m_screamClips;

	private AudioSource m_audioSource;
	private AudioSource m_footstepsAudioSource;

	InputDevice m_currInput;
	Transform m_transform;
	Heart m_heartDisplay;

    public static PlayerController Instance { get { return s_instance; } }

    void Awake()
	{
		// Last Awake wins; EnterStreet and Instance both read this field, so a second player would
		// silently replace the first.
		s_instance = this;

		// Fill in all update delegates for each state.
		// States without delegates are processed outside of Update().
		m_updateDelegates = new UpdateDelegate[(int)PlayerState.Count];
		m_updateDelegates[(int)PlayerState.Wander] = UpdateStateWander;
		m_updateDelegates[(int)PlayerState.Bullied] = UpdateStateBullied;
		m_updateDelegates[(int)PlayerState.Moving] = UpdateStateMoving;
		m_updateDelegates[(int)PlayerState.Stun] = UpdateStateStun;
	}

	void OnDestroy()
	{
		InputManager.OnActiveDeviceChanged -= InputManager_OnActiveDeviceChanged;
		s_instance = null;
	}
	
	// Use this for initialization
	void Start () {
		// Animator, NavMeshAgent and AudioSource must already be on this GameObject; they are
		// fetched here rather than added.
		m_animator = GetComponent<Animator>();
		m_navMeshAgent = GetComponent<NavMeshAgent>();
		m_audioSource = GetComponent<AudioSource>();

		// Ground audio source for walking and running
		m_footstepsAudioSource = gameObject.AddComponent<AudioSource>();
		m_footstepsAudioSource.loop = true;
		// Hack because geom is borked
		m_footstepsAudioSource.spatialBlend = 1;

		m_currInput = InputManager.ActiveDevice;
		InputManager.OnActiveDeviceChanged += InputManager_OnActiveDeviceChanged;

		m_transform = gameObject.transform;

		NotificationCenter.DefaultCenter.AddObserver(this, "OnGameLevelChanged");

		// Built before EnterStreet and before the heart materials, both of which read
		// candyManager.Favourite.
		candyManager = new CharacterCandyManager (CharacterCandyManager.CharacterType.Player);
        m_candyBagEndPoint = candyBagObject.transform.Find("CollectPoint").gameObject;

		m_canCollectCandy = true;

		// Create heart display indicator
		m_heartDisplay = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Heart")).GetComponent<Heart>();
		m_heartDisplay.transform.parent = transform;
		m_heartDisplay.transform.localPosition = new Vector3(-0.3f, 1.72f, 0);

		// The material path is built from the favourite's enum name, so each CandyType needs a
		// matching material under Art/Materials/Hearts.
		foreach (Renderer r in m_consumeDisplay.GetComponentsInChildren<Renderer>()) {
			r.material = Resources.Load <Material> ("Art/Materials/Hearts/" + candyManager.Favourite.ToString ());
		}
		m_consumeDisplay.SetActive(false);

		// Runs once at start so any favourite candy already in the bag is queued for eating.
		EnterStreet();

	}

	void InputManager_OnActiveDeviceChanged(InputDevice obj)
	{
		m_currInput = obj;
	}

	public void OnGameLevelChanged()
	{
		Debug.Log("Player received notification that game level changed to " + GameController.CurrentState);
		
		UpdateAnimator( 0f );
		
		if(GameController.CurrentState == GameController.GameState.Street)
			m_playerState = PlayerState.Wander;
		else
			m_playerState = PlayerState.Paused;
	}

	bool IsPlayerControllable ()
	{
		if( GameController.CurrentState == GameController.GameState.Street )
			return true;
		else 
			if ( GameController.CurrentState == GameController.GameState.Tutorial )
		{
			if( GameController.CurrentTutorialState == GameController.TutorialState.CollectCandy)
				return true;
			else 
                if ( GameController.CurrentTutorialState == GameController.TutorialState.WaitForPlayerToCollectCandy )
				return true;
		} 
		
		return false;
	}


	// Update is called once per frame
	void Update ()
	{
		// Stun, bullied and vomit timers only advance while the player is controllable; they
		// freeze during stash, trade and most tutorial steps.
		if( !IsPlayerControllable() )
				return;
		
		if(m_updateDelegates[(int)m_playerState] != null)
			m_updateDelegates[(int)m_playerState]();

		ConsumeCandy();
		Vomit();
	}

	public void MoveTo(Vector3 dest)
	{
		m_playerState = PlayerState.Moving;

		m_navMeshAgent.SetDestination(dest);
		m_navMeshAgent.Resume();
		// Speed is fixed at 1 here, not taken from m_moveSpeed, so scripted moves ignore sugar
		// state.
		m_navMeshAgent.speed = 1;
	}

	void UpdateStateMoving()
	{
		// remainingDistance can read 0 before the path is computed, so arrival is checked only
		// once the path is ready.
		if (!m_navMeshAgent.pathPending && m_navMeshAgent.remainingDistance < m_navMeshAgent.stoppingDistance)
		{
			m_navMeshAgent.Stop();

			m_playerState = PlayerState.Wander;
		}
	}

	void Vomit()
	{
		if( !m_vomit )
			return;
		
		m_vomitTimer += Time.deltaTime;

		if (m_vomitTimer >= vomitDuration)
		{
			m_vomitTimer = 0;
			m_vomit = false;
			
			vomitObject.GetComponent<ParticleSystem>().Stop();
		}
	}

	void ConsumeCandy()
	{
		// Update cooldown
		m_consumeTimer += Time.deltaTime;

		m_consumeDisplay.SetActive(m_eatAmount > 0);

		// Captured before recovery and eating so the vomit check below only fires on the frame we
		// newly enter Crash.
		SugarState prevState = SugarLevelState;
		
		// If in recovery or crash state, fix that up
		if(SugarLevelState == SugarState.Recovery || SugarLevelState == SugarState.Crash)
		{
			m_sugarLevel += Time.deltaTime * sugarCrashRecoverySpeed;
			if(m_sugarLevel > 0)
				m_sugarLevel = 0;
		}
		
		// One candy per cooldown, so a bag of favourites is eaten over several seconds; e.g. 5
		// queued at 1.0s cooldown takes about 5s.
		if ( m_consumeTimer >= consumeCooldown )
		{
			m_consumeTimer = 0;

			// Consume candy
			if(m_eatAmount > 0)
			{
				--m_eatAmount;
				AudioManager.PlayOneShot(m_audioSource, consumeCandyClip, 0.5f);
				
				// Update sugar level
				if(m_sugarLevel < 0)
				{
					m_sugarLevel = m_sugarCrashLevel;
				}
				else
				{
					// With 0.75 per candy, 14 candies from 0 reach 10.5 (Rush) and 20 reach 15,
					// which crashes.
					m_sugarLevel += candySugarAmount;
					if(m_sugarLevel >= m_sugarRushToCrash)
						m_sugarLevel = m_sugarCrashLevel;
				}
			}
		}

		// If we have entered crash, begin vomiting
		if(SugarLevelState != prevState && SugarLevelState == SugarState.Crash)
		{
			m_vomit = true;
			m_vomitTimer = 0;
			
			vomitObject.GetComponent<ParticleSystem>().Play();
			AudioManager.PlayOneShot(m_audioSource, vomitClip, 0.8f);
		}
		
		// Update move speed
		if(SugarLevelState == SugarState.Recovery)
			m_moveSpeed = -(crashMoveSpeed + (normalMoveSpeed - crashMoveSpeed)*(1 - m_sugarLevel / m_sugarCrashLevel));
		else if (SugarLevelState == SugarState.Normal)
			m_moveSpeed = normalMoveSpeed + (rushMoveSpeed - normalMoveSpeed) * (m_sugarLevel / m_sugarRushLevel);
		else if (SugarLevelState == SugarState.Rush)
			m_moveSpeed = rushMoveSpeed;
		
		// Crash keeps the last computed speed because no branch above handles it.
		m_runAnim = SugarLevelState == SugarState.Rush;
	}

	public void StopMoving ()
	{
		m_navMeshAgent.Stop();
		m_playerState = PlayerState.Wander;
	}

	// Specifically for movement
	void FixedUpdate() {


		// Manual movement only in Wander; scripted movement is driven by the NavMeshAgent and only
		// animated here.
		if (m_playerState == PlayerState.Wander && IsPlayerControllable())
		{
			Move();
		} 
		else if (m_playerState == PlayerState.Moving) 
		{
			float speed = Vector3.Project(m_navMeshAgent.desiredVelocity, transform.forward).magnitude;
			
			UpdateAnimator(speed);
		}
		else
		{
			UpdateAnimator(0);
		}
	}
	
	void UpdateStateWander()
	{
		// If interact action, try to interact with object
		InteractWithNearestObject();
    }

	void Bullied ()
	{
		Debug.Log(name + " was bullied by a bully! :(");
		AudioManager.PlayOneShot(m_audioSource, GetRandomScreamClip(), 0.8f);

		m_playerState = PlayerState.Bullied;
		m_canCollectCandy = false;
	}


	AudioClip GetRandomScreamClip ()
	{
		if (m_screamClips.Length == 0)
			return null;

		return m_screamClips [Random.Range (0, m_screamClips.Length)];
	}

	float m_bulliedTimer = 0;

	void UpdateStateBullied ()
	{
		if( m_bulliedTimer > 0 )
		{
			m_bulliedTimer -= Time.deltaTime;
		}
		else
		{
			if(candyManager.BagCount() > 0) {

				for(int i = 0; i < (int)CandyType.Count; i++)
				{
					CandyType type = (CandyType)i;

					if(candyManager.candies[type] > 0)
					{
						GameObject candy = DroppedCandy.Spawn(type, this.transform.position + Vector3.up * .5f).gameObject;
												

						// The candy is launched upward so it does not land back on the player
						// while pickup is disabled.
						candy.GetComponentInChildren<Rigidbody>().AddRelativeForce ( Vector3.up * 5, ForceMode.Impulse );
						candy.GetComponentInChildren<DroppedCandy>().Initialize ( type );

						candyManager.candies[type] -= 1;

						// Skips the drop sound while another clip is playing so rapid drops do not
						// stack.
						if ( !m_audioSource.isPlaying )
							AudioManager.PlayOneShot (m_audioSource, candyDropClip, 0.5f);

						m_bulliedTimer = 0.25f;

						return;
					}
				}
			}
			

			m_playerState = PlayerState.Wander;
			m_canCollectCandy = true;
			
		}

	}
	

	

	void UpdateStateStun ()
	{
		m_stunDuration -= Time.deltaTime;
		if(m_stunDuration <= 0)
		{
			m_playerState = PlayerState.Wander;
			Debug.Log(name + " is now wandering");
		}
	}

    void InteractWithNearestObject ()
	{
		if( m_currInput.Action1.WasPressed && GameController.CurrentState == GameController.GameState.Street )
		{
            InteractableObject obj = GetNearestInteractableObject();
			if(obj != null)
				obj.SendMessage("Interact", gameObject, SendMessageOptions.DontRequireReceiver);

		}
	}

	void Interact(GameObject obj)
	{
	}

	void EnterStash (GameObject stashObject)
	{
		m_playerState = PlayerState.Trading;
		GameController.EnterStash(stashObject.GetComponent<StashEntrance>());
	}

	public static void EnterStreet()
	{
		s_instance.m_playerState = PlayerState.Wander;

		// Moves every favourite from the bag into the eating queue, leaving that bag count at 0.
		while (s_instance.candyManager.candies [s_instance.candyManager.Favourite] > 0) {
			s_instance.m_eatAmount ++;
			s_instance.candyManager.candies [s_instance.candyManager.Favourite]--;
		}
	}

	void EnterTrade (GameObject trader)
	{
		m_playerState = PlayerState.Trading;
		GameController.EnterTrade(trader.GetComponent<ChildAgentController>());
	}
	
	void Move()
	{
		float x = m_currInput.Direction.X;
		float y = m_currInput.Direction.Y;
		
		//Calculate Movement Direction
		Vector3 moveDir = new Vector3(x * Time.deltaTime * m_moveSpeed, 0, y * Time.deltaTime * m_moveSpeed);


		// During a rush the player keeps running in the last direction with no input.
		if (moveDir == Vector3.zero && SugarLevelState == SugarState.Rush) {
			moveDir = m_lastDirection;
			x = m_lastX;
			y = m_lastY;
		}
		
		// Translate is called with a world vector in local space by default, so the axes follow
		// the current rotation.
		m_transform.Translate( m_transform.right * -x * Time.deltaTime * m_moveSpeed);
		m_transform.Translate( m_transform.forward * y * Time.deltaTime * m_moveSpeed);

		if (moveDir != Vector3.zero)
		{
			//Rotate Character toward Direction
			m_transform.rotation = Quaternion.Slerp(m_transform.rotation,
			                                        Quaternion.LookRotation(moveDir),
			                                        Time.deltaTime * 16.0f);

			m_lastDirection = moveDir;
			m_lastX = x;
			m_lastY = y;
		}


		
		UpdateAnimator( moveDir.magnitude );
	}

	Animator m_animator;
	Vector3 m_lastDirection;
	float m_lastX;
	float m_lastY;

	NavMeshAgent m_navMeshAgent;
	
	void UpdateAnimator ( float magnitude )
	{
		float speed = magnitude > 0 ? (m_runAnim ? 1 : .5f) : 0;
		
		m_animator.SetFloat("Forward", speed, 0.1f, Time.deltaTime);
		m_animator.SetFloat("Turn", 0, 0.1f, Time.deltaTime);
		m_animator.SetBool("Crouch", false);
		m_animator.SetBool("OnGround", true);

		if ( magnitude > 0 )
		{
			m_animator.speed = m_animSpeedMultiplier;

			AudioClip clip = m_runAnim && m_runClip ? m_runClip : m_walkClip;
			m_footstepsAudioSource.clip = clip;
			if ( !m_footstepsAudioSource.isPlaying )
				m_footstepsAudioSource.Play();
		}
		else
		{
			m_animator.speed = 1;
			m_footstepsAudioSource.Stop();
		}
	}

	float m_animSpeedMultiplier = 1.0f;

	void OnTriggerEnter ( Collider col )
	{
		if ( col.tag == "Candy" )
		{
			//Pick Up Candy
			PickupCandy ( col.gameObject );

			//Heart pulse
			if(col.GetComponent<DroppedCandy>().candyType == candyManager.Favourite)
				m_heartDisplay.Show(candyManager.Favourite);
		}
		
	}
	
	void PickupCandy ( GameObject candyObj )
	{
		if (!m_canCollectCandy)
			return;
		
		DroppedCandy candy = candyObj.GetComponent<DroppedCandy>();
		if ( candy != null && candy.canCollect )
		{
            if(candy.candyType == candyManager.Favourite )
			{
				m_eatAmount++;
                candy.FlyTo(headObject);
            }
			else
			if(candyManager.AddCandy (candy.candyType))
			{
                candy.FlyTo(m_candyBagEndPoint);
            }
			else
			{
                candy.FlyTo(m_candyBagEndPoint, false);
                if(GameController.CurrentState == GameController.GameState.Tutorial &&
                    GameController.CurrentTutorialState == GameController.TutorialState.WaitForPlayerToCollectCandy)
                {
                    GameController.instance.m_tutorial_playerCandyToCollect.Remove(candy.gameObject);
                }
            }
		}

	}
	
	float m_stunDuration = 0.0f;
	public void Stun ( float duration )
	{
		Debug.Log(name + " is stunned for " + duration + " seconds");

		m_stunDuration = duration;
		m_playerState = PlayerState.Stun;
	}
	
	InteractableObject GetNearestInteractableObject ()
	{
		// Find all nearby interactables
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, interactableDistance);
		
		List<InteractableObject> interactableObjects = new List<InteractableObject>();
		for (int i = 0; i < hitColliders.Length; i++)
		{
			InteractableObject io = hitColliders[i].GetComponent<InteractableObject>();
			if (io == null)
				continue;

			interactableObjects.Add(io);
		}

		if(interactableObjects.Count == 0)
			return null;

		
		// Find nearest object of each type based on interactable priority
		InteractableObject nearestObject = null;
		float nearestDistance = float.PositiveInfinity;
		
		// Run through interactable object type priority
		for (int i = 0; i < interactablePriority.Length; i++)
		{
			// Find nearest object of the type we're looking for
			foreach (InteractableObject io in interactableObjects)
			{
				if(io.interactableType != interactablePriority[i])
					continue;
				
				
				// Is it closer than what we already have?
				float distance = Vector3.Distance(io.transform.position, transform.position);
				// With nearestObject null, the first match is accepted whatever its distance.
				if(nearestObject == null || distance < nearestDistance)
				{
					nearestObject = io;
					nearestDistance = distance;
				}
			}
			
			// If we found the object we're looking for we can stop looking
			if(nearestObject != null)
				break;
		}
		
		// Return the nearest object, found looking at the priority list
		return nearestObject;
	}
}
