/*
 * Tracks a lantern whose charge drains every frame while it is lit, a stock of matches that top
 * the charge back up, a light radius that grows by a fixed multiplier, and a broken state that
 * turns the light off for good. Any change that affects what is visible goes through RefreshLight,
 * which copies the radius and the on/off state onto the Light2D. Other code can call
 * IsPositionInsideLight to test whether a point lies in the lit circle. Sound cues go through an
 * optional GameAudioController.
 */
using DRATETO.Modules.Audio;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

namespace DRATETO.Modules.Lamp
{
    /// <summary>
    /// 2D lantern state: battery charge, match fuel, and circular visibility radius.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LampController2D : MonoBehaviour
    {
        [SerializeField]
        private Light2D lampLight;

        [SerializeField]
        private GameAudioController audioController;

        [SerializeField, Min(0f)]
        private float maxCharge = 100f;

        [SerializeField, Min(0f)]
        private float chargeDrainPerSecond = 1f;

        [SerializeField, Min(0f)]
        private float matchRestoreAmount = 40f;

        [SerializeField, Min(0f)]
        private float startingLightRadius = 5f;

        [SerializeField, Min(0f)]
        private int startingMatchesCount = 2;

        [SerializeField, Min(0f)]
        private float radiusUpgradeMultiplier = 1.15f;

        public float CurrentCharge => currentCharge;

        public float MaxCharge => maxCharge;

        public float CurrentLightRadius => currentLightRadius;

        public int MatchesCount => matchesCount;

        public bool IsBroken => isBroken;

        /// <summary>
        /// The lamp counts as lit only while it is not broken and has charge above zero, so a
        /// charge of exactly zero means it is off.
        /// </summary>
        public bool IsLit => !isBroken && currentCharge > 0f;

        private float currentCharge;
        private float currentLightRadius;
        private int matchesCount;
        private bool isBroken;

        public void ConfigureAudio(GameAudioController configuredAudioController)
        {
            audioController = configuredAudioController;
        }

        /// <summary>
        /// Resets the runtime state from the serialized starting values. If no light is assigned it
        /// falls back to a Light2D on a child, then syncs that light to the new state.
        /// </summary>
        private void Awake()
        {
            isBroken = false;
            currentCharge = maxCharge;
            currentLightRadius = startingLightRadius;
            matchesCount = startingMatchesCount;

            if (lampLight == null)
                lampLight = GetComponentInChildren<Light2D>();

            RefreshLight();
        }

        private void Update()
        {
            if (IsLit)
            {
                // The drain scales with frame time, so at 1 per second a full 100 charge lasts 100
                // seconds. Clamping at zero lets IsLit switch to false exactly once.
                currentCharge = Mathf.Max(0f, currentCharge - chargeDrainPerSecond * Time.deltaTime);

                // This is checked after the drain, so the light is turned off and the lamp-out
                // sound plays only on the frame the charge reaches zero, not on every later frame.
                if (!IsLit)
                {
                    RefreshLight();
                    audioController?.PlayLampOut();
                }
            }

            // Keyboard.current is null when no keyboard is present, and the check avoids reading a
            // key in that case.
            if (Keyboard.current != null && Keyboard.current.fKey.wasPressedThisFrame)
                UseMatch();
        }

        public bool UseMatch()
        {
            // A match is refused when the lamp is broken, when no matches are left, or when the
            // charge is already full, so a match is never spent on a full lamp.
            if (isBroken || matchesCount <= 0 || currentCharge >= maxCharge)
                return false;

            --matchesCount;
            // Any surplus is lost. For example, a charge of 75 plus 40 is capped at 100. This also
            // relights a lamp whose charge had run out, because the charge becomes positive again.
            currentCharge = Mathf.Min(maxCharge, currentCharge + matchRestoreAmount);
            RefreshLight();
            audioController?.PlayLampIgnition();
            return true;
        }

        public void AddMatches(int amount)
        {
            // Zero or negative amounts are ignored, and a broken lamp cannot gain matches.
            if (amount <= 0 || isBroken)
                return;

            matchesCount += amount;
        }

        public void UpgradeRadius()
        {
            if (isBroken)
                return;

            // Upgrades compound. Starting from a radius of 5, two upgrades give 5 × 1.15 × 1.15 ≈
            // 6.61.
            currentLightRadius *= radiusUpgradeMultiplier;
            RefreshLight();
        }

        public void BreakLamp()
        {
            if (isBroken)
                return;

            // Within this class, the broken flag is cleared only by Awake, or by AssignLight when
            // it runs outside play mode.
            isBroken = true;
            currentCharge = 0f;
            matchesCount = 0;
            RefreshLight();
            audioController?.PlayLampBreak();
        }

        public bool IsPositionInsideLight(Vector2 position)
        {
            if (!IsLit)
                return false;

            var origin = (Vector2)transform.position;
            // Squared distances are compared so no square root is needed, and a point exactly on
            // the edge counts as inside. Only the x and y of the lamp's position are used.
            return (position - origin).sqrMagnitude <= currentLightRadius * currentLightRadius;
        }

        public void AssignLight(Light2D configuredLight)
        {
            lampLight = configuredLight;

            // Outside play mode the runtime fields are reset to their starting values so the
            // assigned light shows the initial state. During play the current charge, radius and
            // matches are kept.
            if (!Application.isPlaying)
            {
                isBroken = false;
                currentCharge = maxCharge;
                currentLightRadius = startingLightRadius;
                matchesCount = startingMatchesCount;
            }

            RefreshLight();
        }

        private void RefreshLight()
        {
            // Without a light this does nothing, but the state is still tracked and
            // IsPositionInsideLight still works.
            if (lampLight == null)
                return;

            lampLight.pointLightOuterRadius = currentLightRadius;
            lampLight.enabled = IsLit;
        }
    }
}
