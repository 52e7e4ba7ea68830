/*
 * Drives the tutorial child through a stack-based state machine. Update runs the handler for the
 * current state from a delegate table, SetState pushes the state being left, and ClearState pops
 * back to it, so a sub-task such as walking to a candy returns to whichever state started it.
 * Every frame the child also eats queued candy, which moves a sugar level that sets nav speed, the
 * run animation and vomiting. Level-change notifications pause and resume navigation. Being
 * bullied makes the child drop its bag one candy at a time and walk off to be deactivated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialAgentController : ChildAgentBase
{
    public enum AgentState
    {
        Idle,
        Paused,
        MoveToDestination,
        Trading,
        SearchForHouse,
        TrickOrTreat,
        SearchForCandy,
        CheckInventory,
        FindNearestStash,
        MoveToStash,
        StashCandy,

        Bullied,
        Flee,

        Count
    }

    [Header("Interact")]
    public InteractableObjectType[] interactablePriority = { InteractableObjectType.Door, InteractableObjectType.StashLocation };
    public float interactableDistance = 2f; //distance the npc can interact with interactable objects

    public float candyPickupRange = 1f;

    private Stack<AgentState> m_agentStateStack; //for each time SetState is called, the current state is added to the stack so we can return to previous states

    [Header("State Machine")]
    public AgentState m_agentState;

    StashEntrance m_stashLocation;
    float m_idleAtStashTimer = 0f;
    /// <summary>
    /// Seconds the child must stand at its stash before StashCandy moves any candy over.
    /// </summary>
    public float m_idleAtStashDuration = 5f;


    delegate void UpdateDelegate();

    [Header("Movement")]
    public float normalMoveSpeed;
    public float crashMoveSpeed;
    public float rushMoveSpeed;
    float m_moveSpeed;

    [Header("Candy Consumption")]
    public int m_eatAmount = 0;
    public GameObject m_consumeDisplay;
    float m_consumeTimer = 0f;
    public float consumeCooldown = 1f;
    public float m_sugarLevel = 0f;
    /// <summary>
    /// Sugar thresholds: 10 and above is Rush, exactly -10 is Crash, and eating that lifts the
    /// level to 15 or more drops it straight to -10. With the default candySugarAmount of 0.75, 14
    /// candies eaten from zero reach Rush (10.5), and the 20th reaches 15 and crashes.
    /// </summary>
    float m_sugarRushLevel = 10f;
    float m_sugarCrashLevel = -10f;
    float m_sugarRushToCrash = 15f;
    bool m_runAnim = false;

    float m_vomitTimer = 0f;
    bool m_vomit = false;

    /// <summary>
    /// Cleared when bullied, after which PickupCandy ignores every candy.
    /// </summary>
    bool m_canCollectCandy = true;
    public float sugarCrashRecoverySpeed = 0.2f;
    public float candySugarAmount = 0.75f;
    public float vomitDuration = 3f;

    [Header("Navigation")]
    public GameObject navDestination;
    public List<GameObject> m_trackedCandy;

    [Header("Model Points / Anchors")]
    public GameObject candyBagObject;
    GameObject m_candyBagEndPoint;
    public GameObject headObject;
    public GameObject vomitObject;

    NavMeshAgent m_navMeshAgent;
    Animator m_animator;

    List<GameObject> m_trackedFavouriteCandy;
    /// <summary>
    /// Instance IDs of houses already visited, so SearchForHouse skips them.
    /// </summary>
    List<int> m_housesDone;

    GameObject m_houseToTrickOrTreat;

    [Header("Audio Hooks")]
    public AudioSource m_audioSource;

    [Space(10)]
    public AudioClip consumeCandyClip;
    public AudioClip vomitClip;
    public AudioClip candyDropClip;
    public AudioClip m_walkClip;
    public AudioClip m_runClip;
    public AudioClip m_screamClip;
    public AudioClip m_greetClip;

    AudioSource m_footstepsAudioSource;
    UpdateDelegate[] m_updateDelegates;

    Heart m_heartDisplay;

    float m_animSpeedMultiplier = 1f;

    private void Awake()
    {
        // Sized by the Count member so every state has a slot, indexed by its enum value.
        m_updateDelegates = new UpdateDelegate[(int)AgentState.Count];
        m_updateDelegates[(int)AgentState.Idle]                 = UpdateStateIdle;
        m_updateDelegates[(int)AgentState.Paused]               = UpdateStatePaused;
        m_updateDelegates[(int)AgentState.MoveToDestination]   = UpdateStateMoveToDestination;
        m_updateDelegates[(int)AgentState.Trading]              = UpdateStateTrading;
        m_updateDelegates[(int)AgentState.SearchForHouse]       = UpdateStateSearchForHouse;
        m_updateDelegates[(int)AgentState.TrickOrTreat]         = UpdateStateTrickOrTreat;
        m_updateDelegates[(int)AgentState.SearchForCandy]       = UpdateStateSearchForCandy;
        m_updateDelegates[(int)AgentState.CheckInventory]       = UpdateStateCheckInventory;
        m_updateDelegates[(int)AgentState.FindNearestStash]     = UpdateStateFindNearestStash;
        m_updateDelegates[(int)AgentState.MoveToStash]          = UpdateStateMoveToStash;
        m_updateDelegates[(int)AgentState.StashCandy]           = UpdateStateStashCandy;
        m_updateDelegates[(int)AgentState.Bullied]              = UpdateStateBullied;
        m_updateDelegates[(int)AgentState.Flee]                 = UpdateStateFlee;

        m_agentStateStack = new Stack<AgentState>();

        // The stack is empty here, so this sets the starting state to Idle.
        ClearState();
    }

    /// <summary>
    /// Pushes the state being left so ClearState can return to it; pushing the same state twice
    /// means it takes two pops to leave it.
    /// </summary>
    public void SetState(AgentState state)
    {
        m_agentStateStack.Push(m_agentState);
        m_agentState = state;
    }

    /// <summary>
    /// Pops the previous state, falling back to Idle once the stack is empty. ClearState followed
    /// by SetState replaces the current state and leaves the stack as it was.
    /// </summary>
    void ClearState()
    {
        if (m_agentStateStack.Count > 0)
        {
            m_agentState = m_agentStateStack.Pop();
        }
        else
        {
            m_agentState = AgentState.Idle;
        }
    }

    public void PlayGreetingClip()
    {
        AudioManager.PlayOneShot(m_audioSource, m_greetClip);
    }

    // Use this for initialization
    void Start()
    {
        // The favourite type read from this manager decides what is eaten at once, what the heart
        // shows and which material the consume display gets.
        candyManager = new CharacterCandyManager(CharacterCandyManager.CharacterType.TutorialChild);
        
        m_navMeshAgent = GetComponent<NavMeshAgent>();

        m_animator = GetComponent<Animator>();

        m_audioSource = GetComponent<AudioSource>();

        // Kept apart from m_audioSource, so that setting this clip and stopping it in FixedUpdate
        // do not touch the one-shot clips played on the main source.
        m_footstepsAudioSource = gameObject.AddComponent<AudioSource>();
        m_footstepsAudioSource.loop = true;
        m_footstepsAudioSource.spatialBlend = 1f;

        m_trackedCandy = new List<GameObject>();
        m_trackedFavouriteCandy = new List<GameObject>();
        m_housesDone = new List<int>();

        m_houseToTrickOrTreat = null;

        m_candyBagEndPoint = candyBagObject.transform.Find("CollectPoint").gameObject;

        SetEmotionalState(EmotionalState.Normal);

        // The heart is parented to the child at a fixed local offset and stays hidden until
        // OnTriggerEnter shows it.
        m_heartDisplay = Instantiate(Resources.Load<GameObject>("Prefabs/Heart")).GetComponent<Heart>();
        m_heartDisplay.transform.parent = transform;
        m_heartDisplay.transform.localPosition = new Vector3(-0.3f, 1.72f, 0f);

        var rends = m_consumeDisplay.GetComponentsInChildren<Renderer>();
        foreach (var rend in rends)
        {
            rend.material = Resources.Load<Material>("Art/Materials/Hearts/" + candyManager.Favourite.ToString());
        }

        m_consumeDisplay.SetActive(false);
    }

    void OnEnable()
    {
        // Registers under the same name as the public OnGameLevelChanged method below.
        NotificationCenter.DefaultCenter.AddObserver(this, "OnGameLevelChanged"); //register self for notifications
    }

    void OnDisable()
    {
    }

    public void OnGameLevelChanged()
    {
        // On the street the child resumes. Paused is popped and the agent is re-enabled. It is
        // sent to its flee point when bullied, or else to navDestination, and favourites gained by
        // trading are queued for eating.
        if (GameController.CurrentState == GameController.GameState.Street)
        {
            // Only pops Paused if it is on top; it is pushed once however many level changes
            // came before.
            if (m_agentState == AgentState.Paused)
            {
                ClearState();
            }

            // Both pause branches disable the agent, so it must be enabled again before
            // SetDestination and Resume are called.
            m_navMeshAgent.enabled = true;

            if (m_agentState == AgentState.Bullied && m_bulliedSafePoint != null)
            {
                m_navMeshAgent.SetDestination(m_bulliedSafePoint.transform.position);
            }
            else if (navDestination != null)
            {
                m_navMeshAgent.SetDestination(navDestination.transform.position);
            }

            m_navMeshAgent.Resume();

            ConsumeTradedCandy();

            SetEmotionalState(EmotionalState.Normal);
        }
        else if (GameController.CurrentState == GameController.GameState.Tutorial)
        {
            ConsumeTradedCandy();

            SetEmotionalState(EmotionalState.Normal);

            if (m_agentState != AgentState.Paused)
                SetState(AgentState.Paused);

            // Stop is only called while the agent is still enabled, just before it is disabled.
            if (m_navMeshAgent.enabled)
                m_navMeshAgent.Stop();

            m_navMeshAgent.enabled = false;
        }
        else
        {
            // Any other level pauses the same way, but without eating traded candy or resetting
            // the emotional state.
            if (m_agentState != AgentState.Paused)
                SetState(AgentState.Paused);

            if (m_navMeshAgent.enabled)
                m_navMeshAgent.Stop();

            m_navMeshAgent.enabled = false;
        }
    }

    void ConsumeTradedCandy()
    {
        // Moves every favourite in the bag into the eat queue: 3 favourites leave the bag at 0 and
        // raise m_eatAmount by 3.
        while (candyManager.candies[candyManager.Favourite] > 0)
        {
            m_eatAmount++;
            candyManager.candies[candyManager.Favourite]--;
        }
    }

    void Update()
    {
        if (m_updateDelegates[(int)m_agentState] != null)
        {
            m_updateDelegates[(int)m_agentState]();
        }

        // Eating and vomiting run after the state handler in every state, Paused included.
        ConsumeCandy();
        Vomit();
    }

    void UpdateStateIdle()
    {
        // Pushes Idle under MoveToDestination. Arrival clears navDestination, so popping back here
        // leaves the child idle until a new destination is set.
        if (navDestination != null)
        {
            SetState(AgentState.MoveToDestination);
            SetDestination(navDestination);
        }
    }

    void UpdateStateTrickOrTreat()
    {
        if (m_houseToTrickOrTreat != null)
        {
            // The house receives an Interact message with the child as its argument, and its ID is
            // recorded before returning to the state that pushed TrickOrTreat.
            m_houseToTrickOrTreat.SendMessage("Interact", gameObject, SendMessageOptions.DontRequireReceiver);
            m_housesDone.Add(m_houseToTrickOrTreat.GetInstanceID());
        }
        ClearState();
    }

    void UpdateStatePaused()
    {

    }
    void UpdateStateMoveToDestination()
    {
        // Candy is grabbed as soon as it is within candyPickupRange instead of waiting for full
        // arrival; clearing navDestination then ends this state in the same frame.
        if (navDestination != null && navDestination.tag == "Candy" &&
            Vector3.Distance(transform.position, navDestination.transform.position) <= candyPickupRange)
        {
            PickupCandy(navDestination);
            navDestination = null;
        }

        // Arrival allows 1.5 agent radii beyond stoppingDistance: with radius 0.5 and
        // stoppingDistance 0, the child stops once less than 0.75 remains. pathPending is tested
        // first because remainingDistance is not final while a path is still being computed.
        if ((!m_navMeshAgent.pathPending && m_navMeshAgent.remainingDistance - m_navMeshAgent.radius * 1.5f < m_navMeshAgent.stoppingDistance)
            || navDestination == null)
        {
            ClearState();
            m_navMeshAgent.Stop();
            navDestination = null;
        }
    }

    void PickupCandy(GameObject candyObj)
    {
        // A bullied child collects nothing.
        if (!m_canCollectCandy)
            return;

        DroppedCandy dc = candyObj.GetComponent<DroppedCandy>();
        if (dc != null && dc.canCollect)
        {
            // The favourite is queued for eating and flies to the head; any other type goes to the
            // bag, with FlyTo told whether AddCandy accepted it.
            if (dc.candyType == candyManager.Favourite)
            {
                m_eatAmount++;
                dc.FlyTo(headObject, true);
            }
            else
            {
                if (candyManager.AddCandy(dc.candyType))
                {
                    dc.FlyTo(m_candyBagEndPoint, true);
                }
                else
                {
                    dc.FlyTo(m_candyBagEndPoint, false);
                }
            }
        }
    }

    void UpdateStateTrading()
    {

    }

    void UpdateStateSearchForHouse()
    {
        float closestDistance = Mathf.Infinity;
        GameObject closestHouse = null;
        float farthestDistance = 0f;
        GameObject farthestHouse = null;

        // Farthest is tracked over all houses, visited or not, while closest skips visited ones.
        // When all houses are visited, the list is reset and the farthest is chosen: with visited
        // houses at 5, 8 and 12 units, the child heads to the one at 12.
        foreach (HouseController house in GameController.instance.houses)
        {
            float distance = Vector3.Distance(transform.position, house.gameObject.transform.position);
            if (distance > farthestDistance)
            {
                farthestDistance = distance;
                farthestHouse = house.gameObject;
            }

            if (m_housesDone.Contains(house.gameObject.GetInstanceID()))
                continue;

            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestHouse = house.gameObject;
            }
        }

        if (closestHouse == null)
        {
            m_housesDone.Clear();

            m_houseToTrickOrTreat = farthestHouse;
            SetDestination(farthestHouse);
        }
        else
        {
            m_houseToTrickOrTreat = closestHouse;
            SetDestination(closestHouse);
        }

        // Only the destination is set here and no MoveToDestination is pushed, so the state that
        // pushed SearchForHouse runs next while the agent walks.
        ClearState();

    }

    public void SetDestination(GameObject go)
    {
        // Changes where the agent walks, not the state; callers push MoveToDestination when they
        // need arrival handled.
        navDestination = go;
        m_navMeshAgent.SetDestination(navDestination.transform.position);
        m_navMeshAgent.Resume();
    }

    void OnTriggerEnter(Collider col)
    {
        // Only the favourite type shows the heart; DroppedCandy is read from every collider tagged
        // Candy.
        if (col.tag == "Candy" && col.GetComponent<DroppedCandy>().candyType == candyManager.Favourite)
        {
            m_heartDisplay.Show(candyManager.Favourite);
        }
    }

    void UpdateStateSearchForCandy()
    {
        // Walked backwards so that RemoveAt does not shift entries not yet checked. Destroyed
        // objects compare equal to null in Unity and are dropped along with inactive ones.
        for (int i = m_trackedCandy.Count - 1; i >= 0; i--)
        {
            if (m_trackedCandy[i] == null || !m_trackedCandy[i].activeSelf)
                m_trackedCandy.RemoveAt(i);
        }

        for (int i = m_trackedFavouriteCandy.Count - 1; i >= 0; i--)
        {
            if (m_trackedFavouriteCandy[i] == null || !m_trackedFavouriteCandy[i].activeSelf)
                m_trackedFavouriteCandy.RemoveAt(i);
        }

        // With bag space, the nearest tracked candy of any kind is chosen. With a full bag, only
        // favourites are chased, since they are eaten rather than stored. The favourite branch
        // still needs m_trackedCandy to be non-empty.
        if (m_trackedCandy.Count > 0)
        {
            if (candyManager.FreeSpace() > 0)
            {
                GameObject closestCandy = ClosestObject(m_trackedCandy);

                if (closestCandy != null)
                {
                    // Pushing after SetDestination means arrival pops back to SearchForCandy,
                    // which then picks the next candy.
                    SetDestination(closestCandy);
                    SetState(AgentState.MoveToDestination);
                    return;
                }
            }
            else if (m_trackedFavouriteCandy.Count > 0)
            {
                GameObject closestCandy = ClosestObject(m_trackedFavouriteCandy);

                if (closestCandy != null)
                {
                    SetDestination(closestCandy);
                    SetState(AgentState.MoveToDestination);
                    return;
                }
            }
        }

        ClearState();
    }

    GameObject ClosestObject(IEnumerable<GameObject> objects)
    {
        // Returns null for an empty sequence; when distances are equal, the first object wins.
        float closestDistance = Mathf.Infinity;
        GameObject closestObject = null;

        foreach (GameObject go in objects)
        {
            float distance = Vector3.Distance(transform.position, go.transform.position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestObject = go;
            }
        }

        return closestObject;
    }

    void UpdateStateCheckInventory()
    {

    }

    void UpdateStateFindNearestStash()
    {
        // Reset so StashCandy's wait starts from zero.
        m_idleAtStashTimer = 0;
        if (m_stashLocation == null)
        {
            Debug.Log(name + " is finding a place to stash candy");

            StashEntrance closestStash = null;
            StashEntrance closestAvailableStash = null;
            foreach (StashEntrance stash in GameController.instance.stashes)
            {
                // A stash this child already owns wins at once. Otherwise both the nearest stash
                // of all and the nearest unowned stash are tracked.
                if (stash.npcOwner == gameObject)
                {
                    m_stashLocation = stash;
                    break;
                }
                else
                if (closestStash == null || Vector3.Distance(transform.position, stash.transform.position) < Vector3.Distance(transform.position, closestStash.transform.position))
                    closestStash = stash;

                if (stash.npcOwner == null)
                {
                    if (closestAvailableStash == null || Vector3.Distance(transform.position, stash.transform.position) < Vector3.Distance(transform.position, closestAvailableStash.transform.position))
                        closestAvailableStash = stash;
                }
            }

            if (m_stashLocation == null)
            {
                // An unowned stash is claimed first; failing that, the nearest stash is taken over
                // by setting its owner to this child.
                if (closestAvailableStash != null)
                {
                    closestAvailableStash.npcOwner = gameObject;
                    m_stashLocation = closestAvailableStash;
                }
                else
                {
                    closestStash.npcOwner = gameObject;
                    m_stashLocation = closestStash;
                }
            }
        }

        // Pop then push replaces FindNearestStash with MoveToStash on top of the same stack.
        ClearState();
        SetState(AgentState.MoveToStash);
    }

    void UpdateStateStashCandy()
    {
        // Stashing only happens within 1.5 units of the stash. Farther away, this pushes
        // FindNearestStash, which leads to MoveToStash and then pops back here.
        if (m_stashLocation == null || Vector3.Distance(m_stashLocation.transform.position, transform.position) > 1.5f)
        {
            SetState(AgentState.FindNearestStash);
            return;
        }

        m_idleAtStashTimer += Time.deltaTime;
        if (m_idleAtStashTimer < m_idleAtStashDuration)
            return;

        Debug.Log(name + " is stashing candy!");

        // Favourites already in the stash are taken out first and queued for eating; then every
        // type in the bag is added to the stash and zeroed. A bag holding 2 of a type and a stash
        // holding 4 leaves 6 in the stash and 0 in the bag.
        if (m_stashLocation.candyManager.candies[candyManager.Favourite] > 0)
        {
            m_eatAmount += m_stashLocation.candyManager.candies[candyManager.Favourite];
            m_stashLocation.candyManager.candies[candyManager.Favourite] = 0;
        }

        for (int i = 0; i < (int)CandyType.Count; i++)
        {
            m_stashLocation.candyManager.candies[(CandyType)i] += candyManager.candies[(CandyType)i];
            candyManager.candies[(CandyType)i] = 0;
        }

        m_idleAtStashTimer = 0f;
        ClearState();
    }

    void UpdateStateMoveToStash()
    {
        // Runs again each time MoveToDestination pops back here, and this 1.5-unit check decides
        // whether to finish or to walk again.
        if (Vector3.Distance(m_stashLocation.transform.position, transform.position) <= 1.5f)
        {
            ClearState();
            return;
        }

        Debug.Log(name + " is moving to their stash!");

        SetDestination(m_stashLocation.gameObject);
        SetState(AgentState.MoveToDestination);
    }

    GameObject m_bulliedSafePoint = null;

    void Bullied()
    {
        Debug.Log(name + " was bullied by a bully! :(");

        AudioManager.PlayOneShot(m_audioSource, m_screamClip, 0.8f);

        // UpdateStateBullied never pops this state, so the child stays bullied until it
        // deactivates itself.
        SetState(AgentState.Bullied);
        m_canCollectCandy = false;
    }

    float m_bulliedTimer = 0f;

    void UpdateStateBullied()
    {
        //drop their candies
        //run away
        //head to their demise (off the map somewhere for deletion)

        if (m_bulliedTimer > 0)
        {
            // Counts down between drops. Each drop sets 0.05 s, so a bag of 6 candies empties over
            // about 0.3 s plus frame rounding.
            m_bulliedTimer -= Time.deltaTime;
            return;
        }

        if (candyManager.BagCount() > 0)
        {
            // Each pass drops one candy of the first type still held and returns, so the scan
            // restarts from type 0 after the next wait.
            for (int i = 0; i < (int)CandyType.Count; i++)
            {
                CandyType candyType = (CandyType)i;

                if (candyManager.candies[candyType] > 0)
                {
                    GameObject droppedCandy = DroppedCandy.Spawn(candyType, transform.position + Vector3.up * 0.5f).gameObject;

                    droppedCandy.GetComponentInChildren<Rigidbody>().AddRelativeForce(Vector3.up * 2f, ForceMode.VelocityChange);
                    droppedCandy.GetComponentInChildren<DroppedCandy>().Initialize(candyType);
                    // Dropped candy is always highlighted and added to GameController's tutorial
                    // list of candy for the player to collect.
                    droppedCandy.GetComponent<InteractableObject>().alwaysHighlight = true;
                    candyManager.candies[candyType]--;
                    if (!m_audioSource.isPlaying)
                        AudioManager.PlayOneShot(m_audioSource, candyDropClip, 0.5f);
                    m_bulliedTimer = 0.05f;
                    GameController.instance.m_tutorial_playerCandyToCollect.Add(droppedCandy);
                    return;
                }
            }
        }

        // The flee target is fixed once, after the bag is empty; OnGameLevelChanged reuses it to
        // resume the walk after a pause.
        if (m_bulliedSafePoint == null)
        {
            m_bulliedSafePoint = GameController.instance.m_tutorial_bullySpawnPoint;
            m_navMeshAgent.SetDestination(m_bulliedSafePoint.transform.position);
            m_navMeshAgent.Resume();
            m_navMeshAgent.speed = 3f;
            m_runAnim = true;            
        }

        // Within 0.5 units of the target, the child clears GameController's tutorial agent
        // reference and deactivates itself, which stops its updates.
        if (m_bulliedSafePoint != null && Vector3.Distance(m_bulliedSafePoint.transform.position, transform.position) <= 0.5f)
        {
            GameController.instance.m_tutorialAgent = null;
            gameObject.SetActive(false);
        }
    }

    void UpdateStateFlee()
    {

    }

    void FixedUpdate()
    {
        // The magnitude of the projection is never negative, so any motion along the forward axis
        // counts as moving, backwards included.
        float forwardSpeed = Vector3.Project(m_navMeshAgent.desiredVelocity, transform.forward).magnitude;
        // Forward is 1 when running, 0.5 when walking and 0 when still, damped over 0.1 s; inside
        // FixedUpdate, Time.deltaTime gives the fixed step.
        float v = forwardSpeed > 0 ? (m_runAnim ? 1f : 0.5f) : 0f;

        m_animator.SetFloat("Forward", v, 0.1f, Time.deltaTime);
        m_animator.SetFloat("Turn", 0, 0.1f, Time.deltaTime);
        m_animator.SetBool("Crouch", false);
        m_animator.SetBool("OnGround", true);

        bool moving = (forwardSpeed > 0);
        if (moving)
        {
            m_animator.speed = m_animSpeedMultiplier;

            // Falls back to the walk clip when no run clip is assigned.
            AudioClip footstepsClip = m_runAnim && m_runClip ? m_runClip : m_walkClip;
            m_footstepsAudioSource.clip = footstepsClip;

            if (!m_footstepsAudioSource.isPlaying)
            {
                m_footstepsAudioSource.Play();
            }
        }
        else
        {
            // When still, the animation speed returns to 1 and the looping footsteps stop.
            m_animator.speed = 1f;

            m_footstepsAudioSource.Stop();
        }
    }

    void InteractWithNearestObject()
    {
        InteractableObject obj = GetNearestInteractableObject();

        if (obj != null)
        {
            obj.SendMessage("Interact", gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    void Interact(GameObject obj)
    {
        // Interaction from the player starts a trade by sending EnterTrade back with this child as
        // the argument.
        if (obj.tag == "Player")
        {
            obj.SendMessage("EnterTrade", gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    InteractableObject GetNearestInteractableObject()
    {
        Collider[] cols = Physics.OverlapSphere(transform.position, interactableDistance);

        List<InteractableObject> interactables = new List<InteractableObject>();
        foreach (Collider col in cols)
        {
            InteractableObject interactable = col.GetComponent<InteractableObject>();
            if (interactable == null)
                continue;

            interactables.Add(interactable);
        }

        if (interactables.Count == 0)
            return null;

        InteractableObject closestObject = null;
        float closestDistance = Mathf.Infinity;
        // Types are tried in interactablePriority order, and the first type with any object in
        // range wins. With the default order, a door at 1.9 units beats a stash at 0.1.
        foreach (InteractableObjectType priority in interactablePriority)
        {
            foreach (InteractableObject obj in interactables)
            {
                if (obj.interactableType != priority)
                    continue;

                float distance = Vector3.Distance(obj.transform.position, transform.position);

                if (closestObject == null || distance < closestDistance)
                {
                    closestObject = obj;
                    closestDistance = distance;
                }
            }

            if (closestObject != null)
                break; //highest priority (for loop of priority) found, exit loop and return
        }

        return closestObject;
    }

    public enum SugarState
    {
        Normal,
        Rush,
        Crash,
        Recovery,
        Count
    }

    public SugarState SugarLevelState
    {
        get
        {
            // Crash needs the level to equal the crash value exactly, which only ConsumeCandy
            // sets; any recovery step above it reads as Recovery. So -10 is Crash, -9.9 is
            // Recovery, 0 to just under 10 is Normal, and 10 up is Rush.
            if (m_sugarLevel == m_sugarCrashLevel)
                return SugarState.Crash;
            else if (m_sugarLevel < 0f)
                return SugarState.Recovery;
            else if (m_sugarLevel < m_sugarRushLevel)
                return SugarState.Normal;
            else
                return SugarState.Rush;
        }
    }

    void Vomit()
    {
        if (!m_vomit)
            return;

        // Stops the vomit particles vomitDuration seconds after ConsumeCandy started them.
        m_vomitTimer += Time.deltaTime;
        if (m_vomitTimer >= vomitDuration)
        {
            m_vomitTimer = 0f;
            m_vomit = false;
            vomitObject.GetComponent<ParticleSystem>().Stop();
        }
    }

    void ConsumeCandy()
    {
        m_consumeTimer += Time.deltaTime;

        m_consumeDisplay.SetActive(m_eatAmount > 0);

        // The state before this frame's changes, compared at the end to detect entering Crash.
        SugarState cachedState = SugarLevelState;

        if (SugarLevelState == SugarState.Recovery || SugarLevelState == SugarState.Crash)
        {
            // Recovery climbs by sugarCrashRecoverySpeed per second and is capped at 0; with the
            // default 0.2, a crash at -10 takes 50 s to get back to Normal.
            m_sugarLevel += Time.deltaTime * sugarCrashRecoverySpeed;
            if (m_sugarLevel > 0)
                m_sugarLevel = 0;
        }

        if (m_consumeTimer >= consumeCooldown)
        {
            m_consumeTimer = 0f;

            if (m_eatAmount > 0)
            {
                m_eatAmount--;

                AudioManager.PlayOneShot(m_audioSource, consumeCandyClip);

                // Eating below zero resets the level to the crash value instead of adding sugar,
                // so eating during Recovery re-enters Crash and vomits again.
                if (m_sugarLevel < 0)
                {
                    m_sugarLevel = m_sugarCrashLevel;
                }
                else
                {
                    m_sugarLevel += candySugarAmount;

                    if (m_sugarLevel >= m_sugarRushToCrash)
                    {
                        m_sugarLevel = m_sugarCrashLevel;
                    }
                }
            }
        }

        if (SugarLevelState != cachedState && SugarLevelState == SugarState.Crash) //on enter crash state, vomit
        {
            m_vomit = true;
            m_vomitTimer = 0;
            vomitObject.GetComponent<ParticleSystem>().Play();
            AudioManager.PlayOneShot(m_audioSource, vomitClip);
        }

        if (SugarLevelState == SugarState.Recovery)//lerp between crash and normal during the recovery state
        {
            // Recovery lerps from crash speed to normal speed: at -5 the factor is 1 - (-5 / -10)
            // = 0.5, halfway between the two.
            m_moveSpeed = crashMoveSpeed + (normalMoveSpeed - crashMoveSpeed) * (1f - m_sugarLevel / m_sugarCrashLevel);
        }
        else if (SugarLevelState == SugarState.Normal) // lerp between normal and rush during the normal state
        {
            // Normal lerps toward rush speed: at sugar 5 of 10, the speed is halfway from normal
            // to rush.
            m_moveSpeed = normalMoveSpeed + (rushMoveSpeed - normalMoveSpeed) * (m_sugarLevel / m_sugarRushLevel);
        }
        else if (SugarLevelState == SugarState.Rush) //constant rush speed during rush
        {
            m_moveSpeed = rushMoveSpeed;
        }

        if (m_agentState == AgentState.Bullied)
        {
            // Bullied overrides the sugar-based speed with a fixed running speed of 3.
            m_navMeshAgent.speed = 3f;
            m_runAnim = true;
        }
        else
        {
            m_navMeshAgent.speed = m_moveSpeed;
            m_runAnim = SugarLevelState == SugarState.Rush;
        }
    }
}
