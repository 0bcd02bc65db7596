/*
 * Connects settings-menu sliders and a toggle to master, music and effects volume and to
 * fullscreen, saving each change to PlayerPrefs and applying it at once. Awake attaches the UI
 * listeners. Start loads saved values into the widgets without firing those listeners, then
 * applies them. OnDestroy detaches the listeners. Master volume goes to the global AudioListener,
 * music volume to the first menu and horror music controllers found in the scene, and effects
 * volume to the GameAudioController, which stores it again under the same key.
 */
using UnityEngine;
using UnityEngine.UI;
using DRATETO.Modules.Music;

namespace DRATETO.Modules.Audio
{
    [DisallowMultipleComponent]
    public sealed class GameSettingsController : MonoBehaviour
    {
        private const string MasterVolumeKey = "DRATETO_MasterVolume";
        private const string MusicVolumeKey = "DRATETO_MusicVolume";
        /// <summary>
        /// This is the same key string that GameAudioController loads in its Awake, so both
        /// components agree on the saved effects level.
        /// </summary>
        private const string EffectsVolumeKey = "DRATETO_EffectsVolume";
        private const string FullscreenKey = "DRATETO_Fullscreen";
        private const float DefaultMasterVolume = 1f;
        /// <summary>
        /// These defaults are returned only when a key has never been stored. The effects default
        /// matches GameAudioController's.
        /// </summary>
        private const float DefaultMusicVolume = 0.55f;
        private const float DefaultEffectsVolume = 0.8f;

        [SerializeField] private Slider masterVolumeSlider;
        [SerializeField] private Slider musicVolumeSlider;
        [SerializeField] private Slider effectsVolumeSlider;
        [SerializeField] private Toggle fullscreenToggle;
        [SerializeField] private GameAudioController audioController;

        private float masterVolume = DefaultMasterVolume;
        private float musicVolume = DefaultMusicVolume;
        private float effectsVolume = DefaultEffectsVolume;

        public void Configure(
            Slider configuredMasterSlider,
            Slider configuredMusicSlider,
            Slider configuredEffectsSlider,
            Toggle configuredFullscreenToggle,
            GameAudioController configuredAudioController)
        {
            masterVolumeSlider = configuredMasterSlider;
            musicVolumeSlider = configuredMusicSlider;
            effectsVolumeSlider = configuredEffectsSlider;
            fullscreenToggle = configuredFullscreenToggle;
            audioController = configuredAudioController;
        }

        private void Awake()
        {
            // Awake dereferences all four widgets, so Configure or the inspector must assign every
            // one before this object wakes.
            masterVolumeSlider.onValueChanged.AddListener(SetMasterVolume);
            musicVolumeSlider.onValueChanged.AddListener(SetMusicVolume);
            effectsVolumeSlider.onValueChanged.AddListener(SetEffectsVolume);
            fullscreenToggle.onValueChanged.AddListener(SetFullscreen);
        }

        private void Start()
        {
            masterVolume = PlayerPrefs.GetFloat(MasterVolumeKey, DefaultMasterVolume);
            musicVolume = PlayerPrefs.GetFloat(MusicVolumeKey, DefaultMusicVolume);
            effectsVolume = PlayerPrefs.GetFloat(EffectsVolumeKey, DefaultEffectsVolume);
            // Fullscreen is stored as an int, 1 for on and 0 for off. Without a saved value, the
            // current screen mode becomes the default.
            bool fullscreen = PlayerPrefs.GetInt(FullscreenKey, Screen.fullScreen ? 1 : 0) == 1;

            // SetValueWithoutNotify moves the widgets without invoking the Set* listeners, so
            // loading does not write the same values straight back to PlayerPrefs.
            masterVolumeSlider.SetValueWithoutNotify(masterVolume);
            musicVolumeSlider.SetValueWithoutNotify(musicVolume);
            effectsVolumeSlider.SetValueWithoutNotify(effectsVolume);
            fullscreenToggle.SetIsOnWithoutNotify(fullscreen);

            ApplyMasterVolume();
            ApplyMusicVolume();
            ApplyEffectsVolume();
            Screen.fullScreen = fullscreen;
        }

        private void OnDestroy()
        {
            masterVolumeSlider.onValueChanged.RemoveListener(SetMasterVolume);
            musicVolumeSlider.onValueChanged.RemoveListener(SetMusicVolume);
            effectsVolumeSlider.onValueChanged.RemoveListener(SetEffectsVolume);
            fullscreenToggle.onValueChanged.RemoveListener(SetFullscreen);
        }

        private void SetMasterVolume(float value)
        {
            // Clamping keeps out-of-range input in 0..1 before it is stored and applied, so a
            // value of 1.3 is saved as 1.
            masterVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(MasterVolumeKey, masterVolume);
            ApplyMasterVolume();
        }

        private void SetMusicVolume(float value)
        {
            musicVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(MusicVolumeKey, musicVolume);
            ApplyMusicVolume();
        }

        private void SetEffectsVolume(float value)
        {
            effectsVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(EffectsVolumeKey, effectsVolume);
            ApplyEffectsVolume();
        }

        private void SetFullscreen(bool value)
        {
            PlayerPrefs.SetInt(FullscreenKey, value ? 1 : 0);
            // The change is applied immediately, and the stored int is what Start reads on the
            // next load.
            Screen.fullScreen = value;
        }

        private void ApplyMasterVolume()
        {
            // AudioListener.volume scales every sound in the scene, music and effects included.
            AudioListener.volume = masterVolume;
        }

        private void ApplyMusicVolume()
        {
            // Each call searches the scene, inactive objects included, and updates only the first
            // instance of each music controller type, skipping any type that is absent. This
            // search runs on every music slider change.
            MenuMusicController menuMusic = FindFirstObjectByType<MenuMusicController>(FindObjectsInactive.Include);
            if (menuMusic != null)
            {
                menuMusic.SetMusicVolume(musicVolume);
            }

            HorrorMusicController horrorMusic = FindFirstObjectByType<HorrorMusicController>(FindObjectsInactive.Include);
            if (horrorMusic != null)
            {
                horrorMusic.SetMusicVolume(musicVolume);
            }
        }

        private void ApplyEffectsVolume()
        {
            if (audioController != null)
            {
                // The controller clamps the value and stores it again under the same key.
                audioController.SetEffectsVolume(effectsVolume);
            }
        }

        private void OnApplicationQuit()
        {
            // Save writes to disk the values staged by the SetFloat and SetInt calls in this class
            // and in GameAudioController.
            PlayerPrefs.Save();
        }
    }
}
