// Stand-in for the Unity engine (not Unity's code): 2D physics reduced to moving bodies, circle
// contacts and tilemap walls. A circle body moved with MovePosition stops at the walls; there is no
// other push-back: overlapping colliders only get their collision messages.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public sealed class Rigidbody2D : Component
    {
        private Vector2? targetPosition;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>Moves the body there in the next physics step.</summary>
        public void MovePosition(Vector2 position)
        {
            targetPosition = position;
        }

        /// <summary>
        /// Moves along x, then along y, keeping each part that leaves the body's circle clear of the
        /// walls, so that a body pushing into a wall at an angle slides along it.
        /// </summary>
        internal void ApplyMove(List<Tilemap> walls)
        {
            if (!targetPosition.HasValue)
            {
                return;
            }

            Vector2 target = targetPosition.Value;
            targetPosition = null;
            CircleCollider2D circle = GetComponent<CircleCollider2D>();
            bool Clear(Vector2 point) =>
                circle == null || !circle.enabled || !walls.Any(wall => wall.OverlapsCircle(point, circle.radius));

            if (Clear(new Vector2(target.x, position.y)))
            {
                position = new Vector2(target.x, position.y);
            }

            if (Clear(new Vector2(position.x, target.y)))
            {
                position = new Vector2(position.x, target.y);
            }
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] private float radiusValue = 0.5f;

        public float radius
        {
            get => radiusValue;
            set => radiusValue = value;
        }
    }

    public sealed class Collision2D
    {
        internal Collision2D(Collider2D collider)
        {
            this.collider = collider;
        }

        /// <summary>The other object's collider.</summary>
        public Collider2D collider { get; }
    }

    public static class Physics2D
    {
        private static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        private static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (ignore)
            {
                ignored.Add((collider1, collider2));
                ignored.Add((collider2, collider1));
            }
            else
            {
                ignored.Remove((collider1, collider2));
                ignored.Remove((collider2, collider1));
            }
        }

        internal static void Reset()
        {
            ignored.Clear();
            touching.Clear();
        }

        /// <summary>
        /// Applies MovePosition against the walls, then sends OnCollisionEnter2D on first touch and
        /// OnCollisionStay2D while touching, to both objects.
        /// </summary>
        internal static void Simulate()
        {
            List<Tilemap> walls = Engine.FindAll<TilemapCollider2D>(false)
                .Where(wall => wall.enabled)
                .Select(wall => wall.GetComponent<Tilemap>())
                .Where(tilemap => tilemap != null)
                .ToList();
            foreach (Rigidbody2D body in Engine.FindAll<Rigidbody2D>(false))
            {
                body.ApplyMove(walls);
            }

            List<CircleCollider2D> colliders = Engine.FindAll<CircleCollider2D>(false).Where(c => c.enabled).ToList();
            for (int first = 0; first < colliders.Count; first++)
            {
                for (int second = first + 1; second < colliders.Count; second++)
                {
                    CircleCollider2D a = colliders[first];
                    CircleCollider2D b = colliders[second];
                    float reach = a.radius + b.radius;
                    bool overlapping = a.gameObject != b.gameObject && !ignored.Contains((a, b))
                        && ((Vector2)a.transform.position - (Vector2)b.transform.position).sqrMagnitude < reach * reach;

                    if (!overlapping)
                    {
                        touching.Remove((a, b));
                        continue;
                    }

                    string message = touching.Add((a, b)) ? "OnCollisionEnter2D" : "OnCollisionStay2D";
                    Engine.SendToObject(a.gameObject, message, new Collision2D(b));
                    Engine.SendToObject(b.gameObject, message, new Collision2D(a));
                }
            }
        }
    }
}
