/*
 * Keeps a per-candy integer price table that starts at 100 for each type and is scaled once by how
 * common each type is across the houses. Each accepted trade from TradeController calls
 * PerformTrade, which works out a blended price for every traded type and queues it.
 * ProcessTradeQueue applies all queued trades together on a timer, only on the street or at the
 * matching tutorial step. It then refreshes the lowest and highest prices, posts
 * onUpdateTradePrices and can advance the tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TreehouseController : MonoBehaviour
{
    private static TreehouseController s_instance;

    /// <summary>
    /// Recomputed only when the queue is processed, so these keep their inspector values until the
    /// first update.
    /// </summary>
    public float lowestCandyPrice;
    public float highestCandyPrice;

    /// <summary>
    /// Seconds between queue checks; the timer resets at each check even if nothing is queued.
    /// </summary>
    [Range(1, 15)]
    public float m_tradeQueueProcessInterval = 15;
    private float m_tradeQueueTimer = 0;

    /// <summary>
    /// Per-type record for one side of a trade: the amount traded, the total held across houses,
    /// its share of the side's amount, the received-per-given ratio, the price at trade time and
    /// the blended result.
    /// </summary>
    private class CandyInfo
    {
        public int amount;
        public int totalAmount;
        public float pct;
        public float actualPrice;

        public float expectedPrice;

        public float newPrice;
    };

    /// <summary>
    /// Each entry is one side of one trade; it is created on the first enqueue.
    /// </summary>
    private Queue<Dictionary<CandyType, CandyInfo>> m_tradeUpdateQueue;
    private Dictionary<CandyType, int> m_candyPrices;
    private Dictionary<CandyType, int> m_candyAmounts;

    [Header("Audio Hooks")]
    public AudioClip m_pricesUpdatedClip;
    private AudioSource m_audioSource;

    public static TreehouseController instance
    {
        get { return TreehouseController.s_instance; }
    }

    private void Awake()
    {
        TreehouseController.s_instance = this;
    }

    private void OnDestroy()
    {
        s_instance = null;
    }

    /// <summary>
    /// Needs Start to have run, because m_candyPrices is built there.
    /// </summary>
    public static int GetCandyPrice(CandyType candyType)
    {
        return TreehouseController.s_instance.m_candyPrices[candyType];
    }

    void Start()
    {
        m_candyPrices = new Dictionary<CandyType, int>(CandyTypeEqualityComparer.Default);
        m_candyPrices.Add(CandyType.ChocolateBar, 100);
        m_candyPrices.Add(CandyType.FakeTeeth, 100);
        m_candyPrices.Add(CandyType.Lollipop, 100);
        m_candyPrices.Add(CandyType.Jawbreaker, 100);
        m_candyPrices.Add(CandyType.Snake, 100);

        UpdatePricesForRarity();

        m_audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        ProcessTradeQueue();
    }

    /// <summary>
    /// Price = ceil((1 - 2 * share) * price). For example, a type holding 20% of all house candy
    /// goes from 100 to ceil(0.6 * 100) = 60. Every candy type must appear among the houses,
    /// because the loop indexes m_candyAmounts for each one.
    /// </summary>
    void UpdatePricesForRarity()
    {
        int total = 0;
        m_candyAmounts = new Dictionary<CandyType, int>(CandyTypeEqualityComparer.Default);
        foreach (var house in GameController.instance.houses) {
            if (!m_candyAmounts.ContainsKey(house.candyType)) {
                m_candyAmounts.Add(house.candyType, 0);
            }

            m_candyAmounts[house.candyType] += house.candyAmount;
            total += house.candyAmount;
        }

        for (int i = 0; i < (int)CandyType.Count; ++i)
        {
            CandyType candyType = (CandyType)i;
            m_candyPrices[candyType] = Mathf.CeilToInt((1.0f - (m_candyAmounts[candyType] / (float)total) * 2) * m_candyPrices[candyType]);
        }
    }

    /// <summary>
    /// Runs every frame but acts only on the street, or in the tutorial while it waits for this
    /// update.
    /// </summary>
    void ProcessTradeQueue()
    {
        if ( GameController.CurrentState != GameController.GameState.Street &&
            (GameController.CurrentState != GameController.GameState.Tutorial || GameController.CurrentTutorialState != GameController.TutorialState.WaitForTreehouseUpdate))
        {
            return;
        }

        m_tradeQueueTimer += Time.deltaTime;
        if (m_tradeQueueTimer < m_tradeQueueProcessInterval)
            return;

        m_tradeQueueTimer = 0;

        if (m_tradeUpdateQueue == null ||
            m_tradeUpdateQueue.Count == 0)
            return;

        // Drains every queued trade in one pass, so trades made between checks all land together.
        while (m_tradeUpdateQueue.Count > 0)
        {
            var tradeInfo = m_tradeUpdateQueue.Dequeue();
            foreach (KeyValuePair<CandyType, CandyInfo> info in tradeInfo)
            {
                // Types whose amount was zero are skipped and keep their price.
                if (info.Value.amount == 0)
                {
                }
                else
                {
                    // The sum is divided as integers, so CeilToInt gets an already-truncated
                    // average. For example, 60 and ceil(45.2) = 46 give (60 + 46) / 2 = 53.
                    int newPrice = Mathf.CeilToInt((m_candyPrices[info.Key] + Mathf.CeilToInt(info.Value.newPrice)) / 2);
                    m_candyPrices[info.Key] = newPrice;
                }
            }
        }

        // Starts from 999 and 0 so that any real price replaces them.
        float newMinCandyPrice = 999;
        float newMaxCandyPrice = 0;
        foreach( var cp in m_candyPrices )
        {
            if( cp.Value < newMinCandyPrice )
            {
                newMinCandyPrice = cp.Value;
            }
            if( cp.Value > newMaxCandyPrice )
            {
                newMaxCandyPrice = cp.Value;
            }
        }
        lowestCandyPrice = newMinCandyPrice;
        highestCandyPrice = newMaxCandyPrice;

        NotificationCenter.DefaultCenter.PostNotification(this, NotificationTypes.onUpdateTradePrices);
        AudioManager.PlayOneShot(m_audioSource, m_pricesUpdatedClip, 0.2f);

        // post trade tutorial
        if (GameController.CurrentState == GameController.GameState.Tutorial && GameController.CurrentTutorialState == GameController.TutorialState.WaitForTreehouseUpdate)
        {
            GameController.SetTutorialState(GameController.TutorialState.PostTradeWalkOff);
        }
    }

    /// <summary>
    /// Builds one CandyInfo table per side, with every pile included, and queues both tables,
    /// player side first.
    /// </summary>
    public static void PerformTrade(CandyPile[] playerOffer, CandyPile[] npcOffer)
    {
        Dictionary<CandyType, CandyInfo> playerTradeInfo = new Dictionary<CandyType, CandyInfo>(CandyTypeEqualityComparer.Default);
        Dictionary<CandyType, CandyInfo> npcTradeInfo = new Dictionary<CandyType, CandyInfo>(CandyTypeEqualityComparer.Default);

        int playerTradeAmount = 0;
        foreach (var pile in playerOffer) {
            playerTradeInfo.Add(pile.candyType, new CandyInfo {
                amount = pile.amount,
                expectedPrice = s_instance.m_candyPrices[pile.candyType],
                totalAmount = s_instance.m_candyAmounts[pile.candyType]
            });
            playerTradeAmount += pile.amount;
        }

        // pct is each type's share of the side's total count; an empty side divides by zero here.
        foreach (var info in playerTradeInfo.Values) {
            info.pct = info.amount / (float)playerTradeAmount;
        }

        int npcTradeAmount = 0;
        foreach (var pile in npcOffer)
        {
            npcTradeInfo.Add(pile.candyType, new CandyInfo
            {
                amount = pile.amount,
                expectedPrice = s_instance.m_candyPrices[pile.candyType],
                totalAmount = s_instance.m_candyAmounts[pile.candyType]
            });
            npcTradeAmount += pile.amount;
        }

        foreach (var info in npcTradeInfo.Values)
        {
            info.pct = info.amount / (float)npcTradeAmount;
        }

        foreach( var info in playerTradeInfo.Values )
        {
	        // Since pct = amount / side total, this reduces to (other side's count) / (this side's
	        // count) and is the same for every type on a side. For example, giving 4 for 2 sets
	        // 0.5 on the giver's types. Zero-amount entries divide 0 by 0, and ProcessTradeQueue
	        // ignores them.
	        info.actualPrice = npcTradeAmount * info.pct / info.amount;
            // Small trades under 10% of the house total count as 10%, which blends 0.1 * actual +
            // 0.9 * expected. For example, 2 of 50 with actual 0.5 and expected 60 gives 54.05.
            if( info.amount / (float)info.totalAmount < 0.10f )
            {

                info.newPrice = (info.actualPrice * (info.totalAmount * 0.1f) + info.expectedPrice * (info.totalAmount * .9f)) / info.totalAmount;
            }
            else
            {
                // Weighted by the share traded: with 10 of 50, actual 0.5 and expected 60, the
                // result is (5 + 2400) / 50 = 48.1.
                info.newPrice = (info.actualPrice * info.amount + info.expectedPrice * (info.totalAmount - info.amount)) / info.totalAmount;
            }
        }

        foreach( var info in npcTradeInfo.Values )
        {
            info.actualPrice = playerTradeAmount * info.pct / info.amount;

            if( info.amount / (float)info.totalAmount < 0.10f )
            {
                info.newPrice = (info.actualPrice * (info.totalAmount * 0.1f) + info.expectedPrice * (info.totalAmount * .9f)) / info.totalAmount;
            }
            else
            {
                info.newPrice = (info.actualPrice * info.amount + info.expectedPrice * (info.totalAmount - info.amount)) / info.totalAmount;
            }
        }

        s_instance.AddTradeToUpdateQueue(playerTradeInfo);
        s_instance.AddTradeToUpdateQueue(npcTradeInfo);
    }

    /// <summary>
    /// Creates the queue on first use; queued entries wait for the next ProcessTradeQueue check.
    /// </summary>
    private void AddTradeToUpdateQueue(Dictionary<CandyType, CandyInfo> tradeInfo)
    {
        if (m_tradeUpdateQueue == null) {
            m_tradeUpdateQueue = new Queue<Dictionary<CandyType, CandyInfo>>();
        }

        m_tradeUpdateQueue.Enqueue(tradeInfo);
    }
}
