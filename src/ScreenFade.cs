/*
 * Fades a full-screen Image between clear and black through a static instance. FadeOut, FadeIn and
 * FadeOutThenIn set the speed and state. Update then runs that state's handler until the colour is
 * close enough to snap to its end value. Idle has no handler, so the image stays as it is while
 * idle.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]

public class ScreenFade : MonoBehaviour 
{
	//Singleton
	private static ScreenFade s_instance;

	private Image m_fadeImage;
	private FadeState m_state;
	private UpdateDelegate[] m_updateDelegates;
	private bool m_fadeOutThenIn = false;
	private float m_fadeSpeed = 1.5f;
	
	#region Properties
	
	public static FadeState CurrentState 
	{
		get 
		{
			// Callers can wait for Idle to know that a fade has finished.
			return s_instance.m_state;
		}
	}
	
	#endregion

	#region Monobehaviour Functions
	
	void Awake() 
	{	
		s_instance = this;

		m_updateDelegates = new UpdateDelegate[( int )FadeState.Count];
		m_updateDelegates[( int )FadeState.FadeIn] 		= UpdateStateFadeIn;
		m_updateDelegates[( int )FadeState.FadeOut] 	= UpdateStateFadeOut;
	}
	
	void OnDestroy() 
	{
		s_instance = null;
	}

	void Start () 
	{
		m_fadeImage 	= GetComponent<Image>();
		m_state 		= FadeState.Idle;
		m_fadeOutThenIn = false;
	}
	
	void Update() 
	{
		if( m_updateDelegates[( int )m_state] != null )
		{
			m_updateDelegates[( int )m_state]();
		}
	}

	private void UpdateStateFadeIn() 
	{
		// Each frame the Lerp moves a fraction of the way, so alpha only approaches zero; the 0.01
		// threshold ends the fade.
		m_fadeImage.color = Color.Lerp( m_fadeImage.color, Color.clear, Time.deltaTime * m_fadeSpeed );
		
		if( m_fadeImage.color.a <= 0.01f )
		{
			m_fadeImage.color = Color.clear;
			// Disabling the image once it is clear stops it from being drawn.
			m_fadeImage.enabled = false;
			m_fadeOutThenIn = false;
			m_state = FadeState.Idle;
		}
	}

	private void UpdateStateFadeOut() 
	{
		m_fadeImage.color = Color.Lerp( m_fadeImage.color, Color.black, Time.deltaTime * m_fadeSpeed );

		if( m_fadeImage.color.a >= 0.99f )
		{
			m_fadeImage.color = Color.black;
			// After FadeOutThenIn, the black screen goes straight into FadeIn; a plain FadeOut
			// stays black and idle.
			if( m_fadeOutThenIn )
			{
				m_state = FadeState.FadeIn;
			}
			else
			{
				m_state = FadeState.Idle;
			}
		}
	}
	#endregion

	public static void FadeOut( float speed )
	{
		s_instance.m_fadeSpeed = speed;
		s_instance.m_state = FadeState.FadeOut;
		s_instance.m_fadeImage.color = Color.clear;
		s_instance.m_fadeImage.enabled = true;
	}
	
	public static void FadeIn( float speed )
	{
		s_instance.m_fadeSpeed = speed;
		s_instance.m_state = FadeState.FadeIn;
		s_instance.m_fadeImage.enabled = true;
		s_instance.m_fadeImage.color = Color.black;
	}
	
	public static void FadeOutThenIn( float speed )
	{
		s_instance.m_fadeOutThenIn = true;
		
		FadeOut( speed );
	}

	private delegate void UpdateDelegate();

	public enum FadeState 
	{
		Idle = 0,
		FadeIn,
		FadeOut,
		
		Count,
	}
}
