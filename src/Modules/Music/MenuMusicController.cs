/*
 * Loops a single menu track on one AudioSource, starting at the volume saved in PlayerPrefs under
 * the key shared with the in-game music controller. SetMusicVolume clamps a new volume, stores it
 * and applies it at once. The stored value is flushed to disk when the application quits.
 */
using UnityEngine;

namespace DRATETO.Modules.Music
{
    /// <summary>
    /// Keeps atmospheric menu music playing across Start, Settings, and Credits screens.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class MenuMusicController : MonoBehaviour
    {
        private const string MusicVolumeKey = "DRATETO_MusicVolume";
        private const float DefaultMusicVolume = 0.55f;

        [SerializeField]
        private AudioSource musicSource;

        [SerializeField]
        private AudioClip menuMusicClip;

        private float musicVolume = DefaultMusicVolume;

        public void Configure(
            AudioSource configuredMusicSource,
            AudioClip configuredMenuMusicClip)
        {
            musicSource = configuredMusicSource;
            menuMusicClip = configuredMenuMusicClip;
        }

        private void Start()
        {
            musicVolume = PlayerPrefs.GetFloat(MusicVolumeKey, DefaultMusicVolume);
            musicSource.clip = menuMusicClip;
            musicSource.loop = true;
            musicSource.volume = musicVolume;
            musicSource.Play();
        }

        public void SetMusicVolume(float value)
        {
            // Values outside 0..1 are clamped before they are saved, so 1.3 becomes 1 and -0.2
            // becomes 0.
            musicVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(MusicVolumeKey, musicVolume);
            musicSource.volume = musicVolume;
        }

        private void OnApplicationQuit()
        {
            PlayerPrefs.Save();
        }
    }
}
