/*
 * A pooled candy pickup that rests on the terrain and, when collected, flies up and into a target.
 * Spawn reactivates an inactive instance of the same CandyType from a static per-type pool;
 * otherwise it loads the prefab under a shared container. Each frame, Update runs the handler for
 * the current state. FlyTo starts FlyAway, a rise of 3 units, which hands over to FlyIn, where the
 * candy accelerates and shrinks toward the target. FlyIn ends either in Destroy, which deactivates
 * the candy for reuse, or in FlyOut, which throws it back out until OnCollisionEnter returns it to
 * Idle on the terrain.
 */
using UnityEngine;
using System.Collections.Generic;

public class DroppedCandy : MonoBehaviour 
{	
	/// <summary>
	/// One list per CandyType. Instances stay listed while inactive so that Spawn can reactivate
	/// them.
	/// </summary>
	private static Dictionary< CandyType, List<DroppedCandy>> s_candyObjPool; 
	private static Transform s_candyContainer;

	#region Variables
	public CandyType candyType;
	public bool canCollect;
    private float m_cooldownTimer;
    /// <summary>
    /// Seconds after a FlyOut landing before Idle sets canCollect back to true.
    /// </summary>
    private float m_collectCooldown = 1.0f;
    private float m_flySpeed = 7f;
    private float m_currSpeed = 7f;
    private float m_flyAwaySpeed = 4f;

	private GameObject m_flyDestination;
	private Vector3 m_flyAwayDestination;
    private Vector3 m_collectedScale = new Vector3(0.01f, 0.01f, 0.01f);

	private bool m_destroy;

	private DroppedCandyState m_state;
	private Vector3 m_originalScale;

	private UpdateDelegate[] updateDelegates;
	#endregion
	
	#region Properties
	private Transform m_transform;
	private int m_terrainLayer;
    #endregion

    public static DroppedCandy Spawn(CandyType candyType, Vector3 spawnPoint)
    {
		if( s_candyObjPool == null )
		{
			s_candyObjPool = new Dictionary< CandyType, List< DroppedCandy > >( CandyTypeEqualityComparer.Default );
		}
		
		if( !s_candyObjPool.ContainsKey( candyType ) )
		{
			s_candyObjPool.Add( candyType, new List<DroppedCandy>() );
		}
		
		if( s_candyContainer == null )
		{
			// Reuses a container already in the scene with this name, or creates one.
			GameObject candyContainer = GameObject.Find( "DroppedCandyContainer" ) ?? new GameObject( "DroppedCandyContainer" ); 
			s_candyContainer = candyContainer.transform;
			s_candyContainer.transform.position = Vector3.zero;
		}
		
		foreach( DroppedCandy candy in s_candyObjPool[ candyType ] )
		{
			// Reactivation resets position, rotation and the Rigidbody to a falling state, with
			// only rotation frozen, so the candy drops again from spawnPoint.
			if( !candy.gameObject.activeSelf )
			{
				candy.transform.position = spawnPoint;
                candy.transform.localRotation = Quaternion.identity;
				candy.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
				candy.GetComponent<Rigidbody>().detectCollisions = true;
				candy.GetComponent<Rigidbody>().isKinematic = false;
                candy.GetComponent<Rigidbody>().velocity = Vector3.zero;
                candy.gameObject.SetActive(true);
               
				return candy;
			}
			
		}
        
        // The path is built from the enum name, so each CandyType needs a prefab of that name
        // under Resources/Prefabs/Candy.
        GameObject instance = Instantiate( Resources.Load<GameObject>( "Prefabs/Candy/" + candyType.ToString() ), spawnPoint, Quaternion.identity ) as GameObject;
		instance.transform.parent = s_candyContainer;		
		s_candyObjPool[ candyType ].Add( instance.GetComponent<DroppedCandy>() );
		return instance.GetComponent<DroppedCandy>();
    }

	private void Awake() 
	{
        // Handlers are indexed by the state's integer value, so the array length comes from
        // DroppedCandyState.Count.
        updateDelegates = new UpdateDelegate[( int )DroppedCandyState.Count];
		updateDelegates[( int )DroppedCandyState.Idle] = UpdateStateIdle;
		updateDelegates[( int )DroppedCandyState.FlyAway] = UpdateStateFlyAway;
		updateDelegates[( int )DroppedCandyState.FlyIn] = UpdateStateFlyIn;
		updateDelegates[( int )DroppedCandyState.FlyOut] = UpdateStateFlyOut;
		updateDelegates[( int )DroppedCandyState.Destroy] = UpdateStateDestroy;
		
		m_terrainLayer = LayerMask.NameToLayer( "Terrain" );
	}
	
	void OnDestroy()
	{
		// Removes the key when its list empties and clears the dictionary when no keys remain; the
		// next Spawn then rebuilds both.
		s_candyObjPool[ candyType ].Remove( this );
		if( s_candyObjPool[ candyType ].Count == 0 )
		{
			s_candyObjPool[ candyType ] = null;
			s_candyObjPool.Remove( candyType );
		}
		
		if( s_candyObjPool.Keys.Count == 0 )
		{
			s_candyObjPool = null;
		}
	}
	
	private void Start () 
	{
		m_transform = transform;
		// The prefab scale, restored by Destroy and FlyOut after FlyIn has shrunk the candy.
		m_originalScale = m_transform.localScale;
	}
	
	public void Initialize( CandyType type )
	{
		candyType = type;
		m_state = DroppedCandyState.Idle;
		canCollect = true;
	}
	
	private void OnCollisionEnter( Collision col ) 
	{
		// Landing on the Terrain layer freezes the body in place. Only a landing from FlyOut also
		// restores the scale, returns to Idle and restarts the collect cooldown.
		if( col.gameObject.layer == m_terrainLayer )
		{
			GetComponent<Rigidbody>().isKinematic = true;
            GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            if ( m_state == DroppedCandyState.FlyOut ) {
                m_transform.localScale = m_originalScale;
                m_state = DroppedCandyState.Idle;
                m_currSpeed = m_flySpeed;
                m_cooldownTimer = m_collectCooldown;
            }
		}
	}

	private void Update () 
	{
		if( updateDelegates[( int )m_state] != null )
		{
			updateDelegates[( int )m_state]();
		}
	}
	
	public void FlyTo( GameObject endPoint, bool destroy = true )
	{
        // Kinematic and without collisions, the body follows the scripted flight undisturbed by
        // physics. It first rises to 3 units above its current position. With destroy false, the
        // candy is thrown back out instead of being pooled.
        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<Rigidbody>().velocity = Vector3.zero;
		m_flyDestination = endPoint;
        m_flyAwayDestination = transform.position + Vector3.up * 3;
		m_destroy = destroy;
		GetComponent<Rigidbody>().detectCollisions = false;
		
		m_state = DroppedCandyState.FlyAway;
		canCollect = false;
        // Reset so each flight starts at the fly speed and its acceleration from zero.
        accumulatedSpeed = 0;
        m_currSpeed = m_flySpeed;

	}
	
    private void UpdateStateIdle() {
        m_cooldownTimer -= Time.deltaTime;
        if ( m_cooldownTimer <= 0) {
            canCollect = true;
        }
    }

	private void UpdateStateFlyAway() 
	{ 
		if( Vector3.Distance( m_transform.position, m_flyAwayDestination ) <= 0.1f )
		{
			m_state = DroppedCandyState.FlyIn;
		}
		else
		{
			// Each frame the Lerp covers a fraction of the remaining distance, so the motion eases
			// in and the state switches once it is within 0.1 units.
			m_transform.position = Vector3.Lerp( m_transform.position, m_flyAwayDestination, Time.deltaTime * m_flyAwaySpeed );
		}
	}
	
    private float accumulatedSpeed;
	private void UpdateStateFlyIn() 
	{
		// The target's position is read every frame, so the candy follows a moving target.
		if( Vector3.Distance( m_transform.position, m_flyDestination.transform.position ) <= 0.2f )
		{
			if( m_destroy )
			{
				m_state = DroppedCandyState.Destroy;
			}
			else
			{
				m_state = DroppedCandyState.FlyOut;
				
				// Restores full physics with no constraints and an upward impulse of 5 along its
				// local up.
				GetComponent<Rigidbody>().detectCollisions = true;
				GetComponent<Rigidbody>().isKinematic = false;
				GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
				GetComponent<Rigidbody>().AddRelativeForce( Vector3.up * 5.0f, ForceMode.Impulse );
			}
		}
		else
		{
            // Speed grows by the time accumulated so far, so it rises faster each frame. At 60
            // fps, the starting 7 gains about 0.017, then 0.033, then 0.05.
            accumulatedSpeed += Time.deltaTime;
            m_currSpeed += accumulatedSpeed;

			m_transform.position = Vector3.Lerp( m_transform.position, m_flyDestination.transform.position, Time.deltaTime * m_currSpeed );
			m_transform.localScale = Vector3.Lerp( m_transform.localScale, m_collectedScale, Time.deltaTime * 2 );
		}
	}
	
	private void UpdateStateFlyOut() 
	{
		m_transform.localScale = Vector3.Lerp( m_transform.localScale, m_originalScale, Time.deltaTime * 2 );
	}
	
	private void UpdateStateDestroy() 
	{
		// Restores full scale before deactivating, so a reused instance starts at full size.
		m_transform.localScale = m_originalScale;
        gameObject.SetActive(false);
	}

	private delegate void UpdateDelegate();

	private enum DroppedCandyState
	{
		Idle = 0,
		FlyAway,
		FlyIn,
		Destroy,
		FlyOut,
		Count,
	}
}
