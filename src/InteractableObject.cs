/*
 * Shows a coloured projected circle above this object while the player is within interaction
 * range, or at any distance when alwaysHighlight is set. All instances share a static pool of
 * circles. SpawnProjector reactivates an inactive circle or instantiates the prefab, and releasing
 * a circle only deactivates it. Start reads the range from the player, so an object tagged Player
 * must exist by then.
 */
using UnityEngine;
using System.Collections.Generic;

public class InteractableObject : MonoBehaviour {
	
	static List<GameObject> s_projectorObjPool;
	static Transform s_projectorContainer;
	
	#region Variables
	private PlayerController m_player;

	public InteractableObjectType interactableType;

	public Color highlightColor = Color.green;
    public float yOffset = 2;
    public bool alwaysHighlight;
    private float m_highlightDistance;
    private GameObject m_projector;
    #endregion

    #region Static Projector Functions
    private static GameObject SpawnProjector(Color highlightColor)
	{
		if( s_projectorObjPool == null )
		{
			s_projectorObjPool = new List<GameObject>();
		}
		
		if( s_projectorContainer == null )
		{
			GameObject projectorContainer = GameObject.Find( "ProjectorContainer" ) ?? new GameObject( "ProjectorContainer" ); 
			s_projectorContainer = projectorContainer.transform;
			// When the container has to be found or made again, the pool list starts over and
			// drops references to circles under an earlier container.
			s_projectorObjPool = new List<GameObject>();
			s_projectorContainer.transform.position = Vector3.zero;
		}
		
		foreach( GameObject projectedCircle in s_projectorObjPool )
		{	
			if( !projectedCircle.activeSelf )
			{
                projectedCircle.GetComponent<Projector>().material.color = highlightColor;
				projectedCircle.SetActive( true );
				return projectedCircle;
			}
			
		}
		
		GameObject projectedCircleInstance = GameObject.Instantiate( Resources.Load<GameObject>( "Prefabs/ProjectedCircle" ) );
		// Each circle gets its own copy of the prefab's material, so the colours don't mix and the
		// asset stays as it is.
		projectedCircleInstance.GetComponent<Projector>().material = new Material( projectedCircleInstance.GetComponent<Projector>().material );
		projectedCircleInstance.GetComponent<Projector>().material.color = highlightColor;
		projectedCircleInstance.transform.parent = s_projectorContainer;
		
		s_projectorObjPool.Add( projectedCircleInstance );
		return projectedCircleInstance;
	}
	#endregion

	#region Monobehaviour Functions
	void Start () 
	{
		m_player = GameObject.FindGameObjectWithTag( "Player" ).GetComponent<PlayerController>();
		m_highlightDistance = m_player.interactableDistance;
	}
	
	void Update () 
	{
		// Infinity makes the range check always pass.
		var distance = (alwaysHighlight) ? Mathf.Infinity : m_highlightDistance;
		if( Vector3.Distance( m_player.transform.position, transform.position ) <= distance )
		{
			if( m_projector == null )
			{
				m_projector = SpawnProjector( highlightColor );
			}
			
			// Repositioned every frame so the circle follows the object, yOffset units above it.
			m_projector.transform.position = transform.position + new Vector3( 0, yOffset, 0 );
		}
		else if( m_projector != null )
		{
			m_projector.SetActive( false );
			m_projector = null;
		}
	}

    /// <summary>
    /// Clears alwaysHighlight and returns the circle to the pool.
    /// </summary>
    void OnDisable() {
        alwaysHighlight = false;
       if( m_projector != null )
		{
			m_projector.SetActive( false );
			m_projector = null;
		}
    }
	#endregion
}
