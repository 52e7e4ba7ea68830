/*
 * Drives a non-player child through a stack-based state machine: each AgentState has an update
 * method stored in an array indexed by the enum, and Update runs the current one every frame
 * before handling candy eating and vomiting. SetState pushes the current state before switching
 * and ClearState pops back, so a burst of pushes lays out a plan that then runs in reverse order.
 * A static list of every controller acts as a pool: each agent deactivates itself at the end of
 * Start, and Spawn reactivates the first inactive one. Eaten candy raises a sugar level that sets
 * the nav speed, the run animation and vomiting. Level-change notifications push Paused and stop
 * the NavMeshAgent away from the street, then pop and resume it on return.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Start needs a NavMeshAgent, Animator and AudioSource on the same object, and FixedUpdate reads
/// the NavMeshAgent every physics step.
/// </summary>
public class ChildAgentController : ChildAgentBase {
    /// <summary>
    /// Each value indexes m_updateDelegates, and Count sizes that array. A new state must go before
    /// Count and get a delegate in Awake, or Update silently skips it because the slot is null.
    /// </summary>
    public enum AgentState {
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
        Bullied,		// The child has been bullied, but waits around for the bullies to leave before picking up the wasted candy
        Flee,			// The child flees from the bullies

        Count
    };
    /// <summary>
    /// Created by the first Awake and set back to null when the last agent is destroyed. Spawn
    /// iterates it without a null check, so Spawn needs at least one agent to have woken.
    /// </summary>
    private static List<ChildAgentController> s_agentControllers;
    private static int s_inactiveAgents;

    private delegate void UpdateDelegate();

    /// <summary>
    /// Holds the states to return to. ClearState pops from it and falls back to Idle when it is
    /// empty.
    /// </summary>
    private Stack<AgentState> m_agentStateStack;
    [HeaderAttribute("State Machine")]
    public AgentState m_agentState;
    /// <summary>
    /// interactablePriority sets the order in which GetNearestInteractableObject tries types, so
    /// any door in range beats a closer stash location.
    /// </summary>
    [HeaderAttribute("Interact")]
    public InteractableObjectType[] interactablePriority = new InteractableObjectType[] {
        InteractableObjectType.Door, InteractableObjectType.StashLocation
    };
    public float m_interactableRange = 2.0f;	// The distance between the agent and an object before the agent will try to interact with it
    public float m_candyPickupRange = 1.0f;		// The distance between the agent and candy before it will collect the candy
    /// <summary>
    /// Seconds UpdateStateStashCandy waits within range of the stash before moving candy into it.
    /// </summary>
    public float m_idleAtStashDuration = 5.0f;
    /// <summary>
    /// Cleared by Bullied() and set again when the bullied state ends. While false, OnTriggerEnter
    /// stops tracking candy, and OnCollisionEnter and PickupCandy stop collecting it.
    /// </summary>
    private bool m_canCollectCandy = true;

    [HeaderAttribute("Movement")]
    public float normalMoveSpeed;
    public float crashMoveSpeed;
    public float rushMoveSpeed;
    /// <summary>
    /// Recomputed every frame in ConsumeCandy and copied to the NavMeshAgent unless the agent is
    /// being bullied.
    /// </summary>
    private float m_moveSpeed;

    [HeaderAttribute("Candy Consumption")]
    public float consumeCooldown = 1.0f;
    /// <summary>
    /// Sugar units added per second while the level is below zero. From -10 at 0.2 per second,
    /// recovery to zero takes 50 seconds.
    /// </summary>
    public float sugarCrashRecoverySpeed = 0.2f;
    /// <summary>
    /// Added per candy eaten while sugar is zero or more. Starting from 0, 14 candies give 10.5,
    /// which reaches Rush. 20 candies give exactly 15.0, which hits m_sugarRushToCrash and drops
    /// the level to the crash value.
    /// </summary>
    public float candySugarAmount = 0.75f;
    /// <summary>
    /// Stays between the crash level and just under m_sugarRushToCrash, because reaching that
    /// threshold resets it to the crash level.
    /// </summary>
    public float m_sugarLevel;
    /// <summary>
    /// Shown while m_eatAmount is above zero. Start gives its renderers the material named after
    /// the favourite candy.
    /// </summary>
    public GameObject m_consumeDisplay;
    public float vomitDuration = 3.0f;
    /// <summary>
    /// SugarLevelState reports Crash only when m_sugarLevel equals m_sugarCrashLevel exactly. That
    /// holds only right after assignment, since the first recovery increment turns it into
    /// Recovery.
    /// </summary>
    private float m_sugarRushLevel = 10.0f;
    private float m_sugarCrashLevel = -10.0f;
    private float m_sugarRushToCrash = 15.0f;
    private float m_consumeTimer;
    /// <summary>
    /// Chooses the run blend value and the run footsteps clip in FixedUpdate.
    /// </summary>
    private bool m_runAnim;
    private float m_vomitTimer;
    private bool m_vomit;
    private float m_animSpeedMultiplier = 1.0f;
    /// <summary>
    /// Not stored anywhere: SugarLevelState derives it from m_sugarLevel each time it is read.
    /// </summary>
    public enum SugarState {
        Normal,
        Rush,
        Crash,
        Recovery,

        Count
    }

    [HeaderAttribute("Navigation")]
    public GameObject navDestination;

    [HeaderAttribute("Model Points / Anchors")]
    public GameObject candyBagObject;
    private GameObject m_candyBagEndPoint;
    /// <summary>
    /// Favourite candy flies here, because it is eaten rather than bagged.
    /// </summary>
    public GameObject headObject;
    public GameObject vomitObject;
    /// <summary>
    /// Queue of candies waiting to be eaten. ConsumeCandy removes one per consumeCooldown.
    /// </summary>
    private int m_eatAmount;

    [HeaderAttribute("Audio Hooks")]
    public AudioClip m_consumeCandyClip;
    public AudioClip m_vomitClip;
    public AudioClip m_candyDropClip;
    public AudioClip m_walkClip;
    public AudioClip m_runClip;
    /// <summary>
    /// Bullied() plays one at random. An empty array yields a null clip.
    /// </summary>
    public AudioClip[] m_screamClips;

    /// <summary>
    /// Added in Start as a separate, looping, fully 3D source, so footsteps do not interrupt
    /// one-shots played on m_audioSource.
    /// </summary>
    private AudioSource m_footstepsAudioSource;
    /// <summary>
    /// Kept once found. UpdateStateFindNearestStash only searches while this is null.
    /// </summary>
    private StashEntrance m_stashLocation;
    private float m_idleAtStashTimer;
    /// <summary>
    /// Counts down in UpdateStateBullied: 0.25 s between dropped candies, then 15 s while heading
    /// to the safe point.
    /// </summary>
    private float m_bulliedTimer;
    /// <summary>
    /// Furthest house chosen while bullied. OnGameLevelChanged also uses it to resume the route
    /// after trading.
    /// </summary>
    private GameObject m_bulliedSafePoint;

    private UnityEngine.NavMeshAgent m_navMeshAgent;
    private Animator m_animator;
    private AudioSource m_audioSource;

    /// <summary>
    /// Filled by OnTriggerEnter. Favourite candy goes into both lists. UpdateStateSearchForCandy
    /// prunes destroyed or inactive entries before using them.
    /// </summary>
    private List<GameObject> m_trackedCandy;
    private List<GameObject> m_trackedFavouriteCandy;

    /// <summary>
    /// Instance IDs of houses already visited. Cleared once every house has been visited.
    /// </summary>
    private List<int> m_housesDone;
    private GameObject m_houseToTrickOrTreat;

    private UpdateDelegate[] m_updateDelegates;

    private Heart m_heartDisplay;
    /// <summary>
    /// Grows while Idle. ClearState resets it only when the state actually changes into Idle.
    /// </summary>
    private float m_idleTimer;

    /// <summary>
    /// Reuses the first inactive pooled agent in list order and returns null when all agents are
    /// active. The emotional state is set before activation, so OnEnable and Update already see
    /// Normal.
    /// </summary>
    public static ChildAgentController Spawn(GameObject spawnPoint) {
        foreach (ChildAgentController controller in s_agentControllers) {
            if (!controller.gameObject.activeSelf) {
                // Place at spawn point
                controller.transform.position = spawnPoint.transform.position;
                controller.transform.eulerAngles = spawnPoint.transform.eulerAngles;

                // Set initial emotional state
                controller.SetEmotionalState(ChildAgentBase.EmotionalState.Normal);

                // Activate agent
                controller.gameObject.SetActive(true);
                s_inactiveAgents--;

                return controller;
            }
        }

        return null;
    }

    /// <summary>
    /// Counts by activeSelf rather than keeping a tally. Returns 0 before any agent has woken or
    /// after all have been destroyed.
    /// </summary>
    public static int InactiveAgents() {
        if (s_agentControllers == null) {
            return 0;
        }

        int result = 0;
        foreach (ChildAgentController controller in s_agentControllers) {
            if (!controller.gameObject.activeSelf) {
                result++;
            }
        }
        return result;
    }

    void Awake() {
        if (s_agentControllers == null) {
            s_agentControllers = new List<ChildAgentController>();
            s_inactiveAgents = 0;
        }

        s_agentControllers.Add(this);

        // The array is sized by AgentState.Count, and every state up to Count gets a delegate
        // below.
        m_updateDelegates = new UpdateDelegate[(int)AgentState.Count];
        m_updateDelegates[(int)AgentState.Idle] = UpdateStateIdle;
        m_updateDelegates[(int)AgentState.Paused] = UpdateStatePaused;
        m_updateDelegates[(int)AgentState.MoveToDestination] = UpdateStateMoveToDestination;
        m_updateDelegates[(int)AgentState.Trading] = UpdateStateTrading;
        m_updateDelegates[(int)AgentState.SearchForHouse] = UpdateStateSearchForHouse;
        m_updateDelegates[(int)AgentState.TrickOrTreat] = UpdateStateTrickOrTreat;
        m_updateDelegates[(int)AgentState.SearchForCandy] = UpdateStateSearchForCandy;
        m_updateDelegates[(int)AgentState.CheckInventory] = UpdateStateCheckInventory;
        m_updateDelegates[(int)AgentState.FindNearestStash] = UpdateStateFindNearestStash;
        m_updateDelegates[(int)AgentState.MoveToStash] = UpdateStateMoveToStash;
        m_updateDelegates[(int)AgentState.StashCandy] = UpdateStateStashCandy;
        m_updateDelegates[(int)AgentState.Bullied] = UpdateStateBullied;
        m_updateDelegates[(int)AgentState.Flee] = UpdateStateFlee;

        m_agentStateStack = new Stack<AgentState>();
        // The stack has just been created and is empty, so this forces Idle whatever value was
        // serialized into m_agentState.
        ClearState();
    }

    /// <summary>
    /// Nulls the list when the last agent goes, so the next Awake builds a fresh one.
    /// </summary>
    void OnDestroy() {
        s_agentControllers.Remove(this);
        if (s_agentControllers.Count == 0) {
            s_agentControllers = null;
        }
    }

    /// <summary>
    /// Pushes the current state so that a later ClearState returns to it. A state that calls this
    /// and returns is resumed once the pushed state pops itself.
    /// </summary>
    private void SetState(AgentState state) {
        m_agentStateStack.Push(m_agentState);
        m_agentState = state;
    }

    /// <summary>
    /// If the stack is empty it falls back to Idle. The idle timer restarts only on a real
    /// transition into Idle, so Idle waits its full 2.5 s again after each finished plan.
    /// </summary>
    private void ClearState() {
        AgentState oldState = m_agentState;
        if (m_agentStateStack.Count > 0) {
            m_agentState = m_agentStateStack.Pop();
        }
        else {
            m_agentState = AgentState.Idle;
        }

        if ((oldState != m_agentState) && (m_agentState == AgentState.Idle)) {
            m_idleTimer = 0.0f;
        }
    }

    // Use this for initialization
    void Start() {
        candyManager = new CharacterCandyManager(CharacterCandyManager.CharacterType.RegularNPC);
        m_navMeshAgent = GetComponent<UnityEngine.NavMeshAgent>();
        m_animator = GetComponent<Animator>();
        m_audioSource = GetComponent<AudioSource>();

        // A second AudioSource is used so that looping footsteps do not cut off scream, eat or
        // drop sounds on m_audioSource.
        m_footstepsAudioSource = gameObject.AddComponent<AudioSource>();
        m_footstepsAudioSource.loop = true;
        m_footstepsAudioSource.spatialBlend = 1.0f;

        m_trackedCandy = new List<GameObject>();
        m_trackedFavouriteCandy = new List<GameObject>();
        m_housesDone = new List<int>();

        m_houseToTrickOrTreat = null;

        m_candyBagEndPoint = candyBagObject.transform.Find("CollectPoint").gameObject;

        SetEmotionalState(ChildAgentBase.EmotionalState.Normal);

        // Create heart display
        GameObject heartObj = Instantiate(Resources.Load<GameObject>("Prefabs/Heart"));
        m_heartDisplay = heartObj.GetComponent<Heart>();
        m_heartDisplay.transform.parent = transform;
        m_heartDisplay.transform.localPosition = new Vector3(-0.3f, 1.72f, 0.0f);

        // Override consume display materials
        Renderer[] renderers = m_consumeDisplay.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            // Each renderer gets the material named after the favourite CandyType.
            renderer.material = Resources.Load<Material>("Art/Materials/Hearts/" + candyManager.Favourite.ToString());
        }
        m_consumeDisplay.SetActive(false);

		// After Start() this object should not be active
        gameObject.SetActive(false);
        s_inactiveAgents++;
    }

    /// <summary>
    /// Subscribes to level-change notifications, which arrive at OnGameLevelChanged.
    /// </summary>
    void OnEnable() {
        NotificationCenter.DefaultCenter.AddObserver(this, "OnGameLevelChanged");
    }

    void OnDisable() {
        s_inactiveAgents--;
    }

    /// <summary>
    /// Back on the street it pops Paused, re-enables the agent, re-sends its target, queues
    /// favourites gained while trading and resets emotion. On any other level it pushes Paused and
    /// stops the NavMeshAgent.
    /// </summary>
    public void OnGameLevelChanged() {
        if (GameController.CurrentState == GameController.GameState.Street) {
            if (m_agentState == AgentState.Paused) {
                // We finished trading
                ClearState();
            }

            // The NavMeshAgent has to be enabled again before SetDestination and Resume can act on
            // it.
            m_navMeshAgent.enabled = true;

            // Set our destination back to where we were going before
            if (m_agentState == AgentState.Bullied && m_bulliedSafePoint != null) {
                m_navMeshAgent.SetDestination(m_bulliedSafePoint.transform.position);
            }
            else if (navDestination != null) {
                m_navMeshAgent.SetDestination(navDestination.transform.position);
            }
            m_navMeshAgent.Resume();

            // Eat previously traded candy
            ConsumeTradedCandy();

            SetEmotionalState(ChildAgentBase.EmotionalState.Normal);
        }
        else {
            // This guard keeps a single Paused entry, so one ClearState on return is enough even
            // after repeated notifications.
            if (m_agentState != AgentState.Paused) {
                SetState(ChildAgentController.AgentState.Paused);
            }
            m_navMeshAgent.Stop();
            m_navMeshAgent.enabled = false;
        }
    }

    /// <summary>
    /// Moves the favourite count one by one into the eat queue. For example, 3 favourites give
    /// m_eatAmount += 3 and a count of 0.
    /// </summary>
    private void ConsumeTradedCandy() {
        while (candyManager.candies[candyManager.Favourite] > 0) {
            m_eatAmount++;
            candyManager.candies[candyManager.Favourite]--;
        }
    }

    // Update is called once per frame
    void Update() {
        if (m_updateDelegates[(int)m_agentState] != null) {
            m_updateDelegates[(int)m_agentState]();
        }

        ConsumeCandy();
        Vomit();
    }

    /// <summary>
    /// A pending destination always takes priority. After 2.5 s of idling, a full bag starts the
    /// stash plan and anything else starts the trick-or-treat plan.
    /// </summary>
    private void UpdateStateIdle() {
        m_idleTimer += Time.deltaTime;

        if (navDestination != null) {
            SetState(AgentState.MoveToDestination);
            SetDestination(navDestination);
            return;
        }

        if (m_idleTimer > 2.5f) {
            if (candyManager.FreeSpace() == 0) {
                // With no stash in range, StashCandy pushes FindNearestStash. That state swaps
                // itself for MoveToStash, which pushes MoveToDestination. Arrival then pops back
                // through MoveToStash to StashCandy, and after the transfer to Idle.
                SetState(AgentState.StashCandy);
            }
            else {
                // Start trick or treating immediately
                SetState(AgentState.SearchForCandy);
                SetState(AgentState.TrickOrTreat);
                SetState(AgentState.MoveToDestination);
                SetState(AgentState.SearchForHouse);
                SetState(AgentState.SearchForCandy);
            }
        }
    }

    /// <summary>
    /// The house receives Interact with this agent, and RequireReceiver logs an error if it has no
    /// handler. Recording the ID makes SearchForHouse skip this house next time. The state pops
    /// even when no house was chosen.
    /// </summary>
    private void UpdateStateTrickOrTreat() {
        if (m_houseToTrickOrTreat != null) {
            m_houseToTrickOrTreat.SendMessage("Interact", gameObject, SendMessageOptions.RequireReceiver);
            m_housesDone.Add(m_houseToTrickOrTreat.GetInstanceID());
        }
        ClearState();
    }

    /// <summary>
    /// Does nothing; OnGameLevelChanged has already stopped and disabled the NavMeshAgent.
    /// </summary>
    private void UpdateStatePaused() {
    }

    private void UpdateStateMoveToDestination() {
        // Did we just run over some yummy candy on our way?
        if (navDestination != null && navDestination.tag == "Candy" && Vector3.Distance(transform.position, navDestination.transform.position) <= m_candyPickupRange) {
            PickupCandy(navDestination);
            navDestination = null;
        }

        // Have we finished moving to our destination?
        if ((!m_navMeshAgent.pathPending && m_navMeshAgent.remainingDistance - m_navMeshAgent.radius * 1.5f < m_navMeshAgent.stoppingDistance) || navDestination == null) {
            ClearState();

            m_navMeshAgent.Stop();
            navDestination = null;
        }
    }

    /// <summary>
    /// Favourite candy goes to the eat queue and flies to the head. Other candy flies to the bag,
    /// passing AddCandy's result as FlyTo's flag, so a candy that does not fit still flies with
    /// false.
    /// </summary>
    private void PickupCandy(GameObject candyObj) {
        // Only allow candy to be collected if we've not been bullied
        if (!m_canCollectCandy) {
            return;
        }

        DroppedCandy candy = candyObj.GetComponent<DroppedCandy>();
        if (candy != null && candy.canCollect) {
            // Pickup the candy
            if (candy.candyType == candyManager.Favourite) {
                // Eat the best candy
                m_eatAmount++;
                candy.FlyTo(headObject, true);
            }
            else if (candyManager.AddCandy(candy.candyType)) {
                candy.FlyTo(m_candyBagEndPoint, true);
            }
            else {
                candy.FlyTo(m_candyBagEndPoint, false);
            }
        }
    }

    private void UpdateStateTrading() {
        // We do nothing
    }

    /// <summary>
    /// The furthest house is taken over all houses, the closest only over unvisited ones. For
    /// example, with A at 5 (done), B at 12 and C at 20, it picks B. If all are done, the list is
    /// cleared and the agent heads to the furthest house.
    /// </summary>
    private void UpdateStateSearchForHouse() {
        // Find best house to trick or treat from:
        // the closest House that we haven't already been to,
        // otherwise, we will just head off to the furthest House away

        float minDist = float.PositiveInfinity;
        GameObject closestHouse = null;

        float maxDist = 0.0f;
        GameObject furthestHouse = null;

        foreach (HouseController house in GameController.instance.houses) {
            float dist = Vector3.Distance(transform.position, house.gameObject.transform.position);

            // This is checked before the visited-house skip, so the fallback can be a house that
            // was already visited.
            if (dist > maxDist) {
                maxDist = dist;
                furthestHouse = house.gameObject;
            }

            if (m_housesDone.Contains(house.gameObject.GetInstanceID())) {
                continue;
            }

            if (dist < minDist) {
                minDist = dist;
                closestHouse = house.gameObject;
            }
        }

        if (closestHouse == null) {
            // No houses left, clear the list of houses done
            m_housesDone.Clear();

            m_houseToTrickOrTreat = furthestHouse;
            SetDestination(furthestHouse);
        }
        else {
            m_houseToTrickOrTreat = closestHouse;
            SetDestination(closestHouse);
        }
        // Pops to the state underneath, which is MoveToDestination in Idle's plan.
        ClearState();
    }

    /// <summary>
    /// Sends the target's position as it is now, so a moving target is not followed. Resume undoes
    /// any earlier Stop.
    /// </summary>
    private void SetDestination(GameObject go) {
        navDestination = go;
        m_navMeshAgent.SetDestination(navDestination.transform.position);
        m_navMeshAgent.Resume();
    }

    /// <summary>
    /// Only candy entering the trigger while collection is allowed gets tracked. Favourites also
    /// show the heart and go into the favourite list.
    /// </summary>
    void OnTriggerEnter(Collider col) {
        if (col.tag == "Candy") {
            // Only track candy if we can collect it
            if (!m_canCollectCandy) {
                return;
            }

            m_trackedCandy.Add(col.gameObject);
            if (col.GetComponent<DroppedCandy>().candyType == candyManager.Favourite) {
                m_heartDisplay.Show(candyManager.Favourite);
                m_trackedFavouriteCandy.Add(col.gameObject);
            }
        }
    }

    private void UpdateStateSearchForCandy() {
        // Get closest pickupable candy
        for (int i = m_trackedCandy.Count - 1; i >= 0; --i) {
            if (m_trackedCandy[i] == null || !m_trackedCandy[i].activeSelf) {
                m_trackedCandy.RemoveAt(i);
            }
        }
        for (int i = m_trackedFavouriteCandy.Count - 1; i >= 0; --i) {
            if (m_trackedFavouriteCandy[i] == null || !m_trackedFavouriteCandy[i].activeSelf) {
                m_trackedFavouriteCandy.RemoveAt(i);
            }
        }

        if (m_trackedCandy.Count > 0) {
            // Favourites are eaten rather than bagged, so a full bag narrows the search to
            // favourites only.
            if (candyManager.FreeSpace() > 0) {
                // Get closest candy from all tracked
                GameObject closestCandy = ClosestObject(m_trackedCandy);
                if (closestCandy != null) {
                    // Found closest candy that we can pickup
                    SetDestination(closestCandy);
                    // This pushes SearchForCandy below the move, so after each pickup the search
                    // runs again until nothing qualifies.
                    SetState(AgentState.MoveToDestination);
                    return;
                }
            }
            else {
                // Get closest candy from just our favourites
                if (m_trackedFavouriteCandy.Count > 0) {
                    GameObject favouriteCandy = ClosestObject(m_trackedFavouriteCandy);
                    if (favouriteCandy != null) {
                        // Found closest favourite candy
                        SetDestination(favouriteCandy);
                        SetState(AgentState.MoveToDestination);
                        return;
                    }
                }
            }
        }
        // Nothing left to collect, so it pops to the next step of the plan.
        ClearState();
    }

    /// <summary>
    /// Linear scan that returns null for an empty sequence and keeps the first object on equal
    /// distances.
    /// </summary>
    private GameObject ClosestObject(IEnumerable<GameObject> objects) {
        float minDist = float.PositiveInfinity;
        GameObject closestTrackedCandy = null;
        foreach (GameObject go in objects) {
            float dist = Vector3.Distance(transform.position, go.transform.position);
            if (dist < minDist) {
                minDist = dist;
                closestTrackedCandy = go;
            }
        }

        return closestTrackedCandy;
    }

    private void UpdateStateCheckInventory() {
    }

    /// <summary>
    /// Precedence is the stash this agent already owns, then the closest unowned stash, then the
    /// closest stash of all, taking it over. ClearState followed by SetState replaces this state
    /// with MoveToStash in the same stack slot.
    /// </summary>
    private void UpdateStateFindNearestStash() {
        m_idleAtStashTimer = 0.0f;

        // Only find a stash if we don't have one assigned
        if (m_stashLocation == null) {
            Debug.Log(name + " is finding a place to stash candy");

            StashEntrance closestStash = null;
            StashEntrance closestOwnlessStash = null;
            foreach (StashEntrance stash in GameController.instance.stashes) {
                // Breaks on the first owned stash, so the closest-stash candidates found so far
                // are ignored.
                if (stash.npcOwner == gameObject) {
                    m_stashLocation = stash;
                    break;
                }

                if (closestStash == null || Vector3.Distance(transform.position, stash.transform.position) < Vector3.Distance(transform.position, closestStash.transform.position)) {
                    closestStash = stash;
                }

                if (stash.npcOwner == null) {
                    if (closestOwnlessStash == null || Vector3.Distance(transform.position, stash.transform.position) < Vector3.Distance(transform.position, closestOwnlessStash.transform.position)) {
                        closestOwnlessStash = stash;
                    }
                }
            }

            if (m_stashLocation == null) {
                // We don't have a stash, do we have a friend's stash nearby to use?
                if (closestOwnlessStash != null) {
                    // We didn't find our stash, then try to use an ownless stash
                    closestOwnlessStash.npcOwner = gameObject;
                    m_stashLocation = closestOwnlessStash;
                }
                else {
                    // We didn't find an ownless stash nearby, use a friend's stash
                    closestStash.npcOwner = gameObject;
                    m_stashLocation = closestStash;
                }
            }
        }
        ClearState();
        SetState(AgentState.MoveToStash);
    }

    /// <summary>
    /// Requires being within 1.5 of the stash, and the wait only counts frames spent in range.
    /// Favourites already in the stash are moved into the eat queue before the transfer, so
    /// favourites handed over now stay in the stash.
    /// </summary>
    private void UpdateStateStashCandy() {
        // If our stash went away, go find another spot
        if (m_stashLocation == null || Vector3.Distance(m_stashLocation.transform.position, transform.position) > 1.5f) {
            SetState(AgentState.FindNearestStash);
            return;
        }

        // Otherwise, idle at the stash for a bit before stashing candy (to allow all to arrive so they can all be stolen)
        m_idleAtStashTimer += Time.deltaTime;
        if (m_idleAtStashTimer < m_idleAtStashDuration) {
            return;
        }

        Debug.Log(name + " is stashing candy!");

        // If we have favourite candy, eat it all
        if (m_stashLocation.candyManager.candies[candyManager.Favourite] > 0) {
            // Eat all of the candy
            m_eatAmount += m_stashLocation.candyManager.candies[candyManager.Favourite];
            m_stashLocation.candyManager.candies[candyManager.Favourite] = 0;
        }

        // Walks every candy type by casting 0 to Count-1, emptying the bag into the stash.
        for (int i = 0; i < (int)CandyType.Count; ++i) {
            m_stashLocation.candyManager.candies[(CandyType)i] += candyManager.candies[(CandyType)i];
            candyManager.candies[(CandyType)i] = 0;
        }

        m_idleAtStashTimer = 0.0f;
        ClearState();
    }

    /// <summary>
    /// Depends on m_stashLocation having been set by FindNearestStash. Once within 1.5 it pops to
    /// StashCandy. Otherwise it pushes a move and re-checks the distance after arrival.
    /// </summary>
    private void UpdateStateMoveToStash() {
        // Check if we've arrived at our destination
        if (Vector3.Distance(m_stashLocation.transform.position, transform.position) <= 1.5f) {
            ClearState();
            return;
        }

        // Move to the stash
        Debug.Log(name + " is moving to their stash!");
        SetDestination(m_stashLocation.gameObject);
        SetState(AgentState.MoveToDestination);
    }

    /// <summary>
    /// Pushes Bullied on top of the current plan and stops candy collection. m_bulliedTimer is not
    /// set here, so from 0 (or below, after a previous bullying) dropping starts on the next frame.
    /// </summary>
    private void Bullied() {
        Debug.Log(name + " was bullied by a bully! :(");
        AudioManager.PlayOneShot(m_audioSource, GetRandomScreamClip(), 0.8f);
        SetState(AgentState.Bullied);
        m_canCollectCandy = false;
    }

    /// <summary>
    /// Random.Range with ints excludes the maximum, so any index in the array can be chosen.
    /// </summary>
    private AudioClip GetRandomScreamClip() {
        if (m_screamClips.Length == 0) {
            return null;
        }
        return m_screamClips[Random.Range(0, m_screamClips.Length)];
    }

    /// <summary>
    /// Runs in phases: drop one candy every 0.25 s until the bag is empty, then pick the furthest
    /// house, run there and count 15 s, then pop and allow collecting again. For example, 3 bagged
    /// candies take about 0.75 s to drop, then 15 s of fleeing.
    /// </summary>
    private void UpdateStateBullied() {
        // Wait around where we are for a bit for the bullies to calm down
        if (m_bulliedTimer > 0) {
            m_bulliedTimer -= Time.deltaTime;
            return;
        }

        // If we have any candy left after waiting, drop candy on the ground until we have nothing left
        if (candyManager.BagCount() > 0) {
            for (int i = 0; i < (int)CandyType.Count; ++i) {
                CandyType type = (CandyType)i;
                if (candyManager.candies[type] > 0) {
                    // Spawns each candy half a unit up with an upward impulse so it pops out of
                    // the bag.
                    GameObject candy = DroppedCandy.Spawn(type, transform.position + Vector3.up * 0.5f).gameObject;
                    candy.GetComponentInChildren<Rigidbody>().AddRelativeForce(Vector3.up * 5.0f, ForceMode.Impulse);
                    candy.GetComponentInChildren<DroppedCandy>().Initialize(type);
                    candyManager.candies[type]--;

                    // Play sound effect
                    if (!m_audioSource.isPlaying) {
                        AudioManager.PlayOneShot(m_audioSource, m_candyDropClip, 0.5f);
                    }

                    m_bulliedTimer = 0.25f;
                    return;
                }
            }
        }

        if (m_bulliedSafePoint == null) {
            // Go somewhere safe - a house
            m_bulliedTimer = 15.0f;
            foreach (HouseController house in GameController.instance.houses) {
                // This picks the furthest house, to get away from the bullies.
                if (m_bulliedSafePoint == null || (Vector3.Distance(house.transform.position, transform.position) > Vector3.Distance(m_bulliedSafePoint.transform.position, transform.position))) {
                    m_bulliedSafePoint = house.gameObject;
                }
            }
            m_navMeshAgent.SetDestination(m_bulliedSafePoint.transform.position);
            m_navMeshAgent.Resume();
            // ConsumeCandy also forces this speed and the run animation every frame while Bullied.
            m_navMeshAgent.speed = 3.0f;
            m_runAnim = true;
        }

        if (m_bulliedSafePoint && m_bulliedTimer <= 0.0f) {
            ClearState();
            m_bulliedSafePoint = null;
            m_canCollectCandy = true;
        }
    }

    private void UpdateStateFlee() {
    }

    void FixedUpdate() {
        // The projection's magnitude is never negative, so any desired velocity that is not
        // perpendicular to forward counts as moving.
        float fwd = Vector3.Project(m_navMeshAgent.desiredVelocity, transform.forward).magnitude;


        if (fwd > 0.0f) {
            // Damped blend toward 1 when running or 0.5 when walking, over 0.1 s.
            m_animator.SetFloat("Forward", m_runAnim ? 1.0f : 0.5f, 0.1f, Time.deltaTime);
        }
        else {
            m_animator.SetFloat("Forward", 0.0f, 0.1f, Time.deltaTime);
        }

        m_animator.SetFloat("Turn", 0.0f, 0.1f, Time.deltaTime);
        m_animator.SetBool("Crouch", false);
        m_animator.SetBool("OnGround", true);

        // Set the anim speed
        if (fwd > 0.0f) {
            m_animator.speed = m_animSpeedMultiplier;

            // Footsteps
            AudioClip desiredFootsteps = m_runAnim && m_runClip ? m_runClip : m_walkClip;
            m_footstepsAudioSource.clip = desiredFootsteps;
            if (!m_footstepsAudioSource.isPlaying) {
                m_footstepsAudioSource.Play();
            }
        }
        else {
            m_animator.speed = 1.0f;
            m_footstepsAudioSource.Stop();
        }
    }

    /// <summary>
    /// Sends Interact to the best target found by priority. RequireReceiver logs an error if the
    /// target has no handler.
    /// </summary>
    void InteractWithNearestObject() {
        InteractableObject targetObj = GetNearestInteractableObject();
        if (targetObj != null) {
            targetObj.SendMessage("Interact", gameObject, SendMessageOptions.RequireReceiver);
        }
    }

    /// <summary>
    /// Handles solid collisions with candy, in addition to the range check in MoveToDestination.
    /// </summary>
    void OnCollisionEnter(Collision col) {
        // Hit a candy
        if (col.gameObject.tag == "Candy") {
            // Only allow candy to be collected if we've not been bullied
            if (!m_canCollectCandy) {
                return;
            }

            DroppedCandy candy = col.gameObject.GetComponent<DroppedCandy>();
            if (candy != null) {
                // Pickup the candy
                PickupCandy(col.gameObject);
            }
        }
    }

    /// <summary>
    /// A player interacting with this agent gets EnterTrade back, with this agent as the argument.
    /// </summary>
    void Interact(GameObject obj) {
        if (obj.tag == "Player") {
            obj.SendMessage("EnterTrade", gameObject, SendMessageOptions.RequireReceiver);
        }
    }

    /// <summary>
    /// Gathers interactables within m_interactableRange, then tries types in priority order and
    /// returns the closest of the first type that has any match. Types not in the list are never
    /// returned. For example, a door at 1.8 beats a stash at 0.5.
    /// </summary>
    private InteractableObject GetNearestInteractableObject() {
        Collider[] colliders = Physics.OverlapSphere(transform.position, m_interactableRange);

        // Check if any of the colliders were ones we can interact with
        List<InteractableObject> interactables = new List<InteractableObject>();
        foreach (Collider collider in colliders) {
            if (collider.GetComponent<InteractableObject>() == null) {
                continue;
            }
            interactables.Add(collider.GetComponent<InteractableObject>());
        }

        if (interactables.Count == 0) {
            return null;
        }

        // Get interactable based off priority
        InteractableObject nearestInteractable = null;
        float minDistance = float.PositiveInfinity;
        foreach (InteractableObjectType type in interactablePriority) {
            foreach (InteractableObject interactable in interactables) {
                if (interactable.interactableType != type) {
                    continue;
                }

                float distance = Vector3.Distance(interactable.transform.position, transform.position);
                if (nearestInteractable == null || distance < minDistance) {
                    nearestInteractable = interactable;
                    minDistance = distance;
                }
            }

            if (nearestInteractable != null) {
                break;
            }
        }

        return nearestInteractable;
    }

    /// <summary>
    /// -10 gives Crash, -9.9 gives Recovery, 0 up to 9.99 gives Normal, and 10 or more gives Rush.
    /// </summary>
    public SugarState SugarLevelState {
        get {
            if (m_sugarLevel == m_sugarCrashLevel) {
                return SugarState.Crash;
            }

            if (m_sugarLevel < 0) {
                return SugarState.Recovery;
            }

            if (m_sugarLevel < m_sugarRushLevel) {
                return SugarState.Normal;
            }

            return SugarState.Rush;
        }
    }

    /// <summary>
    /// Stops the particles and clears the flag once vomitDuration has passed since ConsumeCandy set
    /// it.
    /// </summary>
    private void Vomit() {
        if (!m_vomit) {
            return;
        }

        // Vomit
        m_vomitTimer += Time.deltaTime;
        if (m_vomitTimer >= vomitDuration) {
            m_vomitTimer = 0.0f;
            m_vomit = false;
            vomitObject.GetComponent<ParticleSystem>().Stop();
        }
    }

    /// <summary>
    /// Each frame: advance recovery, eat at most one queued candy, vomit on entering Crash, blend
    /// the speed, then apply it.
    /// </summary>
    private void ConsumeCandy() {
        m_consumeTimer += Time.deltaTime;

        // Captured before any change, so the Crash check below compares against the state at the
        // start of this frame.
        SugarState pre = SugarLevelState;

        m_consumeDisplay.SetActive(m_eatAmount > 0);

        // Crash recovers too, so Crash lasts a single frame before the level reads as Recovery.
        if (SugarLevelState == SugarState.Recovery || SugarLevelState == SugarState.Crash) {
            m_sugarLevel += Time.deltaTime * sugarCrashRecoverySpeed;
            // Clamp so we don't go above normal
            if (m_sugarLevel > 0) {
                m_sugarLevel = 0;
            }
        }

        if (m_consumeTimer >= consumeCooldown) {
            m_consumeTimer = 0.0f;

            if (m_eatAmount > 0) {
                m_eatAmount--;
                AudioManager.PlayOneShot(m_audioSource, m_consumeCandyClip, 1.0f);

                // Eating below zero restarts recovery from -10, which vomits again. At 14.5, one
                // candy gives 15.25, which is at least 15, so the level drops to -10.
                if (m_sugarLevel < 0) {
                    m_sugarLevel = m_sugarCrashLevel;
                }
                else {
                    m_sugarLevel += candySugarAmount;
                    if (m_sugarLevel >= m_sugarRushToCrash) {
                        m_sugarLevel = m_sugarCrashLevel;
                    }
                }
            }
        }

        if (SugarLevelState != pre && SugarLevelState == SugarState.Crash) {
            m_vomit = true;
            m_vomitTimer = 0.0f;
            vomitObject.GetComponent<ParticleSystem>().Play();
            AudioManager.PlayOneShot(m_audioSource, m_vomitClip, 1.0f);
        }

        if (SugarLevelState == SugarState.Recovery) {
            // Factor 1 minus level/-10. With crash speed 1 and normal speed 3, -5 gives 2.
            m_moveSpeed = crashMoveSpeed + (normalMoveSpeed - crashMoveSpeed) * (1.0f - (m_sugarLevel / m_sugarCrashLevel));
        }
        else {
            if (SugarLevelState == SugarState.Normal) {
                // Linear from normal speed at 0 to rush speed at 10. In Crash none of these
                // branches match, so last frame's m_moveSpeed is kept.
                m_moveSpeed = normalMoveSpeed + (rushMoveSpeed - normalMoveSpeed) * (m_sugarLevel / m_sugarRushLevel);
            }
            else {
                if (SugarLevelState == SugarState.Rush) {
                    m_moveSpeed = rushMoveSpeed;
                }
            }
        }


        // Bullied overrides the sugar speed with a fixed run at 3.
        if (m_agentState == AgentState.Bullied) {
            m_navMeshAgent.speed = 3.0f;
            m_runAnim = true;
        }
        else {
            m_navMeshAgent.speed = m_moveSpeed;
            m_runAnim = (SugarLevelState == SugarState.Rush);
        }
    }
}
