/*
 * Plays one looping track for each game phase (exploration, ritual and chase) by switching between
 * two AudioSources and crossfading from the old one to the new. A phase change comes from the
 * initial check in Start, from the RitualCompleted event subscribed in OnEnable, or from Update
 * polling the FinalChaseController. Update also pauses both sources while timeScale is zero. The
 * music volume is loaded from and saved to PlayerPrefs. It is set directly when no fade is
 * running, and otherwise it is the target the fade moves toward.
 */
using System.Collections;
using DRATETO.Modules.FinalChase;
using DRATETO.Modules.Relics;
using UnityEngine;
using UnityEngine.UI;

namespace DRATETO.Modules.Music
{
    /// <summary>
    /// Runtime horror music director for the main game.
    /// It crossfades between peaceful exploration, ritual, and chase themes.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class HorrorMusicController : MonoBehaviour
    {
        /// <summary>
        /// This key and default match MenuMusicController, so a volume set in the menu carries over
        /// into the game, and the other way round.
        /// </summary>
        private const string MusicVolumeKey = "DRATETO_MusicVolume";
        private const float DefaultMusicVolume = 0.55f;

        /// <summary>
        /// None is the starting value of currentPhase, so the first PlayTrack call for any real
        /// phase goes ahead.
        /// </summary>
        private enum MusicPhase
        {
            None,
            Exploration,
            Ritual,
            Chase
        }

        [SerializeField]
        private RelicsController relicsController;

        [SerializeField]
        private FinalChaseController finalChaseController;

        [SerializeField]
        private AudioSource firstMusicSource;

        [SerializeField]
        private AudioSource secondMusicSource;

        [SerializeField]
        private AudioClip explorationClip;

        [SerializeField]
        private AudioClip ritualClip;

        [SerializeField]
        private AudioClip chaseClip;

        [SerializeField]
        private Slider musicVolumeSlider;

        [SerializeField, Range(0f, 1f)]
        private float musicVolume = DefaultMusicVolume;

        [SerializeField, Min(0.1f)]
        private float crossfadeDuration = 2.25f;

        /// <summary>
        /// This is the source currently carrying the track. It stays null until the first crossfade
        /// begins, which makes firstMusicSource the first one used.
        /// </summary>
        private AudioSource activeSource;
        /// <summary>
        /// This is non-null while a fade is running. ApplyMusicVolume checks it so it does not
        /// overwrite volumes the fade is driving.
        /// </summary>
        private Coroutine crossfadeCoroutine;
        private MusicPhase currentPhase;
        /// <summary>
        /// Holds the last pause state sent to the sources, so Pause and UnPause are called only
        /// when that state changes.
        /// </summary>
        private bool sourcesPaused;

        public void Configure(
            RelicsController configuredRelics,
            FinalChaseController configuredFinalChase,
            AudioSource configuredFirstSource,
            AudioSource configuredSecondSource,
            AudioClip configuredExplorationClip,
            AudioClip configuredRitualClip,
            AudioClip configuredChaseClip,
            Slider configuredVolumeSlider)
        {
            relicsController = configuredRelics;
            finalChaseController = configuredFinalChase;
            firstMusicSource = configuredFirstSource;
            secondMusicSource = configuredSecondSource;
            explorationClip = configuredExplorationClip;
            ritualClip = configuredRitualClip;
            chaseClip = configuredChaseClip;
            musicVolumeSlider = configuredVolumeSlider;
        }

        private void OnEnable()
        {
            // The event subscription is made only in play mode, and OnDisable uses the same guard
            // so subscribe and unsubscribe stay paired.
            if (!Application.isPlaying)
                return;

            if (relicsController != null)
                relicsController.RitualCompleted += PlayRitualMusic;
        }

        private void OnDisable()
        {
            if (!Application.isPlaying)
                return;

            if (relicsController != null)
                relicsController.RitualCompleted -= PlayRitualMusic;

            if (crossfadeCoroutine != null)
            {
                StopCoroutine(crossfadeCoroutine);
                crossfadeCoroutine = null;
            }
        }

        /// <summary>
        /// The saved volume is loaded before any track starts, so the first fade aims at it. Ritual
        /// music takes precedence over exploration. The chase check runs afterwards, so if a chase
        /// is already under way a second crossfade replaces the first at once.
        /// </summary>
        private void Start()
        {
            musicVolume = PlayerPrefs.GetFloat(MusicVolumeKey, DefaultMusicVolume);

            if (musicVolumeSlider != null)
                musicVolumeSlider.SetValueWithoutNotify(musicVolume);

            ApplyMusicVolume();

            if (relicsController != null && relicsController.IsRitualCompleted)
                PlayRitualMusic();
            else
                PlayExplorationMusic();

            if (finalChaseController != null && finalChaseController.IsChaseStarted)
                PlayChaseMusic();
        }

        private void Update()
        {
            // Pausing follows timeScale. The crossfade runs on unscaled time, so a fade in
            // progress keeps changing volumes while the sources are paused.
            var shouldPause = Time.timeScale <= 0f;

            if (shouldPause != sourcesPaused)
            {
                sourcesPaused = shouldPause;
                PauseSource(firstMusicSource, sourcesPaused);
                PauseSource(secondMusicSource, sourcesPaused);
            }

            // The chase is polled rather than received as an event. The phase comparison stops
            // PlayChaseMusic from being requested again every frame, and nothing switches while
            // the game is paused.
            if (!shouldPause && finalChaseController != null &&
                finalChaseController.IsChaseStarted && currentPhase != MusicPhase.Chase)
                PlayChaseMusic();
        }

        /// <summary>
        /// The value is clamped to 0..1 and stored in PlayerPrefs, which are written to disk on
        /// quit. It is applied straight away unless a fade is running, in which case the fade
        /// carries it.
        /// </summary>
        public void SetMusicVolume(float value)
        {
            musicVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(MusicVolumeKey, musicVolume);
            ApplyMusicVolume();
        }

        private void PlayExplorationMusic()
        {
            PlayTrack(explorationClip, MusicPhase.Exploration);
        }

        private void PlayRitualMusic()
        {
            PlayTrack(ritualClip, MusicPhase.Ritual);
        }

        private void PlayChaseMusic()
        {
            PlayTrack(chaseClip, MusicPhase.Chase);
        }

        private void PlayTrack(AudioClip clip, MusicPhase phase)
        {
            // A request for the phase that is already current is ignored. currentPhase is set
            // before the clip and source checks, so a phase whose clip or sources are missing is
            // still marked current and is not retried.
            if (currentPhase == phase)
                return;

            currentPhase = phase;

            if (clip == null)
            {
                Debug.LogWarning(
                    $"DRATETO Music: the {phase} track is not assigned. " +
                    "Import the selected music files and run Tools > DRATETO > Music > Setup Music again.");
                return;
            }

            if (firstMusicSource == null || secondMusicSource == null)
            {
                Debug.LogError("DRATETO Music: both AudioSource components must be configured.");
                return;
            }

            // If a fade is interrupted, the source that was fading out becomes the new incoming
            // source and restarts from silence. The partly faded-in source then fades out from
            // whatever volume it had reached.
            if (crossfadeCoroutine != null)
            {
                StopCoroutine(crossfadeCoroutine);
                crossfadeCoroutine = null;
            }

            // The sources alternate: null picks the first, the first picks the second, and the
            // second picks the first again.
            var incomingSource = activeSource == null
                ? firstMusicSource
                : activeSource == firstMusicSource
                    ? secondMusicSource
                    : firstMusicSource;

            var outgoingSource = activeSource;

            // The incoming source is stopped before the clip is swapped, so the new track starts
            // from its beginning at zero volume.
            incomingSource.Stop();
            incomingSource.clip = clip;
            incomingSource.loop = true;
            incomingSource.volume = 0f;
            incomingSource.Play();
            activeSource = incomingSource;

            crossfadeCoroutine = StartCoroutine(CrossfadeMusic(outgoingSource, incomingSource));
        }

        private IEnumerator CrossfadeMusic(AudioSource outgoingSource, AudioSource incomingSource)
        {
            // The outgoing source fades from its actual volume rather than from musicVolume, which
            // keeps an interrupted fade smooth. On the very first track there is no outgoing
            // source.
            var startingOutgoingVolume = outgoingSource != null ? outgoingSource.volume : 0f;
            var elapsedTime = 0f;

            while (elapsedTime < crossfadeDuration)
            {
                // Unscaled time keeps the fade moving even when timeScale is zero or has been
                // changed.
                elapsedTime += Time.unscaledDeltaTime;

                // With a duration of 2.25 seconds, after 1.125 seconds this gives 0.5. The
                // incoming track is then at half of musicVolume and the outgoing track at half its
                // starting volume.
                var normalizedTime = Mathf.Clamp01(elapsedTime / crossfadeDuration);

                if (outgoingSource != null)
                    outgoingSource.volume = Mathf.Lerp(startingOutgoingVolume, 0f, normalizedTime);

                // musicVolume is read on every frame, so a slider change made during a fade is
                // followed.
                incomingSource.volume = Mathf.Lerp(0f, musicVolume, normalizedTime);

                yield return null;
            }

            if (outgoingSource != null)
            {
                outgoingSource.Stop();
                outgoingSource.volume = 0f;
            }

            // Setting the exact target here means the final volume does not depend on how the last
            // frame's time fell.
            incomingSource.volume = musicVolume;
            crossfadeCoroutine = null;
        }

        private void ApplyMusicVolume()
        {
            // During a fade this does nothing, because the coroutine reads musicVolume every frame
            // and assigns it at the end.
            if (crossfadeCoroutine == null && activeSource != null)
                activeSource.volume = musicVolume;
        }

        private static void PauseSource(AudioSource source, bool shouldPause)
        {
            if (source == null)
                return;

            if (shouldPause)
                source.Pause();
            else
                source.UnPause();
        }

        private void OnApplicationQuit()
        {
            // Writes to disk the volume stored by SetMusicVolume.
            PlayerPrefs.Save();
        }
    }
}
