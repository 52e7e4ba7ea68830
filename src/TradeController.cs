/*
 * Runs the trading table as a frame-by-frame state machine that is active only while the game is
 * in a trade state. SetupTable picks the NPC and starts TableSetup, which fills four candy pile
 * arrays from the player's and NPC's candy managers. NPCOffer then pre-fills the offer piles, and
 * PlayerOffer lets the player move single candies between their own piles and the matching offer
 * piles. Every move re-scores the NPC's mood. The player can only accept after panning the camera
 * up, and accepting or cancelling restores the NPC's street pose and returns to the street.
 */
using UnityEngine;
using InControl;
using System.Collections.Generic;

public class TradeController : MonoBehaviour
{
    /// <summary>
    /// The numeric values index m_updateDelegates and Count sizes that array, so a new state must
    /// go before Count and get a handler in Awake.
    /// </summary>
    public enum TradeState
    {
        Inactive = 0,
        TableSetup,
        PlayerOffer,
        NPCOffer,
        CancelTrade,
        AcceptTrade,
        SweetenPot,
        PanUp,
        PlayerLookedUp,
        PanDown,
        Count
    }

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy; CurrentState and Instance read it without a null
    /// check, so they need a live controller.
    /// </summary>
    private static TradeController s_instance;
    /// <summary>
    /// Kept current by the InputManager device-changed event so that input follows whichever device
    /// was used last.
    /// </summary>
    private InputDevice m_currInput;

    private delegate void UpdateDelegate();

    [Header("State Machine")]
    public TradeState m_state;
    /// <summary>
    /// One handler per TradeState, looked up by (int)m_state in Update.
    /// </summary>
    private UpdateDelegate[] m_updateDelegates;

    /// <summary>
    /// Four arrays keyed by pile role (Player, PlayerOffer, NPCOffer, NPC), each indexed by candy
    /// index. Because the indexes line up, the same slot in two arrays holds the same candy type.
    /// </summary>
    private Dictionary<TradePileType, CandyPile[]> m_piles;

    [Header("General")]
    public ChildAgentBase tradeNPC;
    /// <summary>
    /// Projector marker moved by SelectPile onto the highlighted pile.
    /// </summary>
    public Transform m_pileSelector;
    public GameObject m_npcFavouriteIndicator;

    [Header("Cameras")]
    public Camera m_topDownCamera;
    public Camera m_npcFaceCamera;

    [Header("Audio Hooks")]
    public AudioSource audioSource;

    [Space(10)]
    public AudioClip m_enterTradeClip;
    public AudioClip m_successfulTradeClip;
    public AudioClip m_cancelTradeClip;

    [Space(10)]
    public AudioClip m_panCameraClip;

    [Space(10)]
    public AudioClip m_selectPileClip;
    public AudioClip m_addCandyToPileClip;
    public AudioClip m_takeCandyFromPileClip;

    [Space(10)]
    public AudioClip m_sadNpcClip;
    public AudioClip m_normalNpcClip;
    public AudioClip m_happyNpcClip;

    /// <summary>
    /// The selection is a side (Player or NPC) plus a candy index; the shift methods work on
    /// whatever these fields point at.
    /// </summary>
    private CandyPile m_selectedPile;
    private int m_selectedPileIdx = 0;
    private TradePileType m_selectedPileType = TradePileType.Player;

    // used to reset child after finishing trade
    private Vector3 m_npcStreetPosition;
    private Vector3 m_npcStreetRotation;

    /// <summary>
    /// Grows at 0.3 per second while panning and is used as the Lerp factor, so it is reset to 0
    /// before each pan starts.
    /// </summary>
    private float m_panTime;
    /// <summary>
    /// Only the x pitch differs: 40 is the raised view toward the NPC and 90 is the top-down view
    /// of the table.
    /// </summary>
    private readonly Vector3 m_panUpStopAngle = new Vector3(40, 90, 0);
    private readonly Vector3 m_panDownStopAngle = new Vector3(90, 90, 0);

    //--------------------//
    // region: properties //
    //--------------------//

    public static TradeState CurrentState
    {
        get { return s_instance.m_state; }
    }

    //-------------------//
    // region: builtins  //
    //-------------------//

    private void Awake()
    {
        s_instance = this;

        // Sized by Count so every enum value below Count has a slot.
        m_updateDelegates = new UpdateDelegate[(int)TradeState.Count];
        m_updateDelegates[(int)TradeState.Inactive] = UpdateStateInactive;
        m_updateDelegates[(int)TradeState.TableSetup] = UpdateStateTableSetup;
        m_updateDelegates[(int)TradeState.PlayerOffer] = UpdateStatePlayerOffer;
        m_updateDelegates[(int)TradeState.NPCOffer] = UpdateStateNPCOffer;
        m_updateDelegates[(int)TradeState.CancelTrade] = UpdateStateCancelTrade;
        m_updateDelegates[(int)TradeState.AcceptTrade] = UpdateStateAcceptTrade;
        m_updateDelegates[(int)TradeState.SweetenPot] = UpdateStateSweetenPot;
        m_updateDelegates[(int)TradeState.PanUp] = UpdateStatePanUp;
        m_updateDelegates[(int)TradeState.PlayerLookedUp] = UpdateStatePlayerLookedUp;
        m_updateDelegates[(int)TradeState.PanDown] = UpdateStatePanDown;

        m_state = TradeState.Inactive;
    }

    private void OnDestroy()
    {
        InputManager.OnActiveDeviceChanged -= InputManager_OnActiveDeviceChanged;
        s_instance = null;
    }

    public static TradeController Instance
    {
        get { return s_instance; }
    }

    private void Start()
    {
        // The event is unsubscribed in OnDestroy, which keeps a destroyed controller from
        // receiving device changes.
        m_currInput = InputManager.ActiveDevice;
        InputManager.OnActiveDeviceChanged += InputManager_OnActiveDeviceChanged;

        // Created once and cleared and refilled each time TableSetup runs.
        m_piles = new Dictionary<TradePileType, CandyPile[]>(TradePileTypeEqualityComparer.Default);

        m_state = TradeState.Inactive;
        m_pileSelector.gameObject.SetActive(false);
    }

    /// <summary>
    /// Finds the named sibling object under the parent and places each CandyPile at its candy
    /// index. The result matches the candy index layout used everywhere else. A type with no pile
    /// leaves a null slot, and two piles of the same type leave only the last one.
    /// </summary>
    private CandyPile[] GetOrderedPiles(string objName)
    {
        CandyPile[] orderedPiles = new CandyPile[(int)CandyType.Count];

        var allPiles = transform.parent.Find(objName).GetComponentsInChildren<CandyPile>();

        foreach (var item in allPiles)
        {
            orderedPiles[CandyPile.GetCandyIndex(item.candyType)] = item;
        }

        return orderedPiles;
    }

    /// <summary>
    /// Only records the NPC and queues TableSetup; the table is built on the next Update that runs
    /// during a trade game state.
    /// </summary>
    public void SetupTable(ChildAgentBase npcController)
    {
        tradeNPC = npcController;
        m_state = TradeState.TableSetup;
    }

    private void InputManager_OnActiveDeviceChanged(InputDevice obj)
    {
        m_currInput = obj;
    }

    private void Update()
    {
        // Outside Trade and TutorialTrade no handler runs, so m_state holds its value until the
        // game re-enters a trade state.
        if (GameController.CurrentState == GameController.GameState.Trade ||
            GameController.CurrentState == GameController.GameState.TutorialTrade)
        {
            if (m_updateDelegates[(int)m_state] != null)
                m_updateDelegates[(int)m_state]();
        }
    }

    //-------------------//
    // region: update    //
    //-------------------//

    private void UpdateStatePanUp()
    {
        // Lerps from the current angles each frame with a growing factor, so the motion eases
        // toward the target and then snaps once it is within 0.1 degrees of pitch.
        m_panTime += Time.deltaTime * 0.3f;
        m_npcFaceCamera.gameObject.SetActive(false);
        m_topDownCamera.transform.eulerAngles = Vector3.Lerp(m_topDownCamera.transform.eulerAngles, m_panUpStopAngle, m_panTime);
        // Starting from 90, the pitch falls toward 40; this passes once x is at most 40.1.
        if (m_topDownCamera.transform.eulerAngles.x - m_panUpStopAngle.x <= 0.1f)
        {
            m_topDownCamera.transform.eulerAngles = m_panUpStopAngle;
            m_state = TradeState.PlayerLookedUp;
        }
    }

    private void UpdateStatePanDown()
    {
        m_panTime += Time.deltaTime * 0.3f;
        m_npcFaceCamera.gameObject.SetActive(true);
        m_topDownCamera.transform.eulerAngles = Vector3.Lerp(m_topDownCamera.transform.eulerAngles, m_panDownStopAngle, m_panTime);
        // Mirror of the PanUp check: passes once the pitch reaches 89.9 or more.
        if (m_panDownStopAngle.x - m_topDownCamera.transform.eulerAngles.x <= 0.1f)
        {
            m_topDownCamera.transform.eulerAngles = m_panDownStopAngle;
            m_state = TradeState.PlayerOffer;
        }
    }

    /// <summary>
    /// The raised view is the only state in which Action1 can accept, so accepting needs a pan up
    /// first.
    /// </summary>
    private void UpdateStatePlayerLookedUp()
    {
        if (m_currInput.Action4.WasPressed)
        {
            AudioManager.PlayOneShot(audioSource, m_panCameraClip, 1.0f);
            m_panTime = 0;
            m_state = TradeState.PanDown;
        }
        else if (m_currInput.Action2.WasPressed)
        {
            m_state = TradeState.CancelTrade;
        }
        else if (m_currInput.Action1.WasPressed)
        {
            // A sad NPC refuses: the clip plays and the state stays put until the offer changes
            // after panning back down.
            if (tradeNPC.emotionalState == ChildAgentBase.EmotionalState.Sad)
            {
                AudioManager.PlayOneShot(audioSource, m_sadNpcClip, 1.0f);
            }
            else
            {
                m_state = TradeState.AcceptTrade;
            }
        }
    }

    private void UpdateStateSweetenPot()
    {
    }

    /// <summary>
    /// Runs for one frame only, because ReturnToStreet sets the state to Inactive.
    /// </summary>
    private void UpdateStateCancelTrade()
    {
        AudioManager.PlayOneShot(null, m_cancelTradeClip, 1.0f);
        ReturnToStreet();
    }

    /// <summary>
    /// Puts the NPC back at the pose saved in TableSetup, hands control back to the GameController
    /// and idles the state machine.
    /// </summary>
    private void ReturnToStreet()
    {
        m_pileSelector.gameObject.SetActive(false);

        // send child back to the street
        tradeNPC.transform.position = m_npcStreetPosition;
        tradeNPC.transform.eulerAngles = m_npcStreetRotation;
        GameController.ReturnToStreet();

        m_state = TradeState.Inactive;
    }

    /// <summary>
    /// Each side first loses what it offered and then gains what the other offered. Empty piles are
    /// skipped.
    /// </summary>
    private void UpdateStateAcceptTrade()
    {
        // remove from each player
        foreach (var item in m_piles[TradePileType.PlayerOffer])
        {
            if (item.amount == 0)
                continue;

            PlayerController.Instance.candyManager.candies[item.candyType] -= item.amount;
        }

        foreach (var item in m_piles[TradePileType.NPCOffer])
        {
            if (item.amount == 0)
                continue;

            tradeNPC.candyManager.candies[item.candyType] -= item.amount;
        }

        // add new candy
        foreach (var item in m_piles[TradePileType.PlayerOffer])
        {
            if (item.amount == 0)
                continue;

            tradeNPC.candyManager.candies[item.candyType] += item.amount;
        }

        foreach (var item in m_piles[TradePileType.NPCOffer])
        {
            if (item.amount == 0)
                continue;

            PlayerController.Instance.candyManager.candies[item.candyType] += item.amount;
        }

        // Passes the pile arrays to the price model, which queues price changes for later.
        TreehouseController.PerformTrade(m_piles[TradePileType.PlayerOffer], m_piles[TradePileType.NPCOffer]);

        AudioManager.PlayOneShot(null, m_successfulTradeClip, 1.0f);

        ReturnToStreet();
    }

    /// <summary>
    /// Runs each frame, moving one candy per matching pile per frame until a frame moves nothing.
    /// Audio in ShiftCandy stays silent because the state is not yet PlayerOffer.
    /// </summary>
    private void UpdateStateNPCOffer()
    {
        bool allStolen = true;

        if (GameController.CurrentState == GameController.GameState.TutorialTrade)
        {
            // In the tutorial the NPC pulls one of every candy the player holds each frame, so the
            // whole player pile ends up offered.
            for (int i = 0; i < m_piles[TradePileType.Player].Length; i++)
            {
                var item = m_piles[TradePileType.Player][i];

                if (item.amount > 0)
                {
                    m_selectedPileType = TradePileType.Player;
                    m_selectedPileIdx = i;
                    ShiftCandyToOfferPile(1);
                    allStolen = false;
                }
            }
        }
        else
        {
            // frist check player pile for npc favourite
            for (int i = 0; i < m_piles[TradePileType.Player].Length; i++)
            {
                var item = m_piles[TradePileType.Player][i];

                if (item.candyType == tradeNPC.candyManager.Favourite &&
                    item.amount > 0)
                {
                    m_selectedPileType = TradePileType.Player;
                    m_selectedPileIdx = i;
                    ShiftCandyToOfferPile(1);
                    allStolen = false;
                }
            }
        }

        // In both modes the NPC also offers its own stock of the player's favourite, one per
        // frame.
        for (int i = 0; i < m_piles[TradePileType.NPC].Length; i++)
        {
            var item = m_piles[TradePileType.NPC][i];
            // second check npc pile for player favourite
            if (item.candyType == PlayerController.Instance.candyManager.Favourite && item.amount > 0)
            {
                m_selectedPileType = TradePileType.NPC;
                m_selectedPileIdx = i;
                ShiftCandyToOfferPile(1);
                allStolen = false;
            }
        }

        // Resetting the selection fields alone does not move the highlight, which stays on the
        // pile last picked by SelectPile. Because the state is set first, UpdateNPCEmotion can
        // play a mood clip here.
        if (allStolen)
        {
            m_state = TradeState.PlayerOffer;
            m_selectedPileIdx = 0;
            m_selectedPileType = TradePileType.Player;
            UpdateNPCEmotion();
        }
    }

    /// <summary>
    /// Runs once per trade and always hands over to NPCOffer.
    /// </summary>
    private void UpdateStateTableSetup()
    {
        AudioManager.PlayOneShot(null, m_enterTradeClip, 1.0f);
        // Saved before the NPC is moved to its fixed table pose, so ReturnToStreet can restore it.
        m_npcStreetPosition = tradeNPC.transform.position;
        m_npcStreetRotation = tradeNPC.transform.eulerAngles;
        // npc positions and rotations
        tradeNPC.transform.position = new Vector3(1, -19.9f, 0);
        tradeNPC.transform.eulerAngles = new Vector3(0, 270, 0);
        m_topDownCamera.transform.eulerAngles = m_panDownStopAngle;

        m_pileSelector.gameObject.SetActive(true);

        // The lookup names must match the child objects under this controller's parent.
        m_piles.Clear();
        m_piles.Add(TradePileType.Player, GetOrderedPiles("PlayerCandyPiles"));
        m_piles.Add(TradePileType.PlayerOffer, GetOrderedPiles("PlayerOfferPiles"));
        m_piles.Add(TradePileType.NPCOffer, GetOrderedPiles("NPCOfferPiles"));
        m_piles.Add(TradePileType.NPC, GetOrderedPiles("NPCCandyPiles"));

        // The Player and NPC piles mirror their owners' current stock, and both offer pile arrays
        // start empty.
        foreach (var item in m_piles)
        {
            if (item.Key == TradePileType.Player)
            {
                foreach (var pile in item.Value)
                {
                    pile.amount = PlayerController.Instance.candyManager.candies[pile.candyType];
                }
            }
            else if (item.Key == TradePileType.NPC)
            {
                foreach (var pile in item.Value)
                {
                    pile.amount = tradeNPC.candyManager.candies[pile.candyType];
                }
            }
            else
            {
                foreach (var pile in item.Value)
                {
                    pile.amount = 0;
                }
            }
        }

        const float kOffset = 0.91f;
        if (m_npcFavouriteIndicator != null)
        {
            // Uses the same row spacing as SelectPile, so the indicator lines up with the NPC
            // favourite's row.
            float favouriteZOffset = kOffset - CandyPile.GetCandyIndex(tradeNPC.candyManager.Favourite) * 0.4475f;
            m_npcFavouriteIndicator.transform.localPosition = new Vector3(0.37f, 0.681f, favouriteZOffset);
        }

        // Clears the last trade's highlight before the selection is reset to the first player
        // pile.
        if (m_selectedPile != null)
            m_selectedPile.highlight = false;
        m_selectedPile = null;
        m_selectedPileIdx = 0;
        m_selectedPileType = TradePileType.Player;
        SelectPile();

        m_state = TradeState.NPCOffer;
    }

    /// <summary>
    /// Scores the current offer and sets the NPC's mood. A clip plays only when the mood changes
    /// during PlayerOffer.
    /// </summary>
    private void UpdateNPCEmotion()
    {
        var oldState = tradeNPC.emotionalState;

        bool offerContainsFavourite = false;
        int playerPrice = 0, offerPrice = 0, npcPrice = 0;
        bool takingNonFav = false;

        // npcPrice sums the Player and PlayerOffer piles, which is the value of everything the
        // player brought to the table.
        foreach (var item in m_piles[TradePileType.Player])
        {
            npcPrice += TreehouseController.GetCandyPrice(item.candyType) * item.amount;
        }

        foreach (var item in m_piles[TradePileType.PlayerOffer])
        {
            npcPrice += TreehouseController.GetCandyPrice(item.candyType) * item.amount;
        }

        // check if npc is being tricked into giving up favourite while player's pile is empty
        foreach (var item in m_piles[TradePileType.NPCOffer])
        {
            if (item.candyType != PlayerController.Instance.candyManager.Favourite && item.amount > 0)
                takingNonFav = true;
        }

        foreach (var item in m_piles[TradePileType.PlayerOffer])
        {
            if (item.candyType == tradeNPC.candyManager.Favourite && item.amount > 0)
                offerContainsFavourite = true;

            offerPrice += TreehouseController.GetCandyPrice(item.candyType) * item.amount;
        }

        // playerPrice is the value of what the player would receive from the NPC offer piles.
        foreach (var item in m_piles[TradePileType.NPCOffer])
        {
            playerPrice += TreehouseController.GetCandyPrice(item.candyType) * item.amount;
        }

        // The tutorial mood is Happy only when the player offers the full value of their candy and
        // asks for nothing but their favourite.
        if (GameController.CurrentState == GameController.GameState.TutorialTrade)
        {
            tradeNPC.SetEmotionalState(ChildAgentBase.EmotionalState.Happy);
            if (offerPrice != npcPrice)
            {
                tradeNPC.SetEmotionalState(ChildAgentBase.EmotionalState.Sad);
            }
            if (takingNonFav)
            {
                tradeNPC.SetEmotionalState(ChildAgentBase.EmotionalState.Sad);
            }
        }
        else
        {
            // Example: asking 400 for 300 with the NPC favourite included gives 300/400 = 0.75, so
            // the mood is Normal. The same offer without the favourite gives Sad, and offering 400
            // or more gives Happy.
            if (offerPrice == 0)
            {
                tradeNPC.SetEmotionalState(ChildAgentBase.EmotionalState.Sad);
            }
            else if (playerPrice <= offerPrice)
            {
                tradeNPC.SetEmotionalState(ChildAgentBase.EmotionalState.Happy);
            }
            else if (playerPrice > 0 && offerContainsFavourite && (offerPrice / (float)playerPrice) >= 0.75f)
            {
                tradeNPC.SetEmotionalState(ChildAgentBase.EmotionalState.Normal);
            }
            else
            {
                tradeNPC.SetEmotionalState(ChildAgentBase.EmotionalState.Sad);
            }
        }

        if (tradeNPC.emotionalState != oldState)
        {
            if (m_state == TradeState.PlayerOffer)
            {
                switch (tradeNPC.emotionalState) {
                case ChildAgentBase.EmotionalState.Happy:   AudioManager.PlayOneShot(audioSource, m_happyNpcClip,  1.0f); break;
                case ChildAgentBase.EmotionalState.Sad:     AudioManager.PlayOneShot(audioSource, m_sadNpcClip,    1.0f); break;
                default:                                    AudioManager.PlayOneShot(audioSource, m_normalNpcClip, 1.0f); break;
                };
            }
        }
    }

    private void UpdateStateInactive()
    {
        m_pileSelector.gameObject.SetActive(false);
    }

    /// <summary>
    /// The direction checks and the action checks are separate chains, so one frame can both move
    /// the selector and act on the new pile.
    /// </summary>
    private void UpdateStatePlayerOffer()
    {
        // Up and Down both call MoveSelector with x = 0, which only toggles the side, so the y
        // sign is not used.
        if (m_currInput.Direction.Up.WasReleased)
        {
            MoveSelector(0, 1);
        }
        else if (m_currInput.Direction.Down.WasReleased)
        {
            MoveSelector(0, -1);
        }
        else if (m_currInput.Direction.Left.WasPressed)
        {
            MoveSelector(-1, 0);
        }
        else if (m_currInput.Direction.Right.WasPressed)
        {
            MoveSelector(1, 0);
        }

        if (m_currInput.Action1.WasPressed)
        {
            ShiftCandyToOfferPile(1);
        }
        else if (m_currInput.Action2.WasPressed)
        {
            m_state = TradeState.CancelTrade;
        }
        else if (m_currInput.Action4.WasPressed)
        {
            AudioManager.PlayOneShot(audioSource, m_panCameraClip, 1.0f);
            m_panTime = 0;
            m_state = TradeState.PanUp;
        }
        else if (m_currInput.Action3.WasPressed)
        {
            ShiftCandyFromOfferPile(1);
        }
    }

    /// <summary>
    /// The move goes from the selected side's pile to that side's offer pile at the same candy
    /// index.
    /// </summary>
    void ShiftCandyToOfferPile(int desiredAmount)
    {
        TradePileType fromType = m_selectedPileType;
        TradePileType toType = (m_selectedPileType == TradePileType.Player)
            ? TradePileType.PlayerOffer
            : TradePileType.NPCOffer;

        ShiftCandy(fromType, toType, desiredAmount);
    }

    /// <summary>
    /// The reverse of ShiftCandyToOfferPile, returning candy from the offer pile to its owner's
    /// pile.
    /// </summary>
    void ShiftCandyFromOfferPile(int desiredAmount)
    {
        TradePileType fromType = (m_selectedPileType == TradePileType.Player)
            ? TradePileType.PlayerOffer
            : TradePileType.NPCOffer;

        TradePileType toType = m_selectedPileType;

        ShiftCandy(fromType, toType, desiredAmount);
    }

    /// <summary>
    /// The move is clamped to what the source pile holds. An empty source moves 0 but still updates
    /// the emotion and, during PlayerOffer, plays the take clip when candy leaves an offer pile and
    /// the add clip otherwise.
    /// </summary>
    void ShiftCandy(TradePileType from, TradePileType to, int desiredAmount)
    {
        int actualAmount = desiredAmount;
        if (m_piles[from][m_selectedPileIdx].amount <= desiredAmount)
        {
            actualAmount = m_piles[from][m_selectedPileIdx].amount;
        }

        // Both arrays use m_selectedPileIdx, which is correct only because GetOrderedPiles aligns
        // every array by candy index.
        m_piles[from][m_selectedPileIdx].amount -= actualAmount;
        m_piles[to][m_selectedPileIdx].amount += actualAmount;

        if (m_state == TradeState.PlayerOffer) {
            bool fromOffer = (from == TradePileType.PlayerOffer || from == TradePileType.NPCOffer);
            AudioManager.PlayOneShot(audioSource, fromOffer ? m_takeCandyFromPileClip : m_addCandyToPileClip, 1.0f);
        }

        UpdateNPCEmotion();
    }

    /// <summary>
    /// A zero x toggles between the Player and NPC sides. Otherwise the index is clamped to
    /// 0..Count-1, so pressing left at index 0 stays at 0.
    /// </summary>
    void MoveSelector(int x, int y)
    {
        if (x == 0) {
            m_selectedPileType = (m_selectedPileType == TradePileType.Player) ? TradePileType.NPC : TradePileType.Player;
        }
        else {
            m_selectedPileIdx = Mathf.Clamp(m_selectedPileIdx + x, 0, (int)CandyType.Count - 1);
        }

        SelectPile();
    }

    /// <summary>
    /// Moves the highlight and the projector onto the pile chosen by the selection fields.
    /// </summary>
    void SelectPile()
    {
        // Turn off highlight on previously selected object
        if (m_selectedPile != null) {
            m_selectedPile.highlight = false;
        }

        // turn on new selected candy pile and highlight
        m_selectedPile = m_piles[m_selectedPileType][m_selectedPileIdx];
        m_selectedPile.highlight = true;

        const float kOffset = 0.91f;
        // The x offset is -0.245 for the Player side and +0.245 for the NPC side, and rows step
        // 0.4475 in z from 0.91. For example, index 2 gives z = 0.91 - 0.895 = 0.015.
        float xOffset = ((m_selectedPileType == TradePileType.Player ? -1.0f : 1.0f) * 0.245f);
        float zOffset = kOffset - (m_selectedPileIdx * 0.4475f);
        m_pileSelector.localPosition = new Vector3(xOffset, m_pileSelector.localPosition.y, zOffset);
        m_pileSelector.GetComponent<Projector>().material.color = Color.white;

        AudioManager.PlayOneShot(audioSource, m_selectPileClip, 0.5f);
    }
}
