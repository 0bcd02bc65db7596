namespace Drateto.Maze
{
    using UnityEngine;

    /// <summary>
    /// Keeps the authored start marker visible before the player starts.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class MazeStartMarkerVisibility : MonoBehaviour
    {
        private void Update()
        {
            // Find sees only active objects named exactly "Player"; until one exists, the marker
            // stays visible.
            if (GameObject.Find("Player") == null)
            {
                return;
            }

            this.HideMarker();
        }

        /// <summary>
        /// Hides the marker and stops observing after gameplay begins.
        /// </summary>
        public void HideMarker()
        {
            this.GetComponent<SpriteRenderer>().enabled = false;
            // Disabling stops Update, ending the per-frame search.
            this.enabled = false;
        }
    }
}
