/*
 * Moves the moon along an arc as the session's length ratio changes and rings a bell when the
 * remaining time first reaches 600, 450 and 300 seconds.
 */
using UnityEngine;
#pragma warning disable 0649

public class MoonController : MonoBehaviour {
    [Header("Audio Hooks")]
    public AudioClip bellClip;

    private AudioSource audioSource;
    
    private bool played600 = false;
    private bool played450 = false;
    private bool played300 = false;

    private void Start() {
        audioSource = GetComponent<AudioSource>();
    }

    void Update() {
        float currTimeRemaining = GameController.instance.currSessionRemaining;
        float currTimePercentage = GameController.instance.currSessionLength / GameController.instance.gameSessionLength;

        // Lerp clamps, so x runs from 0 to 65. The sine lifts y from -228 to a peak of -215.5 at
        // ratio 0.5.
        transform.position = new Vector3(Mathf.Lerp(0f, 65f, currTimePercentage), -228f + Mathf.Sin(currTimePercentage * Mathf.PI) * 12.5f, 40f);
        
        // Because of the else-if chain, at most one bell rings per frame. If the time drops below
        // several marks at once, they ring on the frames that follow.
        if (!played600 && currTimeRemaining <= 600f) {
            played600 = true;
            AudioManager.PlayOneShot(audioSource, bellClip, 1f);
        } else if (!played450 && currTimeRemaining <= 450f) {
            played450 = true;
            AudioManager.PlayOneShot(audioSource, bellClip, 1f);
        } else if (!played300 && currTimeRemaining <= 300f) {
            played300 = true;
            AudioManager.PlayOneShot(audioSource, bellClip, 1f);
        }
    }
}
