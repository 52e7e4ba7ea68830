/*
 * Runs a house's trick-or-treat cycle and hands out candy of a single type. On Start it picks a
 * candy type, stock and handout range from a per-type table. A private state machine then runs one
 * step per frame: a knock, a scan for nearby Player or ChildNPC objects, a handout sized to how
 * many were found, and the candy dropped one piece at a time. Each visitor who gets candy goes on
 * a per-object cooldown, and that cooldown ticks down every frame whatever the state.
 */
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable 0649

public class HouseController : MonoBehaviour {
    /// <summary>
    /// Per-type ranges for the house's starting stock and for candy per visitor. The values go to
    /// the int overload of Random.Range, whose upper bound is exclusive, so a Snake house starts
    /// with 160 to 169 candies.
    /// </summary>
    private static readonly Dictionary<CandyType, CandyLimitation> s_candyLimitations = new Dictionary<CandyType, CandyLimitation>(CandyTypeEqualityComparer.Default) {
        { CandyType.Snake, new CandyLimitation(160, 170, 1, 2) },
        { CandyType.Jawbreaker, new CandyLimitation(80, 90, 2, 4) },
        { CandyType.ChocolateBar, new CandyLimitation(100, 110, 5, 7) },
        { CandyType.Lollipop, new CandyLimitation(115, 125, 4, 6) },
        { CandyType.FakeTeeth, new CandyLimitation(60, 80, 7, 8) },
    };

    private struct CandyLimitation {
        public int minHouseCandy, maxHouseCandy;
        public int minHandout, maxHandout;

        public CandyLimitation(int minHouseCandy, int maxHouseCandy, int minHandout, int maxHandout) {
            this.minHouseCandy = minHouseCandy;
            this.maxHouseCandy = maxHouseCandy;
            this.minHandout = minHandout;
            this.maxHandout = maxHandout;
        }
    }

    [Header("Window Colors")]
    public Color noCandyColor = new Color(0.2f, 0.2f, 0.2f);
    public Color candyColor;
    /// <summary>
    /// Windows show grey once the stock reaches zero.
    /// </summary>
    private Color m_windowColor { get { return (candyAmount > 0) ? candyColor : noCandyColor; } }

    [Header("Candy Allocations")]
    public bool useRandomCandyType = true;
    public CandyType candyType;
    /// <summary>
    /// Remaining stock, reduced as soon as a handout is committed, before any candy has dropped.
    /// </summary>
    public int candyAmount;
    public int minHandout;
    public int maxHandout;
    /// <summary>
    /// Candy already taken from stock but not yet spawned; DropCandy counts it down.
    /// </summary>
    public int candyToDrop;

    [Header("Trick or Treat")]
    public float noCandyIdleDuration = 5f;
    public float trickOrTreatCooldown = 15f;
    public float trickOrTreatRadius = 2f;
    public float dropSpeed = 0.25f;

    [Header("Audio Hooks")]
    public AudioClip doorKnockClip;
    public AudioClip candyTossClip;

    [Header("NYI / Unused")]
    public GameObject[] windows;

    private AudioSource m_audioSource;

    /// <summary>
    /// Maps a visitor's GetInstanceID to the seconds left before that visitor can be served again.
    /// </summary>
    private Dictionary<int, float> m_totCooldowns = new Dictionary<int, float>();
    private List<GameObject> trickOrTreaters = new List<GameObject>();
    private float m_dropTimer;

    /// <summary>
    /// Count is not a real state; it only sizes the delegate array.
    /// </summary>
    private enum TrickOrTreatState { Idle, DoorKnock, PreHandOut, HandOut, PostHandOut, Count }
    private delegate void UpdateDelegate();
    private TrickOrTreatState m_trickOrTreatState;
    private UpdateDelegate[] m_updateDelegates;

    private void Awake() {
        m_updateDelegates = new UpdateDelegate[(int)TrickOrTreatState.Count];

        // Idle has no handler, so nothing happens until Interact moves the house to DoorKnock.
        m_updateDelegates[(int)TrickOrTreatState.Idle] = null;
        m_updateDelegates[(int)TrickOrTreatState.DoorKnock] = UpdateStateDoorKnock;
        m_updateDelegates[(int)TrickOrTreatState.PreHandOut] = UpdateStatePreHandOut;
        m_updateDelegates[(int)TrickOrTreatState.HandOut] = UpdateStateHandOut;
        m_updateDelegates[(int)TrickOrTreatState.PostHandOut] = UpdateStatePostHandOut;

        m_trickOrTreatState = TrickOrTreatState.Idle;
    }

    private void Start() {
        m_audioSource = GetComponent<AudioSource>();
        InitializeCandyData();
        SetWindowColor(m_windowColor);
    }

    #region Candy Info Init
    private void InitializeCandyData() {
        if (useRandomCandyType) {
            candyType = GameController.GetRandomCandyType();
            candyAmount = Random.Range(s_candyLimitations[candyType].minHouseCandy, s_candyLimitations[candyType].maxHouseCandy);
            minHandout = s_candyLimitations[candyType].minHandout;
            maxHandout = s_candyLimitations[candyType].maxHandout;
        } else {
            // With a fixed type, inspector values above zero are kept and only missing ones come
            // from the table.
            if (candyAmount <= 0) { candyAmount = Random.Range(s_candyLimitations[candyType].minHouseCandy, s_candyLimitations[candyType].maxHouseCandy); }
            if (minHandout <= 0) { minHandout = s_candyLimitations[candyType].minHandout; }
            if (maxHandout <= 0) { maxHandout = s_candyLimitations[candyType].maxHandout; }
        }
        candyColor = GameController.GetCandyColor(candyType);
    }
    #endregion

    #region Doorsteps painting - NYI/Unused
    private void SetWindowColor(Color color) {
        for (int i = 0; i < windows.Length; i++) {
            windows[i].GetComponent<Renderer>().material.color = color;
        }
    }
    #endregion

    #region Update & Initialize/Reset Utilities
    void Update() {
        // Runs the handler for the current state; a handler that changes the state takes effect on
        // the next frame.
        if (m_updateDelegates[(int)m_trickOrTreatState] != null) {
            m_updateDelegates[(int)m_trickOrTreatState].Invoke();
        }

        UpdateTrickOrTreaterCooldowns();
    }

    private void UpdateTrickOrTreaterCooldowns() {
        // The keys are copied first because removing entries while enumerating the dictionary
        // itself would throw.
        List<int> totCooldownKeys = new List<int>(m_totCooldowns.Keys);

        for (int i = 0; i < totCooldownKeys.Count; i++) {
            m_totCooldowns[totCooldownKeys[i]] -= Time.deltaTime;

            if (m_totCooldowns[totCooldownKeys[i]] <= 0f) {
                m_totCooldowns.Remove(totCooldownKeys[i]);
            }
        }
    }
    #endregion

    #region Trick Or Treat Flag State Update Functions
    #region UpdateStateDoorKnock
    private void UpdateStateDoorKnock() {
        PlayDoorKnockClip();
        m_trickOrTreatState = TrickOrTreatState.PreHandOut;
    }
    #endregion

    #region UpdateStatePreHandOut
    private void UpdateStatePreHandOut() {
        // The list is rebuilt from scratch on every scan, so it holds only visitors in range right
        // now who are not on cooldown.
        trickOrTreaters.Clear();

        var colliders = Physics.OverlapSphere(transform.position, trickOrTreatRadius);
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders[i].tag == "Player" || colliders[i].tag == "ChildNPC") {
                if (m_totCooldowns.ContainsKey(colliders[i].gameObject.GetInstanceID())) { continue; }

                trickOrTreaters.Add(colliders[i].gameObject);
            }
        }

        if (trickOrTreaters.Count == 0) {
            m_trickOrTreatState = TrickOrTreatState.Idle;
            return;
        }

        // The total scales with the number of visitors, and the max is exclusive: three visitors
        // at a Jawbreaker house (2 to 4) get 6 to 11 candies.
        int amt = Random.Range(minHandout * trickOrTreaters.Count, maxHandout * trickOrTreaters.Count);

        if (amt > candyAmount) {
            amt = candyAmount;
        }

        // With no stock, the state stays PreHandOut and no cooldown is set, so the scan and this
        // log repeat every frame until nobody eligible is in range.
        if (amt == 0) {
            Debug.Log("House is out of candy (" + candyType.ToString() + ")");
            return;
        }

        // Cooldowns are set only once candy is committed, so a visitor turned away by an empty
        // house can try again.
        for (int i = 0; i < trickOrTreaters.Count; i++) {
            if (!m_totCooldowns.ContainsKey(trickOrTreaters[i].GetInstanceID())) {
                m_totCooldowns.Add(trickOrTreaters[i].GetInstanceID(), trickOrTreatCooldown);
            }
        }

        // Added rather than assigned, so any candy still waiting to drop is kept.
        candyToDrop += amt;
        candyAmount -= amt;
        m_trickOrTreatState = TrickOrTreatState.HandOut;
    }
#endregion

    #region UpdateStateHandOut
    private void UpdateStateHandOut() {
        // One candy drops each time the timer runs out, so a handout falls one candy per
        // dropSpeed seconds.
        m_dropTimer -= Time.deltaTime;

        // The state moves to PostHandOut only on a frame that finds nothing left to drop, one
        // frame after the last candy.
        if (candyToDrop > 0) {
            if (m_dropTimer <= 0f) {
                DropCandy();
                m_dropTimer = dropSpeed;
            }
        } else {
            m_trickOrTreatState = TrickOrTreatState.PostHandOut;
        }
    }
    #endregion

    #region UpdateStatePostHandOut
    private void UpdateStatePostHandOut() {
        // Refreshes the windows once per handout, after stock may have reached zero.
        SetWindowColor(m_windowColor);
        m_trickOrTreatState = TrickOrTreatState.Idle;
    }
    #endregion
    #endregion

    #region Handing Out Candy
    private void DropCandy() {
        // PingPong moves between 0 and 2, so the sideways offset sweeps from -1 to 1 over time; at
        // Time.time 3 it is 0.
        float xRange = (Mathf.PingPong(Time.time, 2) - 1);

        GameObject go = DroppedCandy.Spawn(candyType, transform.position + new Vector3(xRange, 0.5f, -0.2f)).gameObject;
        // An impulse from a point just behind the house throws the candy outward.
        go.GetComponentInChildren<Rigidbody>().AddExplosionForce(3f, transform.position + new Vector3(0f, 0f, 0.5f), 0, 0.5f, ForceMode.Impulse);
        go.GetComponentInChildren<DroppedCandy>().Initialize(candyType);

        candyToDrop--;
        PlayCandyTossClip();
    }
    #endregion

    #region Interact
    private void Interact(GameObject character) {
        // A request made while a visit is already running is ignored rather than queued.
        if (m_trickOrTreatState == TrickOrTreatState.Idle) {
            m_trickOrTreatState = TrickOrTreatState.DoorKnock;
        }
    }
    #endregion

    #region Audio
    public void PlayDoorKnockClip() {
        AudioManager.PlayOneShot(m_audioSource, doorKnockClip, 0.5f);
    }

    public bool IsPlayingAudioClip() {
        return m_audioSource.isPlaying;
    }

    public void PlayCandyTossClip() {
        AudioManager.PlayOneShot(m_audioSource, candyTossClip, 0.3f);
    }
    #endregion
}
