/*
 * Gives the player one rock through an AddRock message, then destroys itself; other characters are
 * ignored.
 */
using UnityEngine;

public class Rock : MonoBehaviour {
	
	void Interact( GameObject character )
	{
		if (character.tag != "Player") {
			return;
		}
		character.SendMessage("AddRock", 1, SendMessageOptions.DontRequireReceiver);
		Destroy( gameObject );
	}
}
