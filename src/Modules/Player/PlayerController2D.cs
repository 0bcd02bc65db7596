using UnityEngine;
using UnityEngine.InputSystem;

namespace DRATETO.Modules
{
    /// <summary>
    /// Top-down player movement: W, A, S, D or the arrow keys move the Rigidbody2D on the same
    /// object at a fixed speed.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PlayerController2D : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float movementSpeed = 4.5f;

        private Rigidbody2D playerRigidbody;
        private Vector2 movementInput;

        /// <summary>
        /// True while a movement key is held.
        /// </summary>
        public bool IsMoving => movementInput != Vector2.zero;

        private void Awake()
        {
            playerRigidbody = GetComponent<Rigidbody2D>();
        }

        private void Update()
        {
            Keyboard keyboard = Keyboard.current;
            movementInput = Vector2.zero;
            if (keyboard == null)
            {
                return;
            }

            if (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed)
            {
                movementInput.y += 1f;
            }

            if (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed)
            {
                movementInput.y -= 1f;
            }

            if (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed)
            {
                movementInput.x += 1f;
            }

            if (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed)
            {
                movementInput.x -= 1f;
            }

            // Diagonal movement is no faster than straight movement.
            movementInput = movementInput.normalized;
        }

        private void FixedUpdate()
        {
            if (IsMoving)
            {
                playerRigidbody.MovePosition(playerRigidbody.position + movementInput * movementSpeed * Time.fixedDeltaTime);
            }
        }
    }
}
