/*
 * Runs the shadows, their path finding, the final chase, the music and the win and loss states
 * through GameRun, which sets up the maze and steps simulated time with Wait. Each test begins
 * with GameRun.InMaze() or a bare new GameRun(). It finds objects by name, moves the player or
 * shadows directly, waits, and then checks positions, health, UI text, Time.timeScale and how
 * often a reported line appears, counted with run.Count. CompleteRitual is the shared trigger for
 * the chase, banner and music tests.
 */
using System.Collections.Generic;
using System.Linq;
using DRATETO.Modules;
using DRATETO.Modules.FinalChase;
using DRATETO.Modules.Lamp;
using DRATETO.Modules.Music;
using DRATETO.Modules.Relics;
using DRATETO.Modules.Shadows;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

namespace Drateto.Tests
{
    public class ChaseTests
    {
        /// <summary>
        /// Alternates Relic_1, Altar_1 up to Relic_4, Altar_4, so each relic is used just before
        /// its altar, and the fourth altar comes last.
        /// </summary>
        private static void CompleteRitual(GameRun run)
        {
            for (int index = 1; index <= 4; index++)
            {
                run.Use("Relic_" + index);
                run.Use("Altar_" + index);
            }
        }

        /// <summary>
        /// The music test reads the two tracks as index 0 and 1 of this list, over several calls.
        /// </summary>
        private static List<AudioSource> MusicSources() =>
            Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Where(source => source.name == "Music").ToList();

        [Fact]
        public void ShadowsHuntAlongTheFloorAndBackAwayFromTheLamp()
        {
            var run = GameRun.InMaze();
            Transform shadow = GameObject.Find("Shadow_1").transform;
            Tilemap floor = GameRun.Find<Tilemap>("Floor");
            var path = new List<Vector3>();
            // Measures progress in path entries, not in distance. The route from the shadow to the
            // player is computed before and after 120 frames, and it must be 6 to 8 entries
            // shorter afterwards.
            GameRun.Find<ShadowNavigation2D>().TryFindPath(shadow.position, GameRun.Player.position, false, 0f, path);
            int stepsBefore = path.Count;
            // The check runs on every frame, so the shadow's cell must hold a floor tile
            // throughout the hunt, not just at the end.
            for (int frame = 0; frame < 120; frame++)
            {
                run.Wait(GameRun.Frame);
                Assert.True(floor.HasTile(floor.WorldToCell(shadow.position)));
            }

            GameRun.Find<ShadowNavigation2D>().TryFindPath(shadow.position, GameRun.Player.position, false, 0f, path);
            Assert.InRange(stepsBefore - path.Count, 6, 8);

            // Player at (8.5, 1.5) and shadow at (4.5, 1.5), 4 units apart on one row. After half
            // a second, the shadow must stay on the player's left for 120 frames, and its closest
            // approach must lie between 3.5 and 5.5. Health must still be 5 at the end.
            GameRun.Player.position = new Vector3(8.5f, 1.5f, 0f);
            shadow.position = new Vector3(4.5f, 1.5f, 0f);
            run.Wait(0.5f);
            float nearest = float.MaxValue;
            for (int frame = 0; frame < 120; frame++)
            {
                run.Wait(GameRun.Frame);
                nearest = Mathf.Min(nearest, Vector2.Distance(shadow.position, GameRun.Player.position));
                Assert.True(shadow.position.x < GameRun.Player.position.x);
            }

            Assert.InRange(nearest, 3.5f, 5.5f);
            Assert.Equal(5, GameRun.Find<PlayerHealth>().CurrentHealth);
        }

        [Fact]
        public void ATouchCostsOneHealthAtMostEvery125Seconds()
        {
            var run = GameRun.InMaze();
            // Unlike the previous test, the lamp is broken first, and Shadow_1 starts one unit to
            // the player's right.
            GameRun.Find<LampController2D>().BreakLamp();
            PlayerHealth health = GameRun.Find<PlayerHealth>();
            GameObject.Find("Shadow_1").transform.position = GameRun.Player.position + new Vector3(1f, 0f, 0f);

            // Waits at most 60 frames and stops on the frame the first hit lowers health from 5.
            for (int frame = 0; frame < 60 && health.CurrentHealth == 5; frame++)
            {
                run.Wait(GameRun.Frame);
            }

            Assert.Equal(4, health.CurrentHealth);
            // Health is still 4 at 1.2 s after the first hit and is 3 at 1.3 s. The second hit
            // therefore lands in that 0.1 s window, which brackets the 1.25 s in the test name.
            run.Wait(1.2f);
            Assert.Equal(4, health.CurrentHealth);
            run.Wait(0.1f);
            Assert.Equal(3, health.CurrentHealth);
        }

        /// <summary>
        /// Records the collider name from each OnCollisionEnter2D that reaches Shadow_1.
        /// </summary>
        private sealed class CollisionProbe : MonoBehaviour
        {
            public readonly List<string> Touched = new List<string>();

            private void OnCollisionEnter2D(Collision2D collision) => Touched.Add(collision.collider.name);
        }

        [Fact]
        public void ShadowsDoNotCollideWithEachOther()
        {
            var run = GameRun.InMaze();
            CollisionProbe probe = GameObject.Find("Shadow_1").AddComponent<CollisionProbe>();

            // Shadow_2 is placed exactly on Shadow_1, and then the player is. Only "Player" may be
            // recorded, so shadow-on-shadow contact must produce no enter message.
            GameObject.Find("Shadow_2").transform.position = probe.transform.position;
            run.Wait(0.1f);
            GameRun.Player.position = probe.transform.position;
            run.Wait(0.1f);

            Assert.Equal(new[] { "Player" }, probe.Touched);
        }

        [Fact]
        public void NavigationFindsShortestFourWayPathsAndSnapsToTheFloor()
        {
            // A bare run with only a Floor tilemap and a ShadowNavigation2D, so path finding is
            // tested apart from the maze.
            new GameRun();
            Tilemap floor = GameRun.Create("Floor").AddComponent<Tilemap>();
            ShadowNavigation2D navigation = GameRun.Create("Navigation").AddComponent<ShadowNavigation2D>();
            var path = new List<Vector3>();
            // Without an assigned tilemap the search fails.
            Assert.False(navigation.TryFindPath(Vector2.zero, Vector2.up, false, 0f, path));

            navigation.AssignWalkableTilemap(floor);
            // A leftover entry is added first, so the next check shows that a failed search
            // empties the output list. With a tilemap assigned but no tiles, the search still
            // fails.
            path.Add(new Vector3());
            Assert.False(navigation.TryFindPath(Vector2.zero, Vector2.up, false, 0f, path));
            Assert.Empty(path);

            // A bent corridor: up from (0,0) to (0,1), across to (2,1), down to (2,0), then on to
            // (4,0). Cell (1,0) is missing, so the bend cannot be skipped.
            foreach ((int x, int y) in new[] { (0, 0), (0, 1), (1, 1), (2, 1), (2, 0), (3, 0), (4, 0) })
            {
                floor.SetTile(new Vector3Int(x, y, 0), ScriptableObject.CreateInstance<Tile>());
            }

            // Both ends lie off the floor. Start (-3, 0.5) snaps to the centre of cell (0,0), 3.5
            // away. Goal (2.5, -4) snaps to the centre of (2,0), 4.5 away, since (3,0) is about
            // 4.6 away. The path lists the centres of the five cells round the bend, in four-way
            // steps.
            Assert.True(navigation.TryFindPath(new Vector2(-3f, 0.5f), new Vector2(2.5f, -4f), false, 0f, path));
            Assert.Equal(new[] { (0.5f, 0.5f), (0.5f, 1.5f), (1.5f, 1.5f), (2.5f, 1.5f), (2.5f, 0.5f) }, path.Select(p => (p.x, p.y)));
        }

        [Fact]
        public void NavigationGivesUpAfter18000ExpandedNodes()
        {
            // The same layout is built at two sizes: the search must succeed at 120 and give up at
            // 140. The square alone holds 14400 cells at 120 and 19600 at 140, on either side of
            // 18000.
            foreach ((int size, bool found) in new[] { (120, true), (140, false) })
            {
                new GameRun();
                Tilemap floor = GameRun.Create("Floor").AddComponent<Tilemap>();
                Tile tile = ScriptableObject.CreateInstance<Tile>();
                // The single cell (size - 1, size) joins the square's top row to the corridor row
                // at y = size + 1. That row runs left to x = -2, and column -2 runs down to the
                // goal. Column -1 has no tiles, so the square never touches the goal's column
                // directly.
                var cells = new List<Vector3Int> { new Vector3Int(size - 1, size, 0) };
                for (int a = 0; a < size; a++)
                {
                    for (int b = 0; b < size; b++)
                    {
                        cells.Add(new Vector3Int(a, b, 0));
                    }
                }

                // The only way to the goal at (-2, 0) leaves the square at its far corner and goes round it.
                for (int a = -2; a < size; a++)
                {
                    cells.Add(new Vector3Int(a, size + 1, 0));
                    cells.Add(new Vector3Int(-2, a + 2, 0));
                }

                cells.ForEach(cell => floor.SetTile(cell, tile));
                ShadowNavigation2D navigation = GameRun.Create("Navigation").AddComponent<ShadowNavigation2D>();
                navigation.AssignWalkableTilemap(floor);

                // The start is the centre of cell (0,0), and the goal (-1.5, 0.5) floors into cell
                // (-2, 0).
                Assert.Equal(found, navigation.TryFindPath(new Vector2(0.5f, 0.5f), new Vector2(-1.5f, 0.5f), false, 0f, new List<Vector3>()));
            }
        }

        [Fact]
        public void TheFourthAltarStartsTheFinalChase()
        {
            var run = GameRun.InMaze();
            // Taken before the ritual so its enabled state can be sampled on every frame after it.
            Light2D lampLight = GameRun.Find<Light2D>("LampLight");
            CompleteRitual(run);
            Assert.Equal("ПОСЛЕДНИЙ АЛТАРЬ АКТИВИРОВАН", GameRun.Find<Text>("EventBannerText").text);

            // Over 66 frames the lamp light must be off at least once in the first 20 and on again
            // in the last. No lamp_break sound may have played yet. 0.1 s later the sound has
            // played once and the light is off.
            var litFrames = new List<bool>();
            for (int frame = 0; frame < 66; frame++)
            {
                run.Wait(GameRun.Frame);
                litFrames.Add(lampLight.enabled);
            }

            Assert.Contains(false, litFrames.Take(20));
            Assert.True(litFrames.Last());
            Assert.Equal(0, run.Count("sound lamp_break"));
            run.Wait(0.1f);
            Assert.Equal(1, run.Count("sound lamp_break"));
            Assert.False(lampLight.enabled);
            // After 0.7 s more, the global light is 0.07 to five decimals and the banner text has
            // changed.
            run.Wait(0.7f);

            Assert.Equal(0.07f, GameRun.Find<Light2D>("GlobalLight").intensity, 5);
            Assert.Equal("ФОНАРИК СЛОМАН  —  БЕГИ ПО ЛИНИИ К ВЫХОДУ!", GameRun.Find<Text>("EventBannerText").text);
            Vector2 player = GameRun.Player.position;
            Vector2 exit = GameObject.Find("Exit").transform.position;
            // Each of the six final shadows must start more than 14 units left of the player and
            // at least 16 from the player. It must also be at least 12 from the exit, 1.8 from
            // every loot crate and 7 from each other shadow.
            List<Vector2> crates = Object.FindObjectsByType<LootCrateController>(FindObjectsSortMode.None).Select(c => (Vector2)c.transform.position).ToList();
            List<ShadowEnemy2D> shadows = Object.FindObjectsByType<ShadowEnemy2D>(FindObjectsSortMode.None).ToList();
            Assert.Equal(new[] { "FinalShadow_01", "FinalShadow_02", "FinalShadow_03", "FinalShadow_04", "FinalShadow_05", "FinalShadow_06" }, shadows.Select(s => s.name).OrderBy(n => n));
            Assert.Equal(6, GameRun.Find<FinalChaseController>().ActiveShadowCount);
            foreach (ShadowEnemy2D shadow in shadows)
            {
                Vector2 position = shadow.transform.position;
                Assert.True(position.x < player.x - 14f && Vector2.Distance(position, player) >= 16f && Vector2.Distance(position, exit) >= 12f);
                Assert.All(crates, crate => Assert.True(Vector2.Distance(position, crate) >= 1.8f));
                Assert.All(shadows.Where(other => other != shadow), other => Assert.True(Vector2.Distance(position, other.transform.position) >= 7f));
            }

            // In 0.3 s each shadow must move at least 1.1 and at most 4.2 × 0.3 + 0.01 = 1.27
            // units.
            Vector3[] starts = shadows.Select(s => s.transform.position).ToArray();
            run.Wait(0.3f);
            Assert.All(shadows.Zip(starts), pair => Assert.InRange(Vector2.Distance(pair.First.transform.position, pair.Second), 1.1f, 4.2f * 0.3f + 0.01f));

            // The guide line runs from the player to the exit. After the player moves to (45.5,
            // 11.5) and 0.4 s pass, its first point follows the player.
            LineRenderer guide = GameRun.Find<LineRenderer>("Exit Direction Guide");
            Assert.Equal((Vector2)GameRun.Player.position, (Vector2)guide.GetPosition(0));
            Assert.Equal(exit, (Vector2)guide.GetPosition(guide.positionCount - 1));
            GameRun.Player.position = new Vector3(45.5f, 11.5f, 0f);
            run.Wait(0.4f);
            Assert.Equal((Vector2)GameRun.Player.position, (Vector2)guide.GetPosition(0));
        }

        [Fact]
        public void ReachingTheExitWinsAndStopsTime()
        {
            var run = GameRun.InMaze();
            CompleteRitual(run);
            run.Wait(2f);

            // 1.2 units left of the exit already counts as reaching it. One frame later the
            // victory panel shows, the guide is gone, time stops and the escape is recorded.
            GameRun.Player.position = GameObject.Find("Exit").transform.position + new Vector3(-1.2f, 0f, 0f);
            run.Wait(GameRun.Frame);

            Assert.NotNull(GameObject.Find("VictoryPanel"));
            Assert.Null(GameObject.Find("Exit Direction Guide"));
            Assert.Equal(0f, Time.timeScale);
            Assert.True(GameRun.Find<FinalChaseController>().IsPlayerEscaped);
        }

        [Fact]
        public void LosingAllHealthLosesEvenAtTheExitAndWithoutAnEndScreen()
        {
            var run = GameRun.InMaze();
            // Damage of 9 against 5 health leaves exactly 0, not a negative value. One frame later
            // the defeat panel shows and time stops.
            GameRun.Find<PlayerHealth>().TakeDamage(9);
            run.Wait(GameRun.Frame);
            Assert.NotNull(GameObject.Find("DefeatPanel"));
            Assert.Equal(0, GameRun.Find<PlayerHealth>().CurrentHealth);
            Assert.Equal(0f, Time.timeScale);

            // Second case: the player stands on the exit when the 5 damage lands in the same
            // frame. The result must still be a loss, not an escape, and time stops with no defeat
            // panel.
            run = GameRun.InMaze();
            CompleteRitual(run);
            run.Wait(2f);
            // GameUI is destroyed, with a frame for Destroy to take effect, so the loss must be
            // handled without the UI.
            Object.Destroy(GameObject.Find("GameUI"));
            run.Wait(GameRun.Frame);
            GameRun.Player.position = GameObject.Find("Exit").transform.position;
            GameRun.Find<PlayerHealth>().TakeDamage(5);
            run.Wait(GameRun.Frame);

            Assert.False(GameRun.Find<FinalChaseController>().IsPlayerEscaped);
            Assert.True(GameRun.Find<FinalChaseController>().IsGameOver);
            Assert.Null(GameObject.Find("DefeatPanel"));
            Assert.Equal(0f, Time.timeScale);
        }

        [Fact]
        public void MusicCrossfadesFromExplorationToRitualToChaseAndPausesWithTime()
        {
            var run = GameRun.InMaze();
            // After 2.3 s the first source plays the exploration track at volume 0.55.
            run.Wait(2.3f);
            Assert.Equal(("exploration_theme", 0.55f), (MusicSources()[0].clip.name, MusicSources()[0].volume));

            // After the ritual, the second source holds the ritual track and is between 0.2 and
            // 0.35 volume at 1.1 s. By 2 s the chase track has been reported once. After 2.3 s
            // more, it plays in the first source at 0.55 and the second source has stopped.
            CompleteRitual(run);
            Assert.Equal("ritual_theme", MusicSources()[1].clip.name);
            run.Wait(1.1f);
            Assert.InRange(MusicSources()[1].volume, 0.2f, 0.35f);
            run.Wait(0.9f);
            Assert.Equal(1, run.Count("sound chase_theme"));
            run.Wait(2.3f);
            Assert.Equal(("chase_theme", 0.55f), (MusicSources()[0].clip.name, MusicSources()[0].volume));
            Assert.False(MusicSources()[1].isPlaying);

            // A time scale of 0 pauses the music within one frame, and a scale of 1 resumes it.
            Time.timeScale = 0f;
            run.Wait(GameRun.Frame);
            Assert.True(MusicSources()[0].isPaused);
            Time.timeScale = 1f;
            run.Wait(GameRun.Frame);
            Assert.True(MusicSources()[0].isPlaying);
        }

        [Fact]
        public void SetupFaultsAreReported()
        {
            var run = GameRun.InMaze();
            FinalChaseController chase = GameRun.Find<FinalChaseController>();
            RelicsController relics = GameRun.Find<RelicsController>();
            // The chase gets the relics and null for every other argument. The music gets no
            // ritual track.
            chase.Configure(relics, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            List<AudioSource> sources = MusicSources();
            GameRun.Find<HorrorMusicController>().Configure(relics, chase, sources[0], sources[1], sources[0].clip, null, null, null);

            CompleteRitual(run);
            run.Wait(3f);

            // Over 3 s each setup fault must be reported exactly once, the chase must not start,
            // and the first source keeps playing at 0.55.
            Assert.False(chase.IsChaseStarted);
            Assert.Equal(1, run.Count("error: Final Chase: setup is incomplete"));
            Assert.Equal(1, run.Count("warning: DRATETO Music: the Ritual track is not assigned"));
            Assert.True(sources[0].isPlaying);
            Assert.Equal(0.55f, sources[0].volume);
        }
    }
}
