/*
 * Gives each stash its own candy store, with six chocolate bars at the start for the tutorial
 * stash. Interact lets the player or a ChildNPC enter: it sends EnterStash with this stash to the
 * character and logs the attempt. Characters with other tags are ignored.
 */
using UnityEngine;

public class StashEntrance : MonoBehaviour 
{	
	public CharacterCandyManager candyManager;
	public GameObject npcOwner;

    public bool isTutorialStash;
	
	/// <summary>
	/// Created in Start, so candyManager is not set before then.
	/// </summary>
	void Start()
	{
        if (isTutorialStash) {
            candyManager = new CharacterCandyManager(CharacterCandyManager.CharacterType.TutorialStash);
        }
        else
        {
            candyManager = new CharacterCandyManager(CharacterCandyManager.CharacterType.Stash);
        }
        
	}
	
	void Interact( GameObject character )
	{
		string characterName;
		if( character.tag == "Player" )
		{
			PlayerController player = character.GetComponent<PlayerController>();
			characterName = player.name;
		}
		else if( character.tag == "ChildNPC" )
		{
			ChildAgentController childAgent = character.GetComponent<ChildAgentController>();
			characterName = childAgent.name;
		}
        else
        {
            return;
        }
		
		character.SendMessage( "EnterStash", gameObject, SendMessageOptions.DontRequireReceiver );
		Debug.Log( characterName + " attempting to enter stash (" + gameObject.name +  ") at " + gameObject.transform.position.x + "," + gameObject.transform.position.y + "," + gameObject.transform.position.z );
	}
}
