/*
 * Creates scene contents in code each time a scene loads. Install subscribes OnSceneLoaded before
 * the first load, and the handler picks the menu or maze builder by scene name and ignores other
 * scenes. The maze builder turns the MazeMap text into floor and wall tilemaps plus anchor
 * transforms. It then places relics, crates, altars, the player, shadows, UI and controllers,
 * handing each the shared objects it needs: one GameAudioController, the navigation, and the
 * player's transform, health and lamp. Small Create helpers parent each new object at its parent's
 * origin, and CreateSprite gives each object its own named blank sprite.
 */
using System.Collections.Generic;
using DRATETO.GameUI;
using DRATETO.Modules;
using DRATETO.Modules.Audio;
using DRATETO.Modules.FinalChase;
using DRATETO.Modules.Lamp;
using DRATETO.Modules.Music;
using DRATETO.Modules.Relics;
using DRATETO.Modules.Shadows;
using Drateto.Maze;
using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace DRATETO
{
    /// <summary>
    /// Builds what MainMenuScene and SampleScene hold when either loads, in place of scene files.
    /// Each scene is built under an inactive root, joined through the components' own Configure
    /// methods, and woken by activating the root last. Art and sounds are blank placeholders: empty
    /// sprites and silent clips named after what they stand for.
    /// </summary>
    public static class GameSceneSetup
    {
        /// <summary>
        /// Scene names are compared with ==, so they must match exactly, case included.
        /// </summary>
        private const string MainMenuSceneName = "MainMenuScene";
        private const string GameplaySceneName = "SampleScene";
        /// <summary>
        /// Passed unchanged to every shadow's Configure.
        /// </summary>
        private const float ShadowMovementSpeed = 3.5f;
        /// <summary>
        /// One radius for both the player's and the shadows' circle colliders.
        /// </summary>
        private const float BodyRadius = 0.35f;
        private const float GlobalLightIntensity = 0.3f;

        /// <summary>
        /// The maze, top row first: # wall, P player start, X exit, 1 to 4 the relics' spawn points,
        /// C loot crate spawn points, A altars (needing relics 1 to 4 in reading order), S shadows;
        /// every other cell is floor.
        /// </summary>
        private static readonly string[] MazeMap =
        {
            "#################################################",
            "#....1......#......C......#...#.....#.......#...#",
            "#.###.#.#####.#######.#.#.#.#.###.#.###.#.#.###.#",
            "#...#.#.............#...#.#.#....A#...#.#.#.....#",
            "###.#.#############.#.###.#.#########.###.#####.#",
            "#...#.#..C#.......#.#.#.......#...........#.#A..#",
            "#.#.###.#.#.#####.#.#.#.#####.#.#######.###.#.###",
            "#.#.....#...#.........#S......#.#.....#.#.....#.#",
            "#.###.#.###.#.#######.#########.#.#.#.#.#####.#.#",
            "#P..........#...#....3#.......#.#.#.#...#...#..X#",
            "#.#.###.#######.#.#####.###.#.#.#.#.###.#.#.#.#.#",
            "#.............#...#...#.....#...#......A..#...#.#",
            "#############.#####.#.#.#########.###.#######.###",
            "#...#.........#C..#.#...#.#4......#.........#...#",
            "#.#.#.###.###.#.#.#.#####.#.#####.#.#####.#.###.#",
            "#.#.#.#...#...#.#.#.#...#.#.#...#.......#C..#...#",
            "#.#.#.#####.#.#.#.#.#.#.#.#.#.###.#.###.#.#.#.#.#",
            "#.....#.....#2....#.#.#.#.....#....A......#.#...#",
            "#.#####.#####.###.#.#.#.#######.###.#########.#.#",
            "#...............#.....#..C......#..........S....#",
            "#################################################",
        };

        /// <summary>
        /// Runs once before the first scene load, so the handler is already subscribed when
        /// MainMenuScene itself loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Install()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Only the name is checked and the load mode is ignored, so loading the same scene
            // again builds its contents again.
            if (scene.name == MainMenuSceneName)
            {
                BuildMainMenu();
            }
            else if (scene.name == GameplaySceneName)
            {
                BuildMaze();
            }
        }

        private static void BuildMainMenu()
        {
            var root = new GameObject("MainMenu");
            root.SetActive(false);

            // Each scene gets one GameAudioController, shared by every button's click feedback and
            // by the settings.
            GameAudioController audio = CreateGameAudio(root.transform);
            MenuMusicController music = Create("MenuMusic", root.transform).AddComponent<MenuMusicController>();
            music.Configure(music.gameObject.AddComponent<AudioSource>(), Silence("menu_theme"));

            // MainMenuController finds the settings button, panel and close button by these names.
            Transform canvas = Create("MainMenuCanvas", root.transform).transform;
            MainMenuController menu = Create("MainMenuPanel", canvas).AddComponent<MainMenuController>();
            Button playButton = CreateButton("PlayButton", menu.transform, audio);
            CreateButton("SettingsButton", menu.transform, audio);
            Button exitButton = CreateButton("ExitButton", menu.transform, audio);

            // Fields are set by their serialized names. If a field is renamed, FindProperty
            // returns null and the assignment throws. ApplyModifiedProperties writes the values
            // back into the component.
            var serializedMenu = new SerializedObject(menu);
            serializedMenu.FindProperty("playButton").objectReferenceValue = playButton;
            serializedMenu.FindProperty("exitButton").objectReferenceValue = exitButton;
            serializedMenu.ApplyModifiedProperties();

            // The settings card sits inside GameSettingsPanel and holds the close button as well
            // as the sliders and toggle created below.
            Transform settingsCard = Create("SettingsCard", Create("GameSettingsPanel", canvas).transform).transform;
            CreateButton("CloseSettingsButton", settingsCard, audio);

            // Kept outside the settings panel, so it stays active while the panel is hidden.
            GameSettingsController settings = Create("GameSettings", root.transform).AddComponent<GameSettingsController>();
            // Controls are passed in the order master, music, effects, fullscreen, which must
            // match Configure's parameters.
            settings.Configure(
                Create("MasterVolumeSlider", settingsCard).AddComponent<Slider>(),
                Create("MusicVolumeSlider", settingsCard).AddComponent<Slider>(),
                Create("EffectsVolumeSlider", settingsCard).AddComponent<Slider>(),
                Create("FullscreenToggle", settingsCard).AddComponent<Toggle>(),
                audio);

            // Activation is when the components' Awake and OnEnable run. Every Configure call
            // above therefore lands before them; one moved after this line would run after them.
            root.SetActive(true);
        }

        private static void BuildMaze()
        {
            var root = new GameObject("Maze");
            root.SetActive(false);

            GameAudioController audio = CreateGameAudio(root.transform);
            // Only Walls gets a TilemapCollider2D. That makes its tiles collide and is what
            // ConsoleHost's map view draws as '#'.
            Tilemap floor = Create("Floor", root.transform).AddComponent<Tilemap>();
            Tilemap walls = Create("Walls", root.transform).AddComponent<Tilemap>();
            walls.gameObject.AddComponent<TilemapCollider2D>();
            // Altar and shadow positions come back in reading order: top text row first, left to
            // right.
            MazeLayoutReferences layout = BuildLayout(floor, walls, root.transform, out List<Vector3> altarPositions, out List<Vector3> shadowPositions);

            var pickups = new RelicPickup[RelicsController.RelicCount];
            for (int index = 0; index < pickups.Length; index++)
            {
                // Indices below RelicCount hold the relics' points because BuildLayout put them
                // first, so index 0 is the cell marked '1'.
                pickups[index] = CreateSprite("Relic_" + (index + 1), layout.GetItemSpawnPoint(index).position, root.transform).AddComponent<RelicPickup>();
                pickups[index].Configure(index);
            }

            // Spawn points past the relics' hold loot crates.
            for (int index = pickups.Length; index < layout.ItemSpawnPoints.Count; index++)
            {
                // Crates are numbered from 1 after the relics: index RelicCount becomes
                // LootCrate_1.
                CreateSprite("LootCrate_" + (index - pickups.Length + 1), layout.GetItemSpawnPoint(index).position, root.transform).AddComponent<LootCrateController>();
            }

            // All altars share these two sprites rather than each making its own pair.
            Sprite inactiveAltar = BlankSprite("altar_unlit");
            Sprite activeAltar = BlankSprite("altar_lit");
            var altars = new RelicAltar[altarPositions.Count];
            for (int index = 0; index < altars.Length; index++)
            {
                GameObject altarObject = CreateSprite("Altar_" + (index + 1), altarPositions[index], root.transform);
                altars[index] = altarObject.AddComponent<RelicAltar>();
                // Altar i receives index i in reading order, together with its own SpriteRenderer.
                altars[index].Configure(index, altarObject.GetComponent<SpriteRenderer>(), inactiveAltar, activeAltar);
            }

            CreateSprite("MazeStartMarker", layout.PlayerStartPoint.position, root.transform).AddComponent<MazeStartMarkerVisibility>();
            ShadowNavigation2D navigation = Create("ShadowNavigation", root.transform).AddComponent<ShadowNavigation2D>();
            // Only the floor tilemap is handed over as walkable.
            navigation.AssignWalkableTilemap(floor);

            GameObject player = CreateSprite("Player", layout.PlayerStartPoint.position, root.transform);
            // PlayerController2D looks up this Rigidbody2D in Awake, and that lookup happens when
            // the root activates, after everything here has been added.
            player.AddComponent<Rigidbody2D>();
            player.AddComponent<CircleCollider2D>().radius = BodyRadius;
            PlayerController2D controller = player.AddComponent<PlayerController2D>();
            PlayerHealth health = player.AddComponent<PlayerHealth>();
            LampController2D lamp = player.AddComponent<LampController2D>();
            // The light is a child of the player, so it moves with the player's transform.
            Light2D lampLight = Create("LampLight", player.transform).AddComponent<Light2D>();
            lamp.AssignLight(lampLight);
            lamp.ConfigureAudio(audio);
            player.AddComponent<PlayerFootstepAudio>().Configure(controller, audio);

            var shadows = new ShadowEnemy2D[shadowPositions.Count];
            for (int index = 0; index < shadows.Length; index++)
            {
                GameObject shadowObject = CreateSprite("Shadow_" + (index + 1), shadowPositions[index], root.transform);
                shadowObject.AddComponent<Rigidbody2D>();
                shadowObject.AddComponent<CircleCollider2D>().radius = BodyRadius;
                shadows[index] = shadowObject.AddComponent<ShadowEnemy2D>();
                // Every shadow gets the same player transform, health, lamp, navigation and speed.
                shadows[index].Configure(player.transform, health, lamp, navigation, ShadowMovementSpeed);
            }

            Transform canvas = Create("GameCanvas", root.transform).transform;
            Text counterText = CreateText("RelicCounter", canvas, string.Empty);
            Text promptText = CreateText("PromptText", Create("PromptPanel", canvas).transform, string.Empty);
            Text messageText = CreateText("MessageText", Create("MessagePanel", canvas).transform, string.Empty);
            GameObject bannerPanel = Create("EventBanner", canvas);
            Text bannerText = CreateText("EventBannerText", bannerPanel.transform, string.Empty);
            GameObject victoryPanel = Create("VictoryPanel", canvas);
            CreateText("VictoryText", victoryPanel.transform, "ВЫ ВЫБРАЛИСЬ ИЗ ЛАБИРИНТА");
            GameObject defeatPanel = Create("DefeatPanel", canvas);
            CreateText("DefeatText", defeatPanel.transform, "ТЕНИ ПОГЛОТИЛИ ВАС");
            GameUIController gameUI = Create("GameUI", canvas).AddComponent<GameUIController>();
            // Configure hides both end panels right away.
            gameUI.Configure(victoryPanel, defeatPanel);

            RelicsController relics = Create("Relics", root.transform).AddComponent<RelicsController>();
            // Pickups are in relic order and altars in reading order, alongside the three UI
            // texts.
            relics.Configure(player.transform, pickups, altars, counterText, promptText, messageText);
            relics.ConfigureAudio(audio);

            Light2D globalLight = Create("GlobalLight", root.transform).AddComponent<Light2D>();
            globalLight.intensity = GlobalLightIntensity;
            // The final chase receives both tilemaps, the exit anchor and an empty ShadowHorde
            // object to parent to.
            FinalChaseController finalChase = Create("FinalChase", root.transform).AddComponent<FinalChaseController>();
            finalChase.Configure(
                relics,
                player.transform,
                health,
                lamp,
                lampLight,
                globalLight,
                navigation,
                shadows,
                floor,
                walls,
                layout.ExitPoint,
                gameUI,
                Create("ShadowHorde", root.transform).transform,
                bannerPanel,
                bannerText);

            HorrorMusicController music = Create("Music", root.transform).AddComponent<HorrorMusicController>();
            // Two AudioSources on the music object, three themes, and null for the last argument.
            music.Configure(
                relics,
                finalChase,
                music.gameObject.AddComponent<AudioSource>(),
                music.gameObject.AddComponent<AudioSource>(),
                Silence("exploration_theme"),
                Silence("ritual_theme"),
                Silence("chase_theme"),
                null);

            root.SetActive(true);
        }

        /// <summary>
        /// Lays the map's tiles and anchors. Item spawn points list the relics' first, in order, then
        /// the crates'.
        /// </summary>
        private static MazeLayoutReferences BuildLayout(
            Tilemap floor,
            Tilemap walls,
            Transform root,
            out List<Vector3> altarPositions,
            out List<Vector3> shadowPositions)
        {
            // One tile asset of each kind is reused for every cell.
            Tile floorTile = ScriptableObject.CreateInstance<Tile>();
            Tile wallTile = ScriptableObject.CreateInstance<Tile>();
            Transform anchors = Create("MazeAnchors", root).transform;
            Transform startPoint = null;
            Transform exitPoint = null;
            var relicPoints = new Transform[RelicsController.RelicCount];
            var spawnPoints = new List<Transform>();
            altarPositions = new List<Vector3>();
            shadowPositions = new List<Vector3>();

            for (int row = 0; row < MazeMap.Length; row++)
            {
                for (int column = 0; column < MazeMap[row].Length; column++)
                {
                    char symbol = MazeMap[row][column];
                    // Text rows are flipped so the top row gets the highest y. With the map's 21
                    // rows, the 'P' in text row 9, column 1, lands at cell (1, 11).
                    var cell = new Vector3Int(column, MazeMap.Length - 1 - row, 0);
                    if (symbol == '#')
                    {
                        // Wall cells get no floor tile, so the floor tilemap holds exactly the
                        // open cells.
                        walls.SetTile(cell, wallTile);
                        continue;
                    }

                    // Every other symbol also gets a floor tile, so markers always stand on floor.
                    floor.SetTile(cell, floorTile);
                    Vector3 position = floor.GetCellCenterWorld(cell);
                    switch (symbol)
                    {
                        case 'P':
                            // A later 'P' replaces an earlier one, and with no 'P' startPoint
                            // stays null when passed to Configure; 'X' behaves the same way.
                            startPoint = CreateAt("PlayerStart", position, anchors).transform;
                            break;
                        case 'X':
                            // The exit is a visible sprite, while the start is a bare anchor.
                            exitPoint = CreateSprite("Exit", position, anchors).transform;
                            break;
                        case 'C':
                            spawnPoints.Add(CreateAt("ItemSpawn", position, anchors).transform);
                            break;
                        case 'A':
                            altarPositions.Add(position);
                            break;
                        case 'S':
                            shadowPositions.Add(position);
                            break;
                        case >= '1' and <= '4':
                            // The slot comes from the digit, not from reading order: '3' goes to
                            // index 2 even though it appears before '2' in the map.
                            relicPoints[symbol - '1'] = CreateAt("ItemSpawn", position, anchors).transform;
                            break;
                    }
                }
            }

            // Relic points go to indices 0 to RelicCount-1, ahead of the crates' points in reading
            // order.
            spawnPoints.InsertRange(0, relicPoints);
            MazeLayoutReferences layout = Create("MazeLayout", root).AddComponent<MazeLayoutReferences>();
            layout.Configure(startPoint, exitPoint, spawnPoints.ToArray());
            return layout;
        }

        private static GameAudioController CreateGameAudio(Transform parent)
        {
            GameAudioController audio = Create("GameAudio", parent).AddComponent<GameAudioController>();
            audio.Configure(
                audio.gameObject.AddComponent<AudioSource>(),
                Silence("button_click"),
                Silence("loot_crate_open"),
                Silence("relic_pickup"),
                Silence("lamp_ignition"),
                Silence("lamp_break"),
                Silence("lamp_out"),
                new[] { Silence("footstep_1"), Silence("footstep_2") });
            return audio;
        }

        private static Button CreateButton(string name, Transform parent, GameAudioController audio)
        {
            Button button = Create(name, parent).AddComponent<Button>();
            // Every button gets click feedback through the shared audio controller.
            button.gameObject.AddComponent<ButtonSoundFeedback>().Configure(audio);
            return button;
        }

        private static Text CreateText(string name, Transform parent, string text)
        {
            Text label = Create(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        private static GameObject CreateSprite(string name, Vector3 position, Transform parent)
        {
            GameObject spriteObject = CreateAt(name, position, parent);
            // The sprite takes the object's name, so ConsoleHost's legend does not repeat it.
            spriteObject.AddComponent<SpriteRenderer>().sprite = BlankSprite(name);
            return spriteObject;
        }

        private static GameObject CreateAt(string name, Vector3 position, Transform parent)
        {
            GameObject placed = Create(name, parent);
            placed.transform.position = position;
            return placed;
        }

        private static GameObject Create(string name, Transform parent)
        {
            var child = new GameObject(name);
            // Passing false keeps the local transform, so the child sits at its parent's origin
            // until CreateAt sets its world position.
            child.transform.SetParent(parent, false);
            return child;
        }

        private static Sprite BlankSprite(string name)
        {
            // A 1x1 texture with a centred pivot; at Sprite.Create's default of 100 pixels per
            // unit it is 0.01 units wide.
            Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        private static AudioClip Silence(string name)
        {
            // 44100 samples on one channel at 44100 Hz make a one-second clip, not streamed.
            return AudioClip.Create(name, 44100, 1, 44100, false);
        }
    }
}
