/*
 * Plays clips through a given AudioSource or, when none is given, through a temporary copy of the
 * placeholder source, and removes those copies once they stop. The static instance is set in Awake
 * and cleared in OnDestroy. PlayOneShot reaches the manager through that field, and Update sweeps
 * the generated copies every frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
	private static AudioManager s_instance;

	public AudioSource globalSource;	
	public AudioSource placeholderSound;
	public AudioSource bgmSource;
	public AudioSource ambientSource;

	public AudioClip[] bgmPlaylist;
	public List<AudioSource> generatedSources = new List<AudioSource>();
	
	#region Monobehaviour Functions
	
	void Awake()
	{
		s_instance = this;
	}
	
	void OnDestroy()
	{
		s_instance = null;
	}

	// Use this for initialization
	void Start()
	{

	}

	#endregion


	public static AudioManager Get()
	{
		return s_instance;
	}

	/// <summary>
	/// A null clip returns before anything plays. The volume is set after Play, and only if the
	/// source then reports that it is playing.
	/// </summary>
	public static void PlayOneShot( AudioSource source, AudioClip clip, float volume = 1.0f )
	{
		if( clip == null )
		{
			return;
		}
		
		AudioSource newSource = s_instance.PlayImpl( source, clip );
		if( newSource == null ) 
		{
			return;
		}
		
		if( newSource != null && newSource.isPlaying ) 
		{
			newSource.volume = volume;
		}
	}
	
	/// <summary>
	/// A given source is reused, so its current clip is replaced and restarted. A null source
	/// becomes a clone of the placeholder, which is added to generatedSources.
	/// </summary>
	private AudioSource PlayImpl( AudioSource source, AudioClip clip = null )
	{
		if( source == null )
		{
			AudioSource fallbackSource = GetPlaceholderSource();
			if( fallbackSource == null )
			{
				Debug.LogError( "AudioManager.Play() - source is null and fallback is null" );
				return null;
			}
			
			source = Instantiate( fallbackSource );
			generatedSources.Add( source );
		}

		source.clip = clip;
		source.Play();
		
		return source;
	}
	
	private AudioSource GetPlaceholderSource()
	{
		return placeholderSound;
	}

	void Update()
	{
		CleanGeneratedSources();
	}
	
	private void CleanGeneratedSources()
	{
		// Walks backwards so RemoveAt does not shift unvisited entries. Copies that have stopped,
		// or whose object is already gone, are dropped.
		for( int i = generatedSources.Count - 1; i >= 0; --i )
		{
			if( generatedSources[i] == null || !generatedSources[i].isPlaying )
			{
				if( generatedSources[i] != null )
				{
					DestroyImmediate( generatedSources[i].gameObject );
				}
				generatedSources.RemoveAt( i );
			}
		}
	}
}
