/*
 * Moves a shadow enemy toward the player along waypoints from ShadowNavigation2D, or away from the
 * player while the lamp's light covers it, and deals one point of damage on contact, with a
 * cooldown. Update asks for a new path every pathRefreshInterval seconds, and FixedUpdate moves
 * the Rigidbody2D along the stored waypoint list, so both share currentPath, currentPathIndex and
 * hasPath. Missing player, lamp or navigation references are looked up in the scene on Awake and
 * again whenever a refresh finds them absent. Configure resets all of this for a spawned enemy.
 */
using System.Collections.Generic;
using DRATETO.Modules.Lamp;
using UnityEngine;

namespace DRATETO.Modules.Shadows
{
    /// <summary>
    /// Movement shadow that uses grid pathfinding to hunt the flashlight user.
    /// Light drives the monster away from the player onto a new path.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ShadowEnemy2D : MonoBehaviour
    {
        [SerializeField] [Min(0.1f)] private float movementSpeed = 3.5f;
        [SerializeField] [Min(0.1f)] private float pathRefreshInterval = 0.35f;
        [SerializeField] [Min(0.1f)] private float damageCooldown = 1.25f;
        /// <summary>
        /// Extra distance, beyond the lamp's current light radius, that a lit shadow tries to
        /// reach.
        /// </summary>
        [SerializeField] [Min(0f)] private float escapeBuffer = 1.4f;
        [SerializeField] private Transform playerTransform;
        [SerializeField] private PlayerHealth playerHealth;
        [SerializeField] private LampController2D playerLamp;
        [SerializeField] private ShadowNavigation2D navigation;

        /// <summary>
        /// Waypoints in world space, refilled in place by TryFindPath on each refresh and read by
        /// FixedUpdate.
        /// </summary>
        private readonly List<Vector3> currentPath = new List<Vector3>();
        private Rigidbody2D enemyRigidbody;
        private int currentPathIndex;
        private float nextPathRefreshTime;
        private float nextDamageTime;
        private bool hasPath;

        private void Awake()
        {
            enemyRigidbody = GetComponent<Rigidbody2D>();
            FindSceneReferences();
        }

        private void Start()
        {
            Collider2D ownCollider = GetComponent<Collider2D>();
            if (ownCollider == null)
            {
                return;
            }

            // Only enemies that exist now are covered, but IgnoreCollision applies to the pair, so
            // a later enemy's own Start also turns off contact with this one.
            ShadowEnemy2D[] enemies = FindObjectsByType<ShadowEnemy2D>(FindObjectsSortMode.None);
            for (int i = 0; i < enemies.Length; i++)
            {
                if (enemies[i] == this)
                {
                    continue;
                }

                Collider2D otherCollider = enemies[i].GetComponent<Collider2D>();
                if (otherCollider != null)
                {
                    Physics2D.IgnoreCollision(ownCollider, otherCollider, true);
                }
            }
        }

        private void Update()
        {
            if (Time.time < nextPathRefreshTime)
            {
                return;
            }

            RefreshPath();
            // nextPathRefreshTime starts at zero, so the first Update computes a path straight
            // away.
            nextPathRefreshTime = Time.time + pathRefreshInterval;
        }

        private void FixedUpdate()
        {
            if (!hasPath || currentPathIndex >= currentPath.Count)
            {
                return;
            }

            Vector2 currentPosition = enemyRigidbody.position;
            Vector2 nextWaypoint = currentPath[currentPathIndex];

            // 0.04 is a squared distance, so a waypoint counts as reached within 0.2 units. At
            // most one waypoint is advanced per physics step, and the last one is never passed, so
            // the shadow keeps closing on it.
            if ((nextWaypoint - currentPosition).sqrMagnitude < 0.04f && currentPathIndex < currentPath.Count - 1)
            {
                currentPathIndex++;
                nextWaypoint = currentPath[currentPathIndex];
            }

            // Step length is speed times the physics step, for example 3.5 × 0.02 s = 0.07 units,
            // and MoveTowards never overshoots the waypoint.
            Vector2 targetPosition = Vector2.MoveTowards(
                currentPosition,
                nextWaypoint,
                movementSpeed * Time.fixedDeltaTime);

            enemyRigidbody.MovePosition(targetPosition);
        }

        private void RefreshPath()
        {
            if (playerTransform == null || navigation == null)
            {
                FindSceneReferences();
            }

            if (playerTransform == null || navigation == null)
            {
                hasPath = false;
                return;
            }

            bool shadowExposedToLight = playerLamp != null
                && playerLamp.IsPositionInsideLight(enemyRigidbody.position);
            // For example, a light radius of 3 plus the 1.4 buffer gives a retreat of 4.4 units.
            // The 2 used without a lamp never takes effect, because exposure is then false and
            // TryFindPath ignores the distance when not retreating.
            float retreatDistance = playerLamp != null
                ? playerLamp.CurrentLightRadius + escapeBuffer
                : 2f;

            hasPath = navigation.TryFindPath(
                enemyRigidbody.position,
                playerTransform.position,
                shadowExposedToLight,
                retreatDistance,
                currentPath);

            // The first node is normally the tile already under the shadow.
            currentPathIndex = currentPath.Count > 1 ? 1 : 0;
        }

        private void FindSceneReferences()
        {
            if (playerHealth == null)
            {
                playerHealth = FindFirstObjectByType<PlayerHealth>();
            }

            // The transform and the lamp both come from the found PlayerHealth, so the lamp is
            // only found if it sits on that same object.
            if (playerTransform == null && playerHealth != null)
            {
                playerTransform = playerHealth.transform;
            }

            if (playerLamp == null && playerTransform != null)
            {
                playerLamp = playerTransform.GetComponent<LampController2D>();
            }

            if (navigation == null)
            {
                navigation = FindFirstObjectByType<ShadowNavigation2D>();
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            TryDamagePlayer(collision);
        }

        private void OnCollisionStay2D(Collision2D collision)
        {
            TryDamagePlayer(collision);
        }

        private void TryDamagePlayer(Collision2D collision)
        {
            PlayerHealth collidedHealth = collision.collider.GetComponentInParent<PlayerHealth>();
            // Only the referenced playerHealth takes damage, and GetComponentInParent lets a
            // collider on a child of the player count. The cooldown stops OnCollisionStay2D from
            // dealing damage on every physics step while the two touch.
            if (collidedHealth == null
                || collidedHealth != playerHealth
                || Time.time < nextDamageTime)
            {
                return;
            }

            collidedHealth.TakeDamage(1);
            nextDamageTime = Time.time + damageCooldown;
        }

        public void Configure(
            Transform configuredPlayer,
            PlayerHealth configuredHealth,
            LampController2D configuredLamp,
            ShadowNavigation2D configuredNavigation,
            float configuredMovementSpeed)
        {
            movementSpeed = configuredMovementSpeed;
            playerTransform = configuredPlayer;
            playerHealth = configuredHealth;
            playerLamp = configuredLamp;
            navigation = configuredNavigation;
            currentPath.Clear();
            currentPathIndex = 0;
            // Setting the refresh time to now makes the next Update compute a path at once, and a
            // zero damage time allows contact damage immediately.
            nextPathRefreshTime = Time.time;
            nextDamageTime = 0f;
            hasPath = false;
        }
    }
}
