using UnityEngine;

namespace DRATETO.Modules
{
    /// <summary>
    /// Marks a loot crate in the maze. The final chase reads its position to keep shadows from
    /// spawning beside it.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LootCrateController : MonoBehaviour
    {
    }
}
