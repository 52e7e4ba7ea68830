using InControl;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 0649

public class MainMenuController : MonoBehaviour {
    [Header("Canvases")]
    public GameObject mainMenuCanvas;
    public GameObject instructionsCanvas;
    public GameObject creditsCanvas;

    [Space(10)]
    public Button[] menuItems;
    private int m_selectedMenuItem = 0;

    private InputDevice m_currInput;

    public enum MenuScreen { MainMenu, Instructions, Credits }
    private MenuScreen m_currentScreen = MenuScreen.MainMenu;

    private void Start() {
        m_currInput = InputManager.ActiveDevice;
        InputManager.OnActiveDeviceChanged += InputManager_OnActiveDeviceChanged;
        m_currentScreen = MenuScreen.MainMenu;
    }

    private void OnDestroy() {
        InputManager.OnActiveDeviceChanged -= InputManager_OnActiveDeviceChanged;
    }

    private void InputManager_OnActiveDeviceChanged(InputDevice obj) {
        m_currInput = obj;
    }

    public void PlayGame() {
        AppController.SwitchScene("PrototypeLevel");
    }

    public void ShowInstructions() {
        m_currentScreen = MenuScreen.Instructions;
    }

    public void ShowCredits() {
        m_currentScreen = MenuScreen.Credits;
    }

    public void ExitGame() {
        #if !UNITY_EDITOR
        Application.Quit();
        #endif
    }

    void Update() {
        if (m_currInput.Action2.WasPressed && m_currentScreen != MenuScreen.MainMenu) {
            m_currentScreen = MenuScreen.MainMenu;
        } else if (m_currentScreen == MenuScreen.MainMenu) {
            if (m_currInput.Action1.WasPressed) {
                menuItems[m_selectedMenuItem].onClick.Invoke();
            } else if (m_currInput.Direction.Down.WasPressed) {
                m_selectedMenuItem++;
                SetSelectedMenuItem();
            } else if (m_currInput.Direction.Up.WasPressed) {
                m_selectedMenuItem--;
                SetSelectedMenuItem();
            }

            m_selectedMenuItem = Mathf.Clamp(m_selectedMenuItem, 0, menuItems.Length - 1);
        }

        SetCurrentScreen();
    }

    private void SetCurrentScreen() {
        bool firstShow = !mainMenuCanvas.activeSelf && m_currentScreen == MenuScreen.MainMenu;

        mainMenuCanvas.SetActive(m_currentScreen == MenuScreen.MainMenu);
        instructionsCanvas.SetActive(m_currentScreen == MenuScreen.Instructions);
        creditsCanvas.SetActive(m_currentScreen == MenuScreen.Credits);

        if (firstShow) {
            SetSelectedMenuItem();
        }
    }

    private void SetSelectedMenuItem() {
        m_selectedMenuItem = Mathf.Clamp(m_selectedMenuItem, 0, menuItems.Length - 1);
        menuItems[m_selectedMenuItem].Select();
    }
}
