using UnityEngine;

/// <summary>
/// Moves a candy's balloon vertically in proportion to where its price sits between the lowest and
/// highest candy prices.
/// </summary>
public class CandyBalloonController : MonoBehaviour
{
	[SpaceAttribute (10)]
	public CandyType					candyType;
	
	[HeaderAttribute ("Y-Axis Range")]
	[Range (0.0f, 10.0f)]
	public float						minHeight;
	[Range (0.0f, 10.0f)]
	public float						maxHeight = 7.0f;
	
	enum BalloonState
	{
		Idle,
		Reposition,
		Count
	}
	
	delegate void UpdateDelegate();
	BalloonState						m_state;
	UpdateDelegate[]					UpdateDelegates;
	
	Vector3								m_newPosition;
	
	#region Unity Functions
	void Awake()
	{
		UpdateDelegates									= new UpdateDelegate[(int)BalloonState.Count];
		UpdateDelegates[(int)BalloonState.Reposition]	= UpdateStateReposition;
		
		m_state											= BalloonState.Idle;
	}
	
	void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver (this, NotificationTypes.onUpdateTradePrices);
		// Starts at a y of 0 until the first price update, so the first reposition glides to local
		// y 0.
		m_newPosition = new Vector3 (transform.localPosition.x, 0, 0);
		
		// want to trigger the animation
		m_state = BalloonState.Reposition;
	}
	
	void OnDestroy()
	{
	}
	
	void Update()
	{
		if (UpdateDelegates[(int)m_state] != null)
		{
			UpdateDelegates[(int)m_state]();
		}
	}
	#endregion
	
	#region Update delegates
	void UpdateStateReposition()
	{
		// reach the destination
		transform.localPosition = Vector3.Lerp (transform.localPosition, m_newPosition, Time.deltaTime * 2.0f);
		if (Vector3.Distance (transform.localPosition, m_newPosition) <= 0.1f)
		{
			transform.localPosition = m_newPosition;
			m_state = BalloonState.Idle;
		}
	}
	#endregion
	
	public void OnUpdateTradePrices()
	{
		int tradePrice = TreehouseController.GetCandyPrice (candyType);
		
		// re-calculate the position which is linearly interpolated across the range of prices; with
		// every price equal the range is empty and the balloon sits at minHeight
		float tradePricePerc = (tradePrice - TreehouseController.instance.lowestCandyPrice) / Mathf.Max(1.0f, TreehouseController.instance.highestCandyPrice - TreehouseController.instance.lowestCandyPrice);
		
		// With min 0 and max 7, a price halfway across the range gives a y of 3.5.
		float yPos = ((maxHeight - minHeight) * tradePricePerc) + minHeight;
		m_newPosition = new Vector3 (transform.localPosition.x, yPos, 0);
		
		// this is to trigger the reposition animation in the update function since this is done exactly once
		m_state = BalloonState.Reposition;
	}
}
