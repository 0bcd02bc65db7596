/*
 * Runs the relic ritual. Each frame it finds the closest uncollected relic or inactive altar
 * within interactionDistance of the player, shows a prompt for it, and acts when E is pressed.
 * Picking up a relic marks its index as carried and raises the collected count. Using an altar
 * whose required index is carried clears that flag and activates the altar. When the fourth altar
 * activates, IsRitualCompleted is set and RitualCompleted fires. Status messages stay on screen
 * for a fixed span of unscaled time.
 */
using System;
using DRATETO.Modules.Audio;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace DRATETO.Modules.Relics
{
    /// <summary>
    /// Owns the four-relic and four-altar ritual state.
    /// Carried relic count is intentionally separate from collected relic count.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class RelicsController : MonoBehaviour
    {
        /// <summary>
        /// Sets the size of carriedRelics and the number of altar activations that completes the
        /// ritual.
        /// </summary>
        public const int RelicCount = 4;

        [SerializeField]
        private RelicPickup[] pickups = new RelicPickup[RelicCount];

        [SerializeField]
        private RelicAltar[] altars = new RelicAltar[RelicCount];

        [SerializeField]
        private Transform player;

        [SerializeField, Min(0.1f)]
        private float interactionDistance = 1.6f;

        [SerializeField]
        private Text counterText;

        [SerializeField]
        private Text promptText;

        [SerializeField]
        private Text messageText;

        [SerializeField]
        private GameAudioController audioController;

        public event Action RitualCompleted;

        public int CollectedRelicCount => collectedRelicCount;

        public int ActivatedAltarCount => activatedAltarCount;

        public bool IsRitualCompleted { get; private set; }

        /// <summary>
        /// Indexed by relic index. An entry is true from pickup until that relic is placed on its
        /// altar, so it reflects what the player holds now, while collectedRelicCount only ever
        /// rises.
        /// </summary>
        private readonly bool[] carriedRelics = new bool[RelicCount];

        private int collectedRelicCount;
        private int activatedAltarCount;
        /// <summary>
        /// The unscaled time at which the message panel is hidden.
        /// </summary>
        private float messageEndTime;
        /// <summary>
        /// Filled in by FindNearestInteractable each frame. At most one of this field and
        /// nearestAltar is non-null, and Interact acts on whichever it is.
        /// </summary>
        private RelicPickup nearestPickup;
        private RelicAltar nearestAltar;

        public void ConfigureAudio(GameAudioController configuredAudioController)
        {
            audioController = configuredAudioController;
        }

        public void Configure(
            Transform playerReference,
            RelicPickup[] pickupReferences,
            RelicAltar[] altarReferences,
            Text relicCounterText,
            Text interactionPromptText,
            Text statusMessageText)
        {
            player = playerReference;
            pickups = pickupReferences;
            altars = altarReferences;
            counterText = relicCounterText;
            promptText = interactionPromptText;
            messageText = statusMessageText;

            // Resets all ritual progress held by this controller, so calling Configure again
            // discards carried relics and counts.
            Array.Clear(carriedRelics, 0, carriedRelics.Length);
            collectedRelicCount = 0;
            activatedAltarCount = 0;
            IsRitualCompleted = false;

            UpdateCounter();
            SetPrompt(string.Empty);

            // The prompt and the message are shown or hidden by toggling the parent object of
            // their Text.
            if (messageText != null)
                messageText.transform.parent.gameObject.SetActive(false);
        }

        private void Update()
        {
            // This runs before the pause check, so a message still expires while timeScale is
            // zero.
            UpdateMessageVisibility();

            // While the game is paused or there is no player, the prompt is cleared and no
            // interaction is possible.
            if (Time.timeScale <= 0f || player == null)
            {
                SetPrompt(string.Empty);
                return;
            }

            FindNearestInteractable();

            if (nearestPickup != null)
            {
                SetPrompt("E  —  ПОДОБРАТЬ РЕЛИКВИЮ");
            }
            else if (nearestAltar != null)
            {
                SetPrompt(GetAltarPrompt(nearestAltar));
            }
            else
            {
                SetPrompt(string.Empty);
            }

            if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
                Interact();
        }

        private void FindNearestInteractable()
        {
            nearestPickup = null;
            nearestAltar = null;

            // The search starts at the squared interaction radius (1.6 gives 2.56), so only
            // objects in range qualify, and each closer match shrinks the limit further.
            var bestDistanceSqr = interactionDistance * interactionDistance;

            if (pickups != null)
            {
                for (var index = 0; index < pickups.Length; index++)
                {
                    var pickup = pickups[index];

                    // Pickups that are inactive or already collected are skipped. Altars are
                    // skipped only when missing or already activated.
                    if (pickup == null || !pickup.gameObject.activeInHierarchy || pickup.IsCollected)
                        continue;

                    var distanceSqr =
                        (pickup.transform.position - player.position).sqrMagnitude;

                    // Because the comparison is <=, a later candidate wins a tie. Altars are
                    // scanned after pickups, so an altar at exactly the best pickup's distance
                    // replaces it.
                    if (distanceSqr <= bestDistanceSqr)
                    {
                        bestDistanceSqr = distanceSqr;
                        nearestPickup = pickup;
                        nearestAltar = null;
                    }
                }
            }

            if (altars == null)
                return;

            for (var index = 0; index < altars.Length; index++)
            {
                var altar = altars[index];

                if (altar == null || altar.IsActivated)
                    continue;

                var distanceSqr =
                    (altar.transform.position - player.position).sqrMagnitude;

                if (distanceSqr <= bestDistanceSqr)
                {
                    bestDistanceSqr = distanceSqr;
                    nearestPickup = null;
                    nearestAltar = altar;
                }
            }
        }

        private string GetAltarPrompt(RelicAltar altar)
        {
            var relicIndex = altar.RequiredRelicIndex;

            // The carried flag is read only for an in-range index. Any other index gets the "needs
            // relic" prompt.
            if (relicIndex >= 0 && relicIndex < carriedRelics.Length && carriedRelics[relicIndex])
                return "E  —  УСТАНОВИТЬ РЕЛИКВИЮ";

            // The number shown counts from one, so relic index 0 appears as №1.
            return $"НУЖНА РЕЛИКВИЯ №{relicIndex + 1}";
        }

        private void Interact()
        {
            if (nearestPickup != null)
            {
                CollectRelic(nearestPickup);
                return;
            }

            if (nearestAltar != null)
                InstallRelic(nearestAltar);
        }

        private void CollectRelic(RelicPickup pickup)
        {
            var index = pickup.RelicIndex;

            // An out-of-range index, or a relic whose index is already carried, is ignored
            // silently, and the pickup is left uncollected.
            if (index < 0 || index >= carriedRelics.Length || carriedRelics[index])
                return;

            carriedRelics[index] = true;
            ++collectedRelicCount;
            pickup.Collect();
            audioController?.PlayRelicPickup();
            UpdateCounter();
            ShowMessage($"РЕЛИКВИЯ НАЙДЕНА  —  {collectedRelicCount}/{RelicCount}");
        }

        private void InstallRelic(RelicAltar altar)
        {
            var index = altar.RequiredRelicIndex;

            // The carried check comes before the activation check. FindNearestInteractable already
            // skips activated altars, so normally only unactivated ones get here.
            if (index < 0 || index >= carriedRelics.Length || !carriedRelics[index])
            {
                ShowMessage("СНАЧАЛА НАЙДИТЕ РЕЛИКВИЮ ДЛЯ ЭТОГО АЛТАРЯ");
                return;
            }

            if (altar.IsActivated)
                return;

            // The relic is used up, but collectedRelicCount is unchanged, so the counter text
            // still shows how many were found.
            carriedRelics[index] = false;
            altar.Activate();
            ++activatedAltarCount;

            // Completion counts activations rather than checking which altars were used, so the
            // fourth activation ends the ritual.
            if (activatedAltarCount == RelicCount)
            {
                // The flag is set before the event fires, so handlers that read IsRitualCompleted
                // see true.
                IsRitualCompleted = true;
                ShowMessage("РИТУАЛ ЗАВЕРШЁН");
                RitualCompleted?.Invoke();
                return;
            }

            ShowMessage($"АЛТАРЬ АКТИВИРОВАН  —  {activatedAltarCount}/{RelicCount}");
        }

        private void UpdateCounter()
        {
            if (counterText != null)
                counterText.text = $"РЕЛИКВИИ: {collectedRelicCount}/{RelicCount}";
        }

        private void SetPrompt(string value)
        {
            if (promptText == null)
                return;

            promptText.text = value;
            // The prompt panel is visible only while there is text to show.
            promptText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(value));
        }

        private void ShowMessage(string value)
        {
            if (messageText == null)
                return;

            messageText.text = value;
            messageText.transform.parent.gameObject.SetActive(true);
            // A message lasts 2.6 seconds of unscaled time, and a new message restarts that timer.
            messageEndTime = Time.unscaledTime + 2.6f;
        }

        private void UpdateMessageVisibility()
        {
            if (messageText == null)
                return;

            if (messageText.transform.parent.gameObject.activeSelf && Time.unscaledTime >= messageEndTime)
                messageText.transform.parent.gameObject.SetActive(false);
        }
    }
}
