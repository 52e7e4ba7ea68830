using UnityEngine.SceneManagement;

/// <summary>
/// Moves the application between its scenes.
/// </summary>
public class AppController
{
	/// <summary>
	/// Loads the named scene; the engine swaps it in at the end of the frame.
	/// </summary>
	public static void SwitchScene(string sceneName)
	{
		SceneManager.LoadScene(sceneName);
	}
}
