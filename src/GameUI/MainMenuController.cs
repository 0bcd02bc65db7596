/*
 * Drives the main menu: Awake resets the time scale and fills in any missing settings references
 * by looking them up under the scene's MainMenuCanvas. It then hooks the Play, Exit, Settings and
 * Close buttons to handlers, and OnDestroy later unhooks them. Play and Exit wait a short
 * real-time delay in a coroutine before loading the gameplay scene or quitting. The settings panel
 * is only shown or hidden by toggling its active state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace DRATETO.GameUI
{
    /// <summary>
    /// MainMenu screen controller.
    /// Attach this to MainMenuPanel (or the Canvas root) in the MainMenuScene.
    /// Wire the Play, Exit, and Settings buttons in the Inspector.
    /// </summary>
    public sealed class MainMenuController : MonoBehaviour
    {
        /// <summary>
        /// Passed to SceneManager.LoadScene, so it must match the name of a scene included in the
        /// build.
        /// </summary>
        [SerializeField] private string gameplaySceneName = "SampleScene";

        [SerializeField] private Button playButton;
        [SerializeField] private Button exitButton;

        [SerializeField] private Button settingsButton;
        [SerializeField] private Button closeSettingsButton;
        [SerializeField] private GameObject settingsPanel;

        /// <summary>
        /// Child name looked for directly under MainMenuCanvas when settingsPanel has no reference.
        /// </summary>
        private const string SettingsPanelObjectName = "GameSettingsPanel";

        private void Awake()
        {
            // Guarantee the game is unpaused when the player returns to this screen.
            Time.timeScale = 1f;

            // The lookup runs before any listener is added, so buttons found by name get their
            // handlers too.
            BindSettingsReferences();

            if (playButton != null)
            {
                playButton.onClick.AddListener(StartGame);
            }

            if (exitButton != null)
            {
                exitButton.onClick.AddListener(QuitGame);
            }

            if (settingsButton != null)
            {
                settingsButton.onClick.AddListener(OpenSettings);
            }

            if (closeSettingsButton != null)
            {
                closeSettingsButton.onClick.AddListener(CloseSettings);
            }

            if (settingsPanel != null)
            {
                // The panel starts hidden whether it was assigned in the Inspector or found by
                // name.
                settingsPanel.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            // Removes the handlers Awake added, from whichever buttons the fields hold at
            // destruction time.
            if (playButton != null)
            {
                playButton.onClick.RemoveListener(StartGame);
            }

            if (exitButton != null)
            {
                exitButton.onClick.RemoveListener(QuitGame);
            }

            if (settingsButton != null)
            {
                settingsButton.onClick.RemoveListener(OpenSettings);
            }

            if (closeSettingsButton != null)
            {
                closeSettingsButton.onClick.RemoveListener(CloseSettings);
            }
        }

        /// <summary>
        /// Try and find the settings button, close button and panel by name when
        /// the serialised references are empty.
        /// </summary>
        private void BindSettingsReferences()
        {
            // Every lookup below depends on this root child; without a MainMenuCanvas none of the
            // three references is filled in, including the settings button, which is searched
            // under this object rather than under the canvas.
            Transform menuCanvas = transform.root.Find("MainMenuCanvas");
            if (menuCanvas == null)
            {
                return;
            }

            if (settingsPanel == null)
            {
                Transform panelTransform = menuCanvas.Find(SettingsPanelObjectName);
                if (panelTransform != null)
                {
                    settingsPanel = panelTransform.gameObject;
                }
            }

            if (settingsButton == null)
            {
                Transform btnTransform = transform.Find("SettingsButton");
                if (btnTransform != null)
                {
                    settingsButton = btnTransform.GetComponent<Button>();
                }
            }

            // The close button is searched inside the panel, so it can only be found once a panel
            // reference exists, which is why the panel lookup comes first.
            if (closeSettingsButton == null && settingsPanel != null)
            {
                Transform closeTransform = settingsPanel.transform.Find("SettingsCard/CloseSettingsButton");
                if (closeTransform != null)
                {
                    closeSettingsButton = closeTransform.GetComponent<Button>();
                }
            }
        }

        private void StartGame()
        {
            Time.timeScale = 1f;
            // WaitForSecondsRealtime ignores timeScale, so the 0.12 s delay passes even at a zero
            // time scale, and the time scale of 1 carries over into the loaded scene.
            StartCoroutine(StartGameAfterClick());
        }

        private System.Collections.IEnumerator StartGameAfterClick()
        {
            yield return new WaitForSecondsRealtime(0.12f);
            SceneManager.LoadScene(gameplaySceneName);
        }

        /// <summary>
        /// Allows references to be injected after the menu is built so they
        /// point to the live objects.
        /// </summary>
        public void ConfigureSettings(Button openButton, GameObject panel, Button closeButton)
        {
            // OpenSettings and CloseSettings read settingsPanel at click time, so a new panel is
            // used at once; button listeners are only added in Awake.
            settingsButton = openButton;
            settingsPanel = panel;
            closeSettingsButton = closeButton;
        }

        private void OpenSettings()
        {
            if (settingsPanel != null)
            {
                settingsPanel.SetActive(true);
            }
        }

        private void CloseSettings()
        {
            if (settingsPanel != null)
            {
                settingsPanel.SetActive(false);
            }
        }

        private void QuitGame()
        {
            StartCoroutine(QuitAfterClick());
        }

        private System.Collections.IEnumerator QuitAfterClick()
        {
            yield return new WaitForSecondsRealtime(0.12f);
            // Application.Quit does nothing while playing inside the Unity Editor.
            Application.Quit();
        }
    }
}
