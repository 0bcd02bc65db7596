/*
 * Plays a click sound through a shared GameAudioController whenever the Button on this object is
 * clicked. The listener is attached while the component is enabled and detached when it is
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DRATETO.Modules.Audio
{
    [DisallowMultipleComponent]
    public sealed class ButtonSoundFeedback : MonoBehaviour
    {
        [SerializeField] private Button targetButton;
        [SerializeField] private GameAudioController audioController;

        public void Configure(GameAudioController configuredAudioController)
        {
            targetButton = GetComponent<Button>();
            audioController = configuredAudioController;
        }

        private void OnEnable()
        {
            // Falls back to the Button on this GameObject when none was serialized or configured,
            // so the listener has a target.
            if (targetButton == null)
            {
                targetButton = GetComponent<Button>();
            }

            targetButton.onClick.AddListener(PlayClickSound);
        }

        private void OnDisable()
        {
            targetButton.onClick.RemoveListener(PlayClickSound);
        }

        private void PlayClickSound()
        {
            // Without a controller, the click stays silent.
            if (audioController != null)
            {
                audioController.PlayButtonClick();
            }
        }
    }
}
