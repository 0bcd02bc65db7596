// Stand-in for the Unity engine (not Unity's code): a tilemap of square cells of size 1, placed at its
// object's position. A TilemapCollider2D beside it makes its cells walls for bodies moved with
// Rigidbody2D.MovePosition.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
    }

    public sealed class Tilemap : Component
    {
        private readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        /// <summary>The smallest box holding every tile.</summary>
        public BoundsInt cellBounds => tiles.Count == 0
            ? default
            : new BoundsInt
            {
                xMin = tiles.Keys.Min(cell => cell.x),
                yMin = tiles.Keys.Min(cell => cell.y),
                xMax = tiles.Keys.Max(cell => cell.x) + 1,
                yMax = tiles.Keys.Max(cell => cell.y) + 1
            };

        /// <summary>
        /// Removing a tile shrinks cellBounds at once, whereas Unity's cellBounds only shrinks
        /// after CompressBounds.
        /// </summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                tiles.Remove(position);
            }
            else
            {
                tiles[position] = tile;
            }
        }

        public bool HasTile(Vector3Int position) => tiles.ContainsKey(position);

        /// <summary>
        /// Cells are always 1 by 1 from the object's position, ignoring the grid cell size,
        /// rotation and scale that Unity would apply.
        /// </summary>
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 local = worldPosition - transform.position;
            return new Vector3Int(Mathf.FloorToInt(local.x), Mathf.FloorToInt(local.y), 0);
        }

        public Vector3 GetCellCenterWorld(Vector3Int position) =>
            transform.position + new Vector3(position.x + 0.5f, position.y + 0.5f, 0f);

        /// <summary>Whether a circle there would overlap a cell that holds a tile.</summary>
        internal bool OverlapsCircle(Vector2 center, float radius)
        {
            Vector3Int lowest = WorldToCell(new Vector3(center.x - radius, center.y - radius, 0f));
            Vector3Int highest = WorldToCell(new Vector3(center.x + radius, center.y + radius, 0f));
            for (int x = lowest.x; x <= highest.x; x++)
            {
                for (int y = lowest.y; y <= highest.y; y++)
                {
                    Vector3 corner = transform.position + new Vector3(x, y, 0f);
                    var nearest = new Vector2(
                        Math.Clamp(center.x, corner.x, corner.x + 1f),
                        Math.Clamp(center.y, corner.y, corner.y + 1f));
                    if (HasTile(new Vector3Int(x, y, 0)) && (nearest - center).sqrMagnitude < radius * radius)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    public sealed class TilemapCollider2D : Collider2D
    {
    }
}
