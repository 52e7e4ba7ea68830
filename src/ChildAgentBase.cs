/*
 * Shows a character's emotional state by swapping its eye material for one loaded from the path
 * set for that state.
 */
using UnityEngine;

public class ChildAgentBase : MonoBehaviour
{
	public CharacterCandyManager		candyManager;

	[HeaderAttribute ("Trade Emotion")]
	public EmotionalState				emotionalState			= EmotionalState.Normal;
	public GameObject					eyeObject;
	public string						happyEyesMaterialName	= "Art/Models/Characters/Materials/eye happy";
	public string						sadEyesMaterialName		= "Art/Models/Characters/Materials/eye sad";
	public string						normalEyesMaterialName	= "Art/Models/Characters/Materials/eye open";

	public enum EmotionalState
	{
		Normal,
		Sad,
		Happy,
		Count
	}
	
	public void SetEmotionalState (EmotionalState emoState)
	{
		emotionalState = emoState;
		
		// Normal, and any value other than Happy or Sad, uses the normal-eyes path.
		string path = normalEyesMaterialName;
		if (emotionalState == EmotionalState.Happy)
		{
			path = happyEyesMaterialName;
		}
		else if (emotionalState == EmotionalState.Sad)
		{
			path = sadEyesMaterialName;
		}
		
		// Paths are resolved under a Resources folder; a path that finds nothing loads null.
		eyeObject.GetComponent<Renderer>().material = Resources.Load<Material> (path);
	}
}
