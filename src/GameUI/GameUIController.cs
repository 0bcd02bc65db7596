/*
 * Holds the victory and defeat panels and routes both show calls through one helper, which reveals
 * the chosen panel and then sets Time.timeScale to zero.
 */
using UnityEngine;

namespace DRATETO.GameUI
{
    /// <summary>
    /// In-game end screens. Showing the victory or defeat panel stops time.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class GameUIController : MonoBehaviour
    {
        [SerializeField] private GameObject victoryPanel;
        [SerializeField] private GameObject defeatPanel;

        /// <summary>
        /// Both panels start hidden.
        /// </summary>
        public void Configure(GameObject configuredVictoryPanel, GameObject configuredDefeatPanel)
        {
            victoryPanel = configuredVictoryPanel;
            defeatPanel = configuredDefeatPanel;
            // Both panels are hidden at configuration time, whether or not their parent is active
            // yet.
            victoryPanel.SetActive(false);
            defeatPanel.SetActive(false);
        }

        public void ShowVictory()
        {
            ShowEndPanel(victoryPanel);
        }

        public void ShowDefeat()
        {
            ShowEndPanel(defeatPanel);
        }

        private static void ShowEndPanel(GameObject panel)
        {
            if (panel != null)
            {
                panel.SetActive(true);
            }

            // Time is frozen even when the panel is null, and nothing in this class sets the time
            // scale back.
            Time.timeScale = 0f;
        }
    }
}
