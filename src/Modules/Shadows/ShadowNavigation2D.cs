/*
 * Finds grid paths for shadows on a tilemap where any cell holding a tile is walkable. TryFindPath
 * snaps the start and the goal onto walkable cells. The goal is either the cell nearest the target
 * or, when retreating, a cell on the far side of the target at the escape distance. BuildPath then
 * runs an A* search over the four orthogonal neighbours, keeping nodes in a dictionary by cell and
 * the open set in a binary min-heap whose nodes record their own heap index; both collections are
 * cleared and reused on every search. A found path is written into the caller's list as
 * cell-centre world positions, start first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace DRATETO.Modules.Shadows
{
    /// <summary>
    /// A* grid navigation for 2D shadows.
    /// It reads a walkable tilemap, so enemies do not need
    /// colliders to understand the maze.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ShadowNavigation2D : MonoBehaviour
    {
        /// <summary>
        /// Caps how many nodes a search closes, so on an unreachable goal or a very large map it
        /// gives up and reports no path.
        /// </summary>
        private const int MaximumExpandedNodes = 18000;
        /// <summary>
        /// How many square rings around the desired cell are tried before falling back to a scan of
        /// the whole tilemap.
        /// </summary>
        private const int SearchRadius = 12;
        /// <summary>
        /// Cost of one orthogonal step; the heuristic uses the same unit, so its Manhattan estimate
        /// never exceeds the real cost.
        /// </summary>
        private const int StepCost = 10;

        private static readonly Vector3Int[] NeighbourOffsets =
        {
            Vector3Int.left,
            Vector3Int.right,
            Vector3Int.up,
            Vector3Int.down
        };

        [SerializeField] private Tilemap walkableTilemap;

        private readonly Dictionary<Vector3Int, PathNode> pathNodes = new Dictionary<Vector3Int, PathNode>();
        private readonly List<PathNode> openHeap = new List<PathNode>();

        public void AssignWalkableTilemap(Tilemap configuredTilemap)
        {
            walkableTilemap = configuredTilemap;
        }

        public bool TryFindPath(
            Vector2 startPosition,
            Vector2 targetPosition,
            bool retreatFromLight,
            float escapeDistance,
            List<Vector3> resultPath)
        {
            // Cleared first so that a false return leaves the caller with an empty list.
            resultPath.Clear();

            if (walkableTilemap == null)
            {
                return false;
            }

            Vector3Int startCell = walkableTilemap.WorldToCell(startPosition);
            // A start cell without a tile is moved to the nearest walkable cell, with no distance
            // to keep from anything.
            if (!walkableTilemap.HasTile(startCell)
                && !TryFindNearestWalkable(startPosition, Vector2.zero, 0f, out startCell))
            {
                return false;
            }

            Vector3Int goalCell;
            if (retreatFromLight)
            {
                Vector2 awayFromPlayer = startPosition - targetPosition;
                // Under 0.1 units apart the direction is unreliable, so straight up is used
                // instead.
                if (awayFromPlayer.sqrMagnitude < 0.01f)
                {
                    awayFromPlayer = Vector2.up;
                }

                // Example: target at (0,0), start at (1,0) and escape distance 4.4 give an escape
                // point at (4.4,0), and any chosen cell must then lie at least 3.8 units from the
                // target.
                Vector2 escapeTarget = targetPosition + awayFromPlayer.normalized * escapeDistance;
                // 0.6 units of slack let a cell a little short of the escape point still qualify;
                // clamped at zero for small distances.
                float minimumDistance = Mathf.Max(0f, escapeDistance - 0.6f);
                if (!TryFindNearestWalkable(escapeTarget, targetPosition, minimumDistance, out goalCell))
                {
                    return false;
                }
            }
            else if (!TryFindNearestWalkable(targetPosition, Vector2.zero, 0f, out goalCell))
            {
                return false;
            }

            return BuildPath(startCell, goalCell, resultPath);
        }

        private bool TryFindNearestWalkable(
            Vector2 desiredPosition,
            Vector2 avoidPosition,
            float minimumDistance,
            out Vector3Int selectedCell)
        {
            // The search grows outward from this cell, each radius adding the square ring of cells
            // at that Chebyshev distance.
            Vector3Int desiredCell = walkableTilemap.WorldToCell(desiredPosition);
            float minimumSqrDistance = minimumDistance * minimumDistance;

            for (int radius = 0; radius <= SearchRadius; radius++)
            {
                bool foundInThisRing = false;
                float bestDistance = float.MaxValue;
                Vector3Int bestCell = desiredCell;

                for (int y = -radius; y <= radius; y++)
                {
                    for (int x = -radius; x <= radius; x++)
                    {
                        // For radius above zero only the ring's border is visited, 8 × radius
                        // cells, since inner cells were checked at smaller radii.
                        if (radius > 0 && Mathf.Abs(x) != radius && Mathf.Abs(y) != radius)
                        {
                            continue;
                        }

                        Vector3Int candidateCell = desiredCell + new Vector3Int(x, y, 0);
                        if (!walkableTilemap.HasTile(candidateCell))
                        {
                            continue;
                        }

                        Vector3 candidateWorldPosition = walkableTilemap.GetCellCenterWorld(candidateCell);
                        // With a minimum distance set, cells whose centres lie too close to
                        // avoidPosition are rejected; with zero the test is skipped, so the
                        // Vector2.zero passed by other callers has no effect.
                        if (minimumDistance > 0f
                            && ((Vector2)candidateWorldPosition - avoidPosition).sqrMagnitude < minimumSqrDistance)
                        {
                            continue;
                        }

                        // Squared distances are compared, which keeps the same order as real
                        // distances without a square root.
                        float distanceToDesired = ((Vector2)candidateWorldPosition - desiredPosition).sqrMagnitude;
                        if (distanceToDesired < bestDistance)
                        {
                            bestDistance = distanceToDesired;
                            bestCell = candidateCell;
                            foundInThisRing = true;
                        }
                    }
                }

                // The first ring holding any acceptable cell wins, even if a cell in a later ring
                // lies nearer to the desired point.
                if (foundInThisRing)
                {
                    selectedCell = bestCell;
                    return true;
                }
            }

            // Last-resort fallback for unusual maps: nearest walkable cell anywhere.
            BoundsInt bounds = walkableTilemap.cellBounds;
            // Scans every cell in the tilemap's bounds on the z = 0 layer with the same filters;
            // false is returned only if no tile passes them.
            bool foundAnywhere = false;
            float fallbackBestDistance = float.MaxValue;
            Vector3Int fallbackCell = desiredCell;

            for (int y = bounds.yMin; y < bounds.yMax; y++)
            {
                for (int x = bounds.xMin; x < bounds.xMax; x++)
                {
                    Vector3Int candidateCell = new Vector3Int(x, y, 0);
                    if (!walkableTilemap.HasTile(candidateCell))
                    {
                        continue;
                    }

                    Vector3 candidateWorldPosition = walkableTilemap.GetCellCenterWorld(candidateCell);
                    if (minimumDistance > 0f
                        && ((Vector2)candidateWorldPosition - avoidPosition).sqrMagnitude < minimumSqrDistance)
                    {
                        continue;
                    }

                    float distanceToDesired = ((Vector2)candidateWorldPosition - desiredPosition).sqrMagnitude;
                    if (distanceToDesired < fallbackBestDistance)
                    {
                        fallbackBestDistance = distanceToDesired;
                        fallbackCell = candidateCell;
                        foundAnywhere = true;
                    }
                }
            }

            selectedCell = fallbackCell;
            return foundAnywhere;
        }

        private bool BuildPath(Vector3Int startCell, Vector3Int goalCell, List<Vector3> resultPath)
        {
            // Nodes from the previous search are discarded, so no PathNode or cost carries over
            // between calls.
            pathNodes.Clear();
            openHeap.Clear();

            PathNode startNode = new PathNode(startCell, 0, CalculateHeuristic(startCell, goalCell), null);
            pathNodes.Add(startCell, startNode);
            AddToHeap(startNode);

            int expandedNodes = 0;
            // The loop ends when the open set empties, meaning the goal cannot be reached from the
            // start, or when the expansion cap is hit; both cases return false.
            while (openHeap.Count > 0 && expandedNodes < MaximumExpandedNodes)
            {
                PathNode currentNode = RemoveFirstFromHeap();
                // The goal is tested when it leaves the heap, not when it is first discovered, so
                // its cost is final and the path is a shortest one; if start equals goal the
                // result holds one cell.
                if (currentNode.Cell == goalCell)
                {
                    AddPathToResult(currentNode, resultPath);
                    return true;
                }

                currentNode.IsClosed = true;
                expandedNodes++;

                for (int i = 0; i < NeighbourOffsets.Length; i++)
                {
                    Vector3Int neighbourCell = currentNode.Cell + NeighbourOffsets[i];
                    // Neighbours without a tile are walls, and diagonal moves are never tried.
                    if (!walkableTilemap.HasTile(neighbourCell))
                    {
                        continue;
                    }

                    int tentativeGCost = currentNode.GCost + StepCost;
                    PathNode neighbourNode;
                    // A cell seen for the first time gets the current node as parent and enters
                    // the heap.
                    if (!pathNodes.TryGetValue(neighbourCell, out neighbourNode))
                    {
                        neighbourNode = new PathNode(
                            neighbourCell,
                            tentativeGCost,
                            CalculateHeuristic(neighbourCell, goalCell),
                            currentNode);

                        pathNodes.Add(neighbourCell, neighbourNode);
                        AddToHeap(neighbourNode);
                        continue;
                    }

                    // Closed nodes are not reopened, which the consistent Manhattan heuristic
                    // allows. An open node reached more cheaply takes the new parent, and since
                    // its total cost only fell it only needs to move up the heap.
                    if (!neighbourNode.IsClosed && tentativeGCost < neighbourNode.GCost)
                    {
                        neighbourNode.GCost = tentativeGCost;
                        neighbourNode.Parent = currentNode;
                        SortHeapUp(neighbourNode);
                    }
                }
            }

            return false;
        }

        private static int CalculateHeuristic(Vector3Int from, Vector3Int to)
        {
            // Manhattan distance in cells times StepCost; from (0,0) to (3,-2) it is (3 + 2) × 10
            // = 50.
            return (Mathf.Abs(from.x - to.x) + Mathf.Abs(from.y - to.y)) * StepCost;
        }

        private void AddPathToResult(PathNode goalNode, List<Vector3> resultPath)
        {
            // Follows parent links from goal to start and then reverses, so element 0 is the start
            // cell's centre; for start (0,0) and goal (2,0) the list holds the centres of (0,0),
            // (1,0) and (2,0).
            for (PathNode node = goalNode; node != null; node = node.Parent)
            {
                resultPath.Add(walkableTilemap.GetCellCenterWorld(node.Cell));
            }

            resultPath.Reverse();
        }

        private void AddToHeap(PathNode node)
        {
            // The node records its slot before sifting up so that swaps and later cost updates can
            // find it without a search.
            node.HeapIndex = openHeap.Count;
            openHeap.Add(node);
            SortHeapUp(node);
        }

        private PathNode RemoveFirstFromHeap()
        {
            PathNode firstNode = openHeap[0];
            int lastIndex = openHeap.Count - 1;
            // With one element left the root is simply removed; otherwise the last element fills
            // the root and sinks to restore heap order.
            if (lastIndex == 0)
            {
                openHeap.RemoveAt(0);
            }
            else
            {
                PathNode lastNode = openHeap[lastIndex];
                openHeap.RemoveAt(lastIndex);
                openHeap[0] = lastNode;
                lastNode.HeapIndex = 0;
                SortHeapDown(lastNode);
            }

            // -1 marks a node that is no longer in the heap.
            firstNode.HeapIndex = -1;
            return firstNode;
        }

        private void SortHeapUp(PathNode node)
        {
            while (node.HeapIndex > 0)
            {
                // Children of slot i sit at 2i+1 and 2i+2, so the parent of i is (i-1)/2 with
                // integer division.
                int parentIndex = (node.HeapIndex - 1) / 2;
                PathNode parentNode = openHeap[parentIndex];
                if (CompareNodes(node, parentNode) >= 0)
                {
                    break;
                }

                SwapHeapNodes(node, parentNode);
            }
        }

        private void SortHeapDown(PathNode node)
        {
            while (true)
            {
                int leftIndex = node.HeapIndex * 2 + 1;
                int rightIndex = leftIndex + 1;
                // Picks the smallest of the node and its two children; the node sinks until
                // neither child is smaller.
                int smallestIndex = node.HeapIndex;

                if (leftIndex < openHeap.Count && CompareNodes(openHeap[leftIndex], openHeap[smallestIndex]) < 0)
                {
                    smallestIndex = leftIndex;
                }

                if (rightIndex < openHeap.Count && CompareNodes(openHeap[rightIndex], openHeap[smallestIndex]) < 0)
                {
                    smallestIndex = rightIndex;
                }

                if (smallestIndex == node.HeapIndex)
                {
                    break;
                }

                SwapHeapNodes(node, openHeap[smallestIndex]);
            }
        }

        private void SwapHeapNodes(PathNode firstNode, PathNode secondNode)
        {
            // Both the list slots and the stored indices are swapped, so each node's HeapIndex
            // keeps matching its position.
            openHeap[firstNode.HeapIndex] = secondNode;
            openHeap[secondNode.HeapIndex] = firstNode;

            int oldFirstIndex = firstNode.HeapIndex;
            firstNode.HeapIndex = secondNode.HeapIndex;
            secondNode.HeapIndex = oldFirstIndex;
        }

        private static int CompareNodes(PathNode firstNode, PathNode secondNode)
        {
            int firstTotalCost = firstNode.GCost + firstNode.HCost;
            int secondTotalCost = secondNode.GCost + secondNode.HCost;
            // Orders by total cost g + h, and on ties by the smaller h, so the node nearer the
            // goal goes first; of two nodes with total 60, the one with h 20 comes before the one
            // with h 40.
            if (firstTotalCost != secondTotalCost)
            {
                return firstTotalCost.CompareTo(secondTotalCost);
            }

            return firstNode.HCost.CompareTo(secondNode.HCost);
        }

        /// <summary>
        /// One search node per visited cell. HCost is fixed at creation, while GCost and Parent can
        /// improve as long as the node is open. HeapIndex is -1 whenever the node is outside the
        /// heap.
        /// </summary>
        private sealed class PathNode
        {
            public readonly Vector3Int Cell;
            public readonly int HCost;
            public int GCost;
            public int HeapIndex;
            public bool IsClosed;
            public PathNode Parent;

            public PathNode(Vector3Int cell, int movementCost, int distanceCost, PathNode parent)
            {
                Cell = cell;
                GCost = movementCost;
                HCost = distanceCost;
                Parent = parent;
                HeapIndex = -1;
            }
        }
    }
}
