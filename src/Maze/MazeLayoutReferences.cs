namespace Drateto.Maze
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Scene-authored maze anchors consumed by gameplay setup scripts.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class MazeLayoutReferences : MonoBehaviour
    {
        [SerializeField] private Transform playerStartPoint;
        [SerializeField] private Transform exitPoint;
        /// <summary>
        /// Starts empty rather than null so an unconfigured component reports no spawn points.
        /// </summary>
        [SerializeField] private Transform[] itemSpawnPoints = Array.Empty<Transform>();

        /// <summary>
        /// Gets the authored player start point.
        /// </summary>
        public Transform PlayerStartPoint => this.playerStartPoint;

        /// <summary>
        /// Gets the authored maze exit point.
        /// </summary>
        public Transform ExitPoint => this.exitPoint;

        /// <summary>
        /// Gets the authored item spawn points.
        /// </summary>
        public IReadOnlyList<Transform> ItemSpawnPoints => this.itemSpawnPoints;

        /// <summary>
        /// Gets whether the required authored anchors are available.
        /// </summary>
        public bool IsConfigured => this.playerStartPoint != null
            && this.exitPoint != null
            && this.itemSpawnPoints is { Length: > 0 };

        /// <summary>
        /// Assigns scene-authored references. Intended for fixtures and test setup.
        /// </summary>
        /// <param name="startPoint">The player start point.</param>
        /// <param name="mazeExitPoint">The maze exit point.</param>
        /// <param name="spawnPoints">The item spawn points.</param>
        public void Configure(Transform startPoint, Transform mazeExitPoint, Transform[] spawnPoints)
        {
            // Arguments are stored as given: null or empty values leave IsConfigured false. The
            // array is kept by reference, so later edits by the caller show through
            // ItemSpawnPoints.
            this.playerStartPoint = startPoint;
            this.exitPoint = mazeExitPoint;
            this.itemSpawnPoints = spawnPoints;
        }

        /// <summary>
        /// Returns the item spawn point at a deterministic index.
        /// </summary>
        /// <param name="index">The zero-based anchor index.</param>
        /// <returns>The matching spawn anchor; otherwise, <see langword="null"/>.</returns>
        public Transform GetItemSpawnPoint(int index)
        {
            // Guards against a null array from Configure. An out-of-range index yields null rather
            // than throwing; with three points, index 3 or -1 returns null.
            return this.itemSpawnPoints is not null && index >= 0 && index < this.itemSpawnPoints.Length
                ? this.itemSpawnPoints[index]
                : null;
        }
    }
}
