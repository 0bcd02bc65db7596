using UnityEngine;

namespace DRATETO.Modules
{
    /// <summary>
    /// The player's health: starts at the maximum and never drops below zero.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PlayerHealth : MonoBehaviour
    {
        [SerializeField, Min(1f)] private int maxHealth = 5;

        private int currentHealth;

        public int CurrentHealth => currentHealth;

        private void Awake()
        {
            currentHealth = maxHealth;
        }

        public void TakeDamage(int amount)
        {
            currentHealth = Mathf.Max(0, currentHealth - amount);
        }
    }
}
