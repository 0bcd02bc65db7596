using UnityEngine;

namespace DRATETO.Modules.Relics
{
    [DisallowMultipleComponent]
    public sealed class RelicPickup : MonoBehaviour
    {
        /// <summary>
        /// The 0 to 3 range is enforced only in the Inspector; Configure accepts any int.
        /// </summary>
        [SerializeField, Range(0, 3)] private int relicIndex;

        public int RelicIndex
        {
            get { return relicIndex; }
        }

        public bool IsCollected { get; private set; }

        /// <summary>
        /// Assigns the relic identity and resets the collected flag so the
        /// object works correctly even after a respawn.
        /// </summary>
        public void Configure(int index)
        {
            // Does not call SetActive, so a pickup hidden by Collect stays inactive after being
            // configured.
            relicIndex     = index;
            IsCollected    = false;
        }

        /// <summary>
        /// Repeat calls do nothing. Deactivating the object also stops its colliders and scripts
        /// from running.
        /// </summary>
        public void Collect()
        {
            if (IsCollected)
            {
                return;
            }

            IsCollected = true;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Altar that requires one relic and swaps its sprite once activated.
    /// Sprite references can be assigned at spawn time via Configure().
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class RelicAltar : MonoBehaviour
    {
        /// <summary>
        /// The 0 to 3 range is enforced only in the Inspector; Configure accepts any int.
        /// </summary>
        [SerializeField, Range(0, 3)] private int           requiredRelicIndex;
        [SerializeField] private SpriteRenderer altarRenderer;

        [SerializeField] private Sprite inactiveSprite;
        [SerializeField] private Sprite activeSprite;

        public int RequiredRelicIndex
        {
            get { return requiredRelicIndex; }
        }

        public bool IsActivated { get; private set; }

        /// <summary>
        /// Resets the activated state and re-assigns sprite references so the
        /// altar always starts inactive and textured correctly.
        /// </summary>
        public void Configure(int relicIndex, SpriteRenderer rendererReference, Sprite inactiveAltarSprite, Sprite activeAltarSprite)
        {
            requiredRelicIndex = relicIndex;
            altarRenderer      = rendererReference;
            inactiveSprite     = inactiveAltarSprite;
            activeSprite       = activeAltarSprite;
            IsActivated        = false;

            // The state is reset even without a renderer; only the sprite swap is skipped.
            if (altarRenderer != null)
            {
                altarRenderer.sprite = inactiveSprite;
            }
        }

        public void Activate()
        {
            // The sprite changes only on the first activation; later calls have no effect.
            if (IsActivated)
            {
                return;
            }

            IsActivated = true;
            if (altarRenderer != null)
            {
                altarRenderer.sprite = activeSprite;
            }
        }
    }
}
