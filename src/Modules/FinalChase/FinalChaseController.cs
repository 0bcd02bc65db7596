/*
 * Runs the endgame: when the RelicsController reports the ritual complete, a coroutine flickers
 * and breaks the lamp, fades the global light toward near darkness, repositions the existing
 * shadow enemies, clones extra ones far to the player's left and draws a path line to the exit.
 * Update then ends the game as a defeat when the player's health reaches zero, or as a victory
 * when the player comes within range of the exit. Three flags order these phases:
 * isSequenceRunning while the coroutine plays, isChaseStarted once the horde is out, and
 * isGameOver after FinishGame, which blocks every later transition.
 */
using System.Collections;
using System.Collections.Generic;
using DRATETO.GameUI;
using DRATETO.Modules.Lamp;
using DRATETO.Modules.Relics;
using DRATETO.Modules.Shadows;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace DRATETO.Modules.FinalChase
{
    [DisallowMultipleComponent]
    public sealed class FinalChaseController : MonoBehaviour
    {
        /// <summary>
        /// Target intensity for the global darkness light at the end of the fade.
        /// </summary>
        private const float FinalDarknessIntensity = 0.07f;
        /// <summary>
        /// This speed is handed to every shadow in the horde, both existing ones and clones.
        /// </summary>
        private const float ChaseMovementSpeed = 4.2f;
        /// <summary>
        /// Up to this many clones are added on top of the existing shadows, fewer when spawn
        /// positions run out.
        /// </summary>
        private const int AdditionalShadowCount = 4;
        /// <summary>
        /// Radius in world units, measured in 2D, within which the player counts as having reached
        /// the exit.
        /// </summary>
        private const float ExitArrivalDistance = 1.25f;
        /// <summary>
        /// Smallest allowed 2D distance between a new spawn point and either the player or any
        /// spawn point already chosen.
        /// </summary>
        private const float MinimumSpawnSpacing = 7f;

        [SerializeField] private RelicsController relicsController;
        [SerializeField] private Transform player;
        [SerializeField] private PlayerHealth playerHealth;
        [SerializeField] private LampController2D lampController;
        [SerializeField] private Light2D lampLight;
        [SerializeField] private Light2D globalDarknessLight;
        [SerializeField] private ShadowNavigation2D shadowNavigation;
        /// <summary>
        /// Scene shadows reused as the first horde members. The first non-null entry also serves as
        /// the template for clones.
        /// </summary>
        [SerializeField] private ShadowEnemy2D[] existingShadows = new ShadowEnemy2D[0];
        [SerializeField] private Tilemap floorTilemap;
        [SerializeField] private Tilemap wallTilemap;
        [SerializeField] private Transform exitPoint;
        [SerializeField] private GameUIController gameUI;
        [SerializeField] private Transform hordeRoot;
        [SerializeField] private GameObject eventBannerPanel;
        [SerializeField] private Text eventBannerText;

        /// <summary>
        /// Horde members in spawn order: existing shadows first, then clones.
        /// </summary>
        private readonly List<ShadowEnemy2D> activeShadows = new List<ShadowEnemy2D>();
        /// <summary>
        /// Reused buffer that TryFindPath fills on each guide refresh.
        /// </summary>
        private readonly List<Vector3> exitGuidePath = new List<Vector3>();
        private LineRenderer exitGuideLine;
        /// <summary>
        /// Time.time before which UpdateExitGuide skips recomputing the path.
        /// </summary>
        private float nextGuideRefreshTime;
        private bool isSequenceRunning;
        private bool isChaseStarted;
        private bool isGameOver;

        public bool IsChaseStarted => isChaseStarted;
        public bool IsGameOver => isGameOver;
        public bool IsPlayerEscaped { get; private set; }
        public int ActiveShadowCount => activeShadows.Count;

        public void Configure(
            RelicsController configuredRelics,
            Transform configuredPlayer,
            PlayerHealth configuredHealth,
            LampController2D configuredLamp,
            Light2D configuredLampLight,
            Light2D configuredGlobalDarkness,
            ShadowNavigation2D configuredNavigation,
            ShadowEnemy2D[] configuredShadows,
            Tilemap configuredFloor,
            Tilemap configuredWalls,
            Transform configuredExit,
            GameUIController configuredGameUI,
            Transform configuredHordeRoot,
            GameObject configuredBannerPanel,
            Text configuredBannerText)
        {
            relicsController = configuredRelics;
            player = configuredPlayer;
            playerHealth = configuredHealth;
            lampController = configuredLamp;
            lampLight = configuredLampLight;
            globalDarknessLight = configuredGlobalDarkness;
            shadowNavigation = configuredNavigation;
            existingShadows = configuredShadows;
            floorTilemap = configuredFloor;
            wallTilemap = configuredWalls;
            exitPoint = configuredExit;
            gameUI = configuredGameUI;
            hordeRoot = configuredHordeRoot;
            eventBannerPanel = configuredBannerPanel;
            eventBannerText = configuredBannerText;
            // Configure resets all chase state, and the empty hidden banner clears any message
            // left on screen.
            activeShadows.Clear();
            isSequenceRunning = false;
            isChaseStarted = false;
            isGameOver = false;
            IsPlayerEscaped = false;
            SetEventMessage(string.Empty, false);
        }

        private void OnEnable()
        {
            // Subscribes only in play mode and only when a RelicsController is set. OnDisable
            // mirrors the same condition when unsubscribing.
            if (!Application.isPlaying || relicsController == null)
            {
                return;
            }

            relicsController.RitualCompleted += BeginFinalChase;
        }

        private void OnDisable()
        {
            if (!Application.isPlaying || relicsController == null)
            {
                return;
            }

            relicsController.RitualCompleted -= BeginFinalChase;
        }

        private void Start()
        {
            // Starts the chase straight away if the ritual is already complete when this object
            // starts, instead of waiting for RitualCompleted.
            if (relicsController != null && relicsController.IsRitualCompleted)
            {
                BeginFinalChase();
            }
        }

        private void Update()
        {
            // Nothing is checked after the game ends or while time is frozen. The zero timeScale
            // that FinishGame sets when there is no UI therefore also stops this loop.
            if (isGameOver || Time.timeScale <= 0f)
            {
                return;
            }

            // Death is checked before the chase starts too, so a player killed during the lamp
            // sequence loses at once.
            if (playerHealth != null && playerHealth.CurrentHealth <= 0)
            {
                FinishGame(false);
                return;
            }

            if (isChaseStarted && player != null && exitPoint != null)
            {
                UpdateExitGuide();

                // The distance ignores z. A player at (10, 0) and an exit at (11, 0.5) are about
                // 1.12 apart, which is within 1.25, so the game ends as a victory.
                if (Vector2.Distance(player.position, exitPoint.position) <= ExitArrivalDistance)
                {
                    FinishGame(true);
                }
            }
        }

        private void BeginFinalChase()
        {
            // The three flags make this run once: a repeated event, or the Start call during or
            // after the sequence, does nothing.
            if (isSequenceRunning || isChaseStarted || isGameOver)
            {
                return;
            }

            // On incomplete setup, the error is logged and isSequenceRunning stays false, so a
            // later RitualCompleted event can try again.
            if (player == null || lampController == null || floorTilemap == null || exitPoint == null || shadowNavigation == null
                || existingShadows == null || existingShadows.Length == 0)
            {
                Debug.LogError("Final Chase: setup is incomplete. Run Tools > DRATETO > Final Chase > Setup Final Chase.");
                return;
            }

            isSequenceRunning = true;
            StartCoroutine(BreakLampAndReleaseShadows());
        }

        private IEnumerator BreakLampAndReleaseShadows()
        {
            SetEventMessage("ПОСЛЕДНИЙ АЛТАРЬ АКТИВИРОВАН", true);

            if (lampLight != null)
            {
                // Seven pulses of 0.14 seconds turn the lamp light on at even pulses and off at
                // odd ones, about 0.98 seconds of flicker, before the light is forced back on
                // briefly.
                for (int pulse = 0; pulse < 7; pulse++)
                {
                    lampLight.enabled = pulse % 2 == 0;
                    yield return new WaitForSeconds(0.14f);
                }

                lampLight.enabled = true;
                yield return new WaitForSeconds(0.12f);
            }

            lampController.BreakLamp();

            if (globalDarknessLight != null)
            {
                float startingIntensity = globalDarknessLight.intensity;
                // Starting at step 1 means the first wait already shows one eighth of the fade,
                // and step 8 lands exactly on FinalDarknessIntensity. From 1.0, the values run
                // 0.88, 0.77 and so on down to 0.07, over 0.64 seconds.
                for (int step = 1; step <= 8; step++)
                {
                    float progress = step / 8f;
                    globalDarknessLight.intensity = Mathf.Lerp(startingIntensity, FinalDarknessIntensity, progress);
                    yield return new WaitForSeconds(0.08f);
                }
            }

            // isChaseStarted is set only after the horde is placed, so Update starts checking for
            // the exit from here on. The guide is created in the same frame.
            SpawnShadowHorde();
            isChaseStarted = true;
            isSequenceRunning = false;
            CreateExitGuide();
            SetEventMessage("ФОНАРИК СЛОМАН  —  БЕГИ ПО ЛИНИИ К ВЫХОДУ!", true);
        }

        private void SpawnShadowHorde()
        {
            // Null entries in the configured array are dropped, so the first remaining shadow
            // becomes both slot 1 and the clone template.
            activeShadows.Clear();

            for (int index = 0; index < existingShadows.Length; index++)
            {
                if (existingShadows[index] != null)
                {
                    activeShadows.Add(existingShadows[index]);
                }
            }

            if (activeShadows.Count == 0)
            {
                Debug.LogError("Final Chase: no existing ShadowEnemy2D objects were found.");
                return;
            }

            // Asks for room for every existing shadow plus four clones. The result may hold fewer
            // positions.
            List<Vector3> spawnPositions = BuildSpawnPositions(activeShadows.Count + AdditionalShadowCount);

            // When there are too few positions even for the existing shadows, they are configured
            // for the chase where they stand, no clones are made and their mutual collisions are
            // left unchanged.
            if (spawnPositions.Count < activeShadows.Count)
            {
                Debug.LogError("Final Chase: not enough walkable positions were found on the left side of the player.");

                for (int index = 0; index < activeShadows.Count; index++)
                {
                    activeShadows[index].Configure(player, playerHealth, lampController, shadowNavigation, ChaseMovementSpeed);
                }

                return;
            }

            ShadowEnemy2D template = activeShadows[0];
            int existingShadowCount = activeShadows.Count;

            for (int index = 0; index < existingShadowCount; index++)
            {
                ConfigureShadow(activeShadows[index], spawnPositions[index], index + 1);
            }

            // For example, with 3 existing shadows and 6 positions found, the first 3 positions go
            // to the existing shadows and 3 clones fill the rest, named FinalShadow_04 to
            // FinalShadow_06.
            int extraPositionCount = spawnPositions.Count - existingShadowCount;
            int createdCount = Mathf.Min(AdditionalShadowCount, extraPositionCount);

            for (int index = 0; index < createdCount; index++)
            {
                int spawnIndex = existingShadowCount + index;
                Vector3 spawnPosition = spawnPositions[spawnIndex];
                int shadowNumber = spawnIndex + 1;
                ShadowEnemy2D shadow = Instantiate(template, spawnPosition, Quaternion.identity, hordeRoot);
                ConfigureShadow(shadow, spawnPosition, shadowNumber);
                activeShadows.Add(shadow);
            }

            // Once this has run, horde shadows pass through one another.
            IgnoreHordeCollisions();
        }

        /// <summary>
        /// Collects floor cells on the player's left that lie away from the player, the exit and
        /// crates, then picks among them greedily so that each pick is as far as possible from the
        /// player and from earlier picks. It returns at most requiredCount points, possibly fewer
        /// or none.
        /// </summary>
        private List<Vector3> BuildSpawnPositions(int requiredCount)
        {
            List<Vector3> candidates = new List<Vector3>();
            List<Vector2> cratePositions = new List<Vector2>();
            // Crate positions are gathered once, so every candidate can be checked against the
            // same list.
            LootCrateController[] crates = FindObjectsByType<LootCrateController>(FindObjectsSortMode.None);

            for (int index = 0; index < crates.Length; index++)
            {
                if (crates[index] != null)
                {
                    cratePositions.Add(crates[index].transform.position);
                }
            }

            BoundsInt bounds = floorTilemap.cellBounds;
            // Only cells more than 14 units to the left of the player qualify, and none more than 38
            // units above or below the player.
            float leftBoundary = player.position.x - 14f;
            float verticalLimit = 38f;

            // Rows are scanned from yMin upward and cells from left to right, and cellBounds max
            // values are exclusive. This scan order decides which of two equally good candidates
            // wins later.
            for (int y = bounds.yMin; y < bounds.yMax; y++)
            {
                for (int x = bounds.xMin; x < bounds.xMax; x++)
                {
                    Vector3Int cell = new Vector3Int(x, y, 0);

                    // A cell qualifies only if it has a floor tile and the wall tilemap has no
                    // tile at the same cell coordinate.
                    if (!floorTilemap.HasTile(cell) || (wallTilemap != null && wallTilemap.HasTile(cell)))
                    {
                        continue;
                    }

                    Vector3 position = floorTilemap.GetCellCenterWorld(cell);
                    // Spawn points take the z of the first horde shadow, or 0.5 when there is
                    // none, so all shadows share one depth.
                    position.z = activeShadows.Count > 0 ? activeShadows[0].transform.position.z : 0.5f;

                    if (position.x >= leftBoundary || Mathf.Abs(position.y - player.position.y) > verticalLimit)
                    {
                        continue;
                    }

                    float distanceToPlayer = Vector2.Distance(position, player.position);
                    // All distance checks are in 2D: a candidate must be at least 16 from the
                    // player, at least 12 from the exit, and at least 1.8 from every crate.
                    if (distanceToPlayer < 16f || Vector2.Distance(position, exitPoint.position) < 12f
                        || IsNearLootCrate(position, cratePositions))
                    {
                        continue;
                    }

                    candidates.Add(position);
                }
            }

            // With too few candidates, the scan repeats without the vertical limit, and every
            // other filter stays.
            if (candidates.Count < requiredCount)
            {
                candidates.Clear();

                for (int y = bounds.yMin; y < bounds.yMax; y++)
                {
                    for (int x = bounds.xMin; x < bounds.xMax; x++)
                    {
                        Vector3Int cell = new Vector3Int(x, y, 0);

                        if (!floorTilemap.HasTile(cell) || (wallTilemap != null && wallTilemap.HasTile(cell)))
                        {
                            continue;
                        }

                        Vector3 position = floorTilemap.GetCellCenterWorld(cell);
                        position.z = activeShadows.Count > 0 ? activeShadows[0].transform.position.z : 0.5f;

                        if (position.x >= leftBoundary || Vector2.Distance(position, player.position) < 16f
                            || Vector2.Distance(position, exitPoint.position) < 12f || IsNearLootCrate(position, cratePositions))
                        {
                            continue;
                        }

                        candidates.Add(position);
                    }
                }
            }

            List<Vector3> selected = new List<Vector3>();

            // Farthest-point selection: each round scores every candidate by the smaller of its
            // distance to the player and its distance to the nearest pick so far, then takes the
            // highest score of at least 7.
            while (selected.Count < requiredCount && candidates.Count > 0)
            {
                int bestIndex = -1;
                float bestDistance = -1f;

                for (int candidateIndex = 0; candidateIndex < candidates.Count; candidateIndex++)
                {
                    Vector3 candidate = candidates[candidateIndex];
                    // Starting from the player's distance keeps picks away from the player as well
                    // as from each other. Since every candidate is already 16 or more away, the
                    // first pick is simply the candidate farthest from the player.
                    float nearestAlreadySelected = Vector2.Distance(candidate, player.position);

                    for (int selectedIndex = 0; selectedIndex < selected.Count; selectedIndex++)
                    {
                        float distance = Vector2.Distance(candidate, selected[selectedIndex]);
                        nearestAlreadySelected = Mathf.Min(nearestAlreadySelected, distance);
                    }

                    // The strict comparison keeps the earlier candidate on a tie. A candidate 5
                    // units from an earlier pick scores 5 and is rejected, even if it is 30 from
                    // the player.
                    if (nearestAlreadySelected < MinimumSpawnSpacing || nearestAlreadySelected <= bestDistance)
                    {
                        continue;
                    }

                    bestDistance = nearestAlreadySelected;
                    bestIndex = candidateIndex;
                }

                // When no candidate scores 7 or more, fewer than requiredCount points are
                // returned.
                if (bestIndex < 0)
                {
                    break;
                }

                selected.Add(candidates[bestIndex]);
                candidates.RemoveAt(bestIndex);
            }

            return selected;
        }

        private static bool IsNearLootCrate(Vector3 position, List<Vector2> cratePositions)
        {
            for (int index = 0; index < cratePositions.Count; index++)
            {
                // Only a distance strictly inside 1.8 units, measured in 2D, counts as near.
                if (Vector2.Distance(position, cratePositions[index]) < 1.8f)
                {
                    return true;
                }
            }

            return false;
        }

        private void ConfigureShadow(ShadowEnemy2D shadow, Vector3 spawnPosition, int shadowNumber)
        {
            // Reparenting keeps the world position, and the position is then set explicitly, so
            // existing and cloned shadows are placed the same way. Names use two-digit numbers,
            // such as FinalShadow_01.
            shadow.transform.SetParent(hordeRoot, true);
            shadow.transform.position = spawnPosition;
            shadow.name = "FinalShadow_" + shadowNumber.ToString("00");
            shadow.Configure(player, playerHealth, lampController, shadowNavigation, ChaseMovementSpeed);
        }

        private void IgnoreHordeCollisions()
        {
            // Each unordered pair is visited once. A shadow without a Collider2D is skipped on
            // both sides of a pair.
            for (int firstIndex = 0; firstIndex < activeShadows.Count; firstIndex++)
            {
                Collider2D firstCollider = activeShadows[firstIndex].GetComponent<Collider2D>();
                if (firstCollider == null)
                {
                    continue;
                }

                for (int secondIndex = firstIndex + 1; secondIndex < activeShadows.Count; secondIndex++)
                {
                    Collider2D secondCollider = activeShadows[secondIndex].GetComponent<Collider2D>();
                    if (secondCollider != null)
                    {
                        Physics2D.IgnoreCollision(firstCollider, secondCollider, true);
                    }
                }
            }
        }

        private void CreateExitGuide()
        {
            // Called once per chase, at the end of the lamp sequence. The line starts empty and is
            // drawn by the immediate UpdateExitGuide call, which the reset refresh time lets run
            // at once.
            GameObject guideObject = new GameObject("Exit Direction Guide");
            exitGuideLine = guideObject.AddComponent<LineRenderer>();
            exitGuideLine.useWorldSpace = true;
            exitGuideLine.startWidth = 0.16f;
            exitGuideLine.endWidth = 0.16f;
            exitGuideLine.numCornerVertices = 3;
            exitGuideLine.numCapVertices = 3;
            exitGuideLine.positionCount = 0;
            exitGuideLine.sortingOrder = 200;
            exitGuideLine.startColor = new Color(1f, 0.78f, 0.18f, 0.95f);
            exitGuideLine.endColor = new Color(1f, 0.35f, 0.08f, 0.95f);
            // A fresh material from the built-in Sprites/Default shader lets the start and end
            // colours show as a yellow-to-orange gradient.
            exitGuideLine.material = new Material(Shader.Find("Sprites/Default"));
            nextGuideRefreshTime = 0f;
            UpdateExitGuide();
        }

        private void UpdateExitGuide()
        {
            if (exitGuideLine == null || Time.time < nextGuideRefreshTime)
            {
                return;
            }

            // The path search runs at most about every 0.35 seconds, not every frame.
            nextGuideRefreshTime = Time.time + 0.35f;

            // A failed search, or a path of fewer than two points, hides the line instead of
            // leaving a stale one on screen.
            if (!shadowNavigation.TryFindPath(player.position, exitPoint.position, false, 0f, exitGuidePath) || exitGuidePath.Count < 2)
            {
                exitGuideLine.positionCount = 0;
                return;
            }

            exitGuideLine.positionCount = exitGuidePath.Count;

            for (int index = 0; index < exitGuidePath.Count; index++)
            {
                Vector3 point = exitGuidePath[index];
                // Each point is placed 0.2 below the player's z, so the whole line sits at one
                // depth relative to the player.
                point.z = player.position.z - 0.2f;
                exitGuideLine.SetPosition(index, point);
            }
        }

        private void RemoveExitGuide()
        {
            if (exitGuideLine != null)
            {
                Destroy(exitGuideLine.gameObject);
                exitGuideLine = null;
            }
        }

        private void FinishGame(bool playerEscaped)
        {
            if (isGameOver)
            {
                return;
            }

            // isGameOver is set first, so this runs only once, whichever comes first, death or
            // arrival. The guide and banner are removed before the result screen shows.
            isGameOver = true;
            IsPlayerEscaped = playerEscaped;
            RemoveExitGuide();
            SetEventMessage(string.Empty, false);

            if (gameUI != null)
            {
                if (playerEscaped)
                {
                    gameUI.ShowVictory();
                }
                else
                {
                    gameUI.ShowDefeat();
                }
            }
            else
            {
                // Without a game UI, the game is stopped directly by freezing time.
                Time.timeScale = 0f;
            }
        }

        private void SetEventMessage(string message, bool visible)
        {
            // The text and the panel are each optional and are updated independently.
            if (eventBannerText != null)
            {
                eventBannerText.text = message;
            }

            if (eventBannerPanel != null)
            {
                eventBannerPanel.SetActive(visible);
            }
        }
    }
}
