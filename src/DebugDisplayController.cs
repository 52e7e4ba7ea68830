using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Collects debug lines from anywhere and shows them on a UI text; lines are kept only while a
/// display shows them.
/// </summary>
public class DebugDisplayController : MonoBehaviour {
    private static DebugDisplayController s_instance;
    private static StringBuilder s_logBuffer = new StringBuilder();

    public Text debugText;

    void Awake() {
        s_instance = this;
    }

    void OnDestroy() {
        if (s_instance != null) {
            s_instance = null;
        }
    }

	// Use this for initialization
	void Start () {
        debugText.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
        // Only update when visible
        if (debugText == null || !debugText.enabled) {
            return;
        }

        // Update text
        debugText.text = s_logBuffer.ToString();
        // Clearing after each display means every line is shown for one frame only.
        s_logBuffer.Remove(0, s_logBuffer.Length);
	}

    public static void Log(string message) {
        if (s_instance == null || s_instance.debugText == null || !s_instance.debugText.enabled) {
            return;
        }
        s_logBuffer.AppendLine(message);
    }
}
