/*
 * Runs a bully character through a stack-based state machine, with Update calling the handler for
 * the current state from a table built in Awake. Idle waits, then walks toward the exit point in
 * Moving; while moving with m_canAttack set, it picks a nearby child or the player that has candy
 * and is in sight, chases it in MoveToChild, then hits it in BullyChild. SetState pushes the
 * current state and ClearState pops it, so the two calls pair up to return to the interrupted
 * state. Game-level notifications pause or resume the agent, and FixedUpdate drives the animator
 * and footsteps from the navigation velocity.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BullyAgentController : MonoBehaviour
{
	[HeaderAttribute("State Machine")]
	public AgentState					m_agentState;
	/// <summary>
	/// States interrupted by SetState; ClearState pops back to them, and falls back to Idle when
	/// the stack is empty.
	/// </summary>
	Stack <AgentState>					m_stateStack;
	
	[HeaderAttribute ("Navigation")]
	public bool							m_hasDestination;
	public Vector3						m_destination;
	public Vector3						m_exitPoint;
	[HideInInspector]
	public bool							m_canAttack;
	[HideInInspector]
	public int							m_targetsHit;
	[HideInInspector]
	public GameObject					m_target;
	
	[HeaderAttribute ("Attacking")]
	[Range (0, 10)]
	public int							m_targetQuota = 3;
	public float						m_attackRange = 5.0f;
	public bool							m_useLoS = true;
	[Range (0, 5)]
	public float						m_bullyStandStillDuration = 2.0f;
	
	[HeaderAttribute ("Audio Hooks")]
	public AudioClip					m_hitClip;
	public AudioClip					m_laughClip;
	public AudioClip					m_walkClip;
	public AudioClip					m_runClip;
	AudioSource							m_footstepsAudioSource;
	
	NavMeshAgent						m_navMeshAgent;
	Animator							m_animator;
	AudioSource							m_audioSource;
	
	public enum AgentState
	{
		Paused,
		Idle,
		Moving,
		MoveToChild,
		BullyChild,
		ExitStreet,
		Inactive,
		Count
	}
	
	delegate void UpdateDelegate();
	/// <summary>
	/// Indexed by (int)AgentState and filled in Awake, so it exists before the first Update.
	/// </summary>
	UpdateDelegate[]					m_updateDelegates;
	
	/// <summary>
	/// Targets already hit. Entries are only added, so each one is hit at most once while this
	/// component lives.
	/// </summary>
	List<GameObject>					m_invalidTargets;
	
	#region Unity Functions
	void Awake()
	{
		m_updateDelegates								= new UpdateDelegate[(int)AgentState.Count];
		m_updateDelegates[(int)AgentState.Idle]			= UpdateStateIdle;
		m_updateDelegates[(int)AgentState.Paused]		= UpdateStatePaused;
		m_updateDelegates[(int)AgentState.Moving]		= UpdateStateMoving;
		m_updateDelegates[(int)AgentState.MoveToChild]	= UpdateStateMoveToChild;
		m_updateDelegates[(int)AgentState.BullyChild]	= UpdateStateBullyChild;
		
		m_stateStack									= new Stack <AgentState>();
	}
	
	// Use this for initialization
	void Start()
	{
		m_navMeshAgent = GetComponent<NavMeshAgent>();
		m_animator = GetComponent<Animator>();
		m_audioSource = GetComponent<AudioSource>();
		// A second source keeps looping footsteps from cutting off the one-shot clips played on
		// m_audioSource; a spatial blend of 1 makes it fully 3D.
		m_footstepsAudioSource = gameObject.AddComponent <AudioSource>();
		m_footstepsAudioSource.loop = true;
		m_footstepsAudioSource.spatialBlend = 1.0f;
		m_agentState = AgentState.Idle;
		
		m_invalidTargets = new List<GameObject>();
		
		// The object hides itself after setup and stays off until something activates it again.
		gameObject.SetActive (false);
	}
	
	void OnEnable()
	{
		m_useLoS = true;
		NotificationCenter.DefaultCenter.AddObserver (this, "OnGameLevelChanged");
	}
	
	void OnDisable()
	{
	}
	
	public void OnGameLevelChanged()
	{
		// if BullyAgent is a wanderer and in BullyCam, pause it since it leaves the BullyCam view
		if ((GameController.CurrentState == GameController.GameState.BullyCam && !m_canAttack) || GameController.CurrentState == GameController.GameState.Street)
		{
			// Popping Paused restores the state that was running when the pause began.
			if (m_agentState == AgentState.Paused)
			{
				ClearState();
			}
			m_navMeshAgent.Resume();
		}
		else
		{
			// Paused is pushed once, so a single return to the street pops it.
			if (m_agentState != AgentState.Paused)
			{
				SetState (AgentState.Paused);
			}
			m_navMeshAgent.Stop();
		}
	}
	
	public void SetState(AgentState newState)
	{
		Debug.Log ("BullyAgent State set to " + newState.ToString());
		// For example, Idle to Moving pushes Idle; on arrival, ClearState pops Idle and resets the
		// idle timer.
		m_stateStack.Push(m_agentState);
		m_agentState = newState;
	}
	
	void ClearState()
	{
		AgentState prevState = m_agentState;
		
		if (m_stateStack.Count > 0)
		{
			m_agentState = m_stateStack.Pop();
		}
		else
		{
			m_agentState = AgentState.Idle;
		}
		Debug.Log ("BullyAgent State cleared to " + m_agentState.ToString());
		
		// The timer resets only on a real change into Idle, not when the state was already Idle.
		if (prevState != m_agentState && m_agentState == AgentState.Idle)
		{
			m_idleTimer = 0.0f;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		// States with no table entry, such as ExitStreet and Inactive, do nothing each frame.
		if (m_updateDelegates[(int)m_agentState] != null)
		{
			m_updateDelegates[(int)m_agentState]();
		}
	}
	
	public void SetInactive()
	{
		// Call to put BullyAgent back to the pool
		ClearState();
		m_navMeshAgent.Stop();
		m_hasDestination = false;
		gameObject.SetActive (false);
	}
	
	public void SetDestination (GameObject go)
	{
		SetDestination (go.transform.position);
	}
	
	public void SetDestination (Vector3 pos)
	{
		m_destination = pos;
		m_navMeshAgent.SetDestination (m_destination);
		m_navMeshAgent.Resume();
		m_hasDestination = true;
	}
	
	void UpdateStateMoving()
	{
		// Scanning stops once the quota is met; with a quota of 3, the third hit ends it. It is
		// also skipped while a target is held.
		if (m_canAttack && m_targetsHit < m_targetQuota && m_target == null)
		{
			// find closest potential target and start attacking
			foreach (ChildAgentController child in GameController.instance.childAgents)
			{
				// bypass target checking if inactive or no candy
				if (!child.gameObject.activeSelf || m_invalidTargets.Contains (child.gameObject) || child.candyManager.BagCount() == 0)
				{
					continue;
				}

				// The first child in list order that is in range and in sight is taken, not the
				// nearest one.
				if (Vector3.Distance (transform.position, child.transform.position) <= m_attackRange && InLineOfSight (child.gameObject))
				{
					SetTarget (child.gameObject);
					return;
				}
			}
			
			// The player is considered only when no child qualified.
			if (!m_invalidTargets.Contains (PlayerController.Instance.gameObject) && PlayerController.Instance.candyManager.BagCount() > 0 && Vector3.Distance (transform.position, PlayerController.Instance.transform.position) <= m_attackRange && InLineOfSight (PlayerController.Instance.gameObject))
			{
				SetTarget (PlayerController.Instance.gameObject);
				return;
			}
		}
		
		// Arrival is accepted within 1.5 units of the stored point. It is also accepted, once the
		// path is ready, when the remaining path, minus 1.5 agent radii, drops below the stopping
		// distance. For example, radius 0.5 allows 0.75 beyond the stopping distance.
		if ((m_hasDestination && Vector3.Distance (transform.position, m_destination) <= 1.5f) ||
			(!m_navMeshAgent.pathPending && m_navMeshAgent.remainingDistance - (m_navMeshAgent.radius * 1.5f) < m_navMeshAgent.stoppingDistance) || !m_hasDestination)
		{
			// Reached destination
			ClearState();
			m_navMeshAgent.Stop();
			m_hasDestination = false;

			// Exact equality with m_exitPoint tells the exit trip apart from other destinations
			// set through SetDestination.
			if (m_destination == m_exitPoint && Vector3.Distance (m_exitPoint, transform.position) <= 1.5f)
			{
				// confirmed that agent reached exit point and not a street destination point
				if (GameController.CurrentState == GameController.GameState.Tutorial && GameController.CurrentTutorialState == GameController.TutorialState.BullyAndChildRunOff || GameController.CurrentState != GameController.GameState.Tutorial)
				{
					gameObject.SetActive (false);
				}
			}
		}
	}
	
	public void SetTarget (GameObject agent)
	{
		m_target = agent;
		// Popping Moving before pushing means the stack holds the state from before Moving. When
		// the chase ends, ClearState goes back to Idle, and after 2.5 seconds the agent heads for
		// the exit again.
		ClearState();
		SetState (AgentState.MoveToChild);
		// FixedUpdate treats only speeds above 2.5 as running, so this chase speed still animates
		// as a walk.
		SetSpeed (2.5f);
	}
	
	void UpdateStateMoveToChild()
	{
		// Losing sight drops the target and restores walking speed.
		if (!InLineOfSight (m_target))
		{
			SetSpeed (1.5f);
			m_target = null;
			ClearState();
			return;
		}
		
		// Still exist in street and LoS
		m_navMeshAgent.destination = m_target.transform.position;
		m_navMeshAgent.Resume();
		
		// Within 2.5 units, MoveToChild is replaced by BullyChild, the agent stops and the laugh
		// plays.
		if (Vector3.Distance (transform.position, m_target.transform.position) <= 2.5f)
		{
			ClearState();
			SetState (AgentState.BullyChild);
			m_navMeshAgent.Stop();
			
			AudioManager.PlayOneShot (m_audioSource, m_laughClip, 0.8f);
		}
	}

	void UpdateStateBullyChild()
	{
		// The hit waits until the laugh on the same source has finished.
		if (!m_audioSource.isPlaying)
		{
			AudioManager.PlayOneShot (m_audioSource, m_hitClip, 0.8f);
			Debug.Log ("Bullying " + m_target.name);
			// With DontRequireReceiver, a target that has no Bullied method raises no error.
			m_target.SendMessage ("Bullied", SendMessageOptions.DontRequireReceiver);
			
			m_targetsHit++;
			m_invalidTargets.Add (m_target);
			SetSpeed (1.5f);
			m_target = null;
			ClearState();
		}
	}
	
	bool InLineOfSight (GameObject target)
	{
		if (!m_useLoS)
		{
			return true;
		}

		RaycastHit hitInfo;
		// Sight holds only when the first collider on the segment belongs to the target itself;
		// anything in between blocks it.
		if (Physics.Linecast (transform.position, target.transform.position, out hitInfo))
		{
			if (hitInfo.transform.gameObject == target)
			{
				return true;
			}
		}
		
		return false;
	}
	#endregion
	#region Animation
	void FixedUpdate()
	{
		// animation
		Vector3 velocity = Vector3.Project (m_navMeshAgent.desiredVelocity, transform.forward); // Project as we're a strafing character
		
		// Gives 0 when stopped, 0.5 when walking and 1 when running, with running meaning speed
		// above 2.5.
		float v = (velocity.magnitude > 0.0f) ? (m_navMeshAgent.speed > 2.5f) ? 1.0f : 0.5f : 0.0f;
		
		bool run = (v == 1.0f);
		
		// update the animator
		m_animator.SetFloat ("Forward", v, 0.1f, Time.deltaTime);
		m_animator.SetFloat ("Turn", 0.0f, 0.1f, Time.deltaTime);
		m_animator.SetBool ("Crouch", false);
		m_animator.SetBool ("OnGround", true);
		
		// animate movement
		if (velocity.magnitude > 0)
		{
			m_animator.speed = m_animSpeedMultiplier;
			// Falls back to the walk clip when no run clip is assigned.
			AudioClip currentFootstepsClip = run && m_runClip ? m_runClip : m_walkClip;

			m_footstepsAudioSource.clip = currentFootstepsClip;
			if (!m_footstepsAudioSource.isPlaying)
			{
				m_footstepsAudioSource.Play();
			}
		}
		else
		{
			// stopped
			m_animator.speed = 1;
			m_footstepsAudioSource.Stop();
		}
	}
	
	float m_animSpeedMultiplier = 1.0f;
	#endregion
	
	public void SetSpeed (float v)
	{
		m_navMeshAgent.speed = v;
	}
	
	#region Update delegates
	float m_idleTimer;
	void UpdateStateIdle()
	{
		m_idleTimer += Time.deltaTime;
		// After 2.5 seconds idle, the agent heads for the exit and pushes Idle under Moving.
		if (m_idleTimer > 2.5f)
		{
			SetDestination (m_exitPoint);
			SetState (AgentState.Moving);
		}
	}
	
	/// <summary>
	/// Does nothing on purpose; OnGameLevelChanged leaves this state by popping it.
	/// </summary>
	void UpdateStatePaused()
	{
		// Out of view/in tutorial
	}
	#endregion
}
