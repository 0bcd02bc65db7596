/*
 * Holds the clips for UI, crate, relic, lamp and footstep effects and plays each as a one-shot on
 * a single AudioSource at a persisted effects volume. Configure injects the source and clips.
 * Awake loads the saved volume and falls back to a sibling AudioSource. Every public Play method
 * routes through the private Play guard. The volume key has the same string as
 * GameSettingsController's effects key, so both read and write one stored value.
 */
using UnityEngine;

namespace DRATETO.Modules.Audio
{
    [DisallowMultipleComponent]
    public sealed class GameAudioController : MonoBehaviour
    {
        private const string EffectsVolumeKey = "DRATETO_EffectsVolume";
        private const float DefaultEffectsVolume = 0.8f;

        [SerializeField] private AudioSource effectsSource;
        [SerializeField] private AudioClip buttonClickClip;
        [SerializeField] private AudioClip lootCrateOpenClip;
        [SerializeField] private AudioClip relicPickupClip;
        [SerializeField] private AudioClip lampIgnitionClip;
        [SerializeField] private AudioClip lampBreakClip;
        [SerializeField] private AudioClip lampOutClip;
        [SerializeField] private AudioClip[] footstepClips = new AudioClip[0];
        [SerializeField, Range(0f, 1f)] private float effectsVolume = DefaultEffectsVolume;

        public void Configure(
            AudioSource configuredSource,
            AudioClip configuredButtonClick,
            AudioClip configuredCrateOpen,
            AudioClip configuredRelicPickup,
            AudioClip configuredLampIgnition,
            AudioClip configuredLampBreak,
            AudioClip configuredLampOut,
            AudioClip[] configuredFootsteps)
        {
            effectsSource = configuredSource;
            buttonClickClip = configuredButtonClick;
            lootCrateOpenClip = configuredCrateOpen;
            relicPickupClip = configuredRelicPickup;
            lampIgnitionClip = configuredLampIgnition;
            lampBreakClip = configuredLampBreak;
            lampOutClip = configuredLampOut;
            footstepClips = configuredFootsteps;
        }

        private void Awake()
        {
            // The saved value overrides the inspector value, and 0.8 is used when nothing is
            // stored. Configure does not reload it.
            effectsVolume = PlayerPrefs.GetFloat(EffectsVolumeKey, DefaultEffectsVolume);

            if (effectsSource == null)
            {
                effectsSource = GetComponent<AudioSource>();
            }
        }

        public void SetEffectsVolume(float value)
        {
            // Clamp01 keeps the value in 0..1, so 1.4 becomes 1 and -0.2 becomes 0. SetFloat only
            // stages the value, and this class never calls PlayerPrefs.Save itself.
            effectsVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(EffectsVolumeKey, effectsVolume);
        }

        public void PlayButtonClick()
        {
            Play(buttonClickClip);
        }

        public void PlayLootCrateOpen()
        {
            Play(lootCrateOpenClip);
        }

        public void PlayRelicPickup()
        {
            Play(relicPickupClip);
        }

        public void PlayLampIgnition()
        {
            Play(lampIgnitionClip);
        }

        public void PlayLampBreak()
        {
            Play(lampBreakClip);
        }

        public void PlayLampOut()
        {
            Play(lampOutClip);
        }

        public void PlayFootstep()
        {
            // A null or empty footstep array, which Configure may pass in, plays nothing.
            if (footstepClips == null || footstepClips.Length == 0)
            {
                return;
            }

            // The int overload of Random.Range excludes its upper bound, so with three clips the
            // index is 0, 1 or 2.
            int index = Random.Range(0, footstepClips.Length);
            Play(footstepClips[index]);
        }

        private void Play(AudioClip clip)
        {
            if (clip != null && effectsSource != null)
            {
                // PlayOneShot lets clips overlap on the one source, using effectsVolume as the
                // per-shot scale. A missing clip or source is skipped without any message.
                effectsSource.PlayOneShot(clip, effectsVolume);
            }
        }
    }
}
