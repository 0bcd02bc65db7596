/*
 * Plays a footstep sound at a fixed interval while the player moves. No steps play when time is
 * frozen, a reference is missing or the player stands still.
 */
using UnityEngine;

namespace DRATETO.Modules.Audio
{
    [DisallowMultipleComponent]
    public sealed class PlayerFootstepAudio : MonoBehaviour
    {
        [SerializeField] private PlayerController2D playerController;
        [SerializeField] private GameAudioController audioController;
        [SerializeField, Min(0.1f)] private float stepInterval = 0.42f;

        private float nextStepTime;

        public void Configure(PlayerController2D configuredPlayer, GameAudioController configuredAudioController)
        {
            playerController = configuredPlayer;
            audioController = configuredAudioController;
            nextStepTime = 0f;
        }

        private void Update()
        {
            if (Time.timeScale <= 0f || playerController == null || audioController == null || !playerController.IsMoving)
            {
                return;
            }

            // The first step after movement starts plays at once if the interval has passed. With
            // 0.42, a step at time 1.00 schedules the next for 1.42, and stopping does not reset
            // this timer.
            if (Time.time >= nextStepTime)
            {
                nextStepTime = Time.time + stepInterval;
                audioController.PlayFootstep();
            }
        }
    }
}
