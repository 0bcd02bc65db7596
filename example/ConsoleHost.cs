/*
 * Runs a game session from text commands. The constructor starts Engine on MainMenuScene with a
 * logger that stamps each line with unscaled time, then steps one frame. Execute splits a line
 * into words and picks a case by the first word. Timed commands advance the game by calling Wait,
 * which steps Engine in fixed frames; key commands hold a key down across those frames, and UI
 * commands act on a named active Button, Slider or Toggle. Engine is stepped only in the
 * constructor and in Wait, so this class advances no game time between commands. Look renders a
 * text snapshot of the scene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Drateto.Example
{
    /// <summary>
    /// The host's part: starts the stand-in engine on MainMenuScene, steps it at 60 frames a second
    /// of game time, turns typed commands into key presses and UI input, and prints what happens.
    /// </summary>
    public sealed class ConsoleHost
    {
        /// <summary>
        /// Length of one stepped frame; Wait turns any duration into a whole number of these.
        /// </summary>
        private const float Frame = 1f / 60f;

        /// <summary>
        /// Lookups use the default case-sensitive comparer, so "W" is not found and the command
        /// falls through to the usage text; the same keys are printed in that text.
        /// </summary>
        private static readonly Dictionary<string, Key> Keys = new Dictionary<string, Key>
        {
            ["w"] = Key.W,
            ["a"] = Key.A,
            ["s"] = Key.S,
            ["d"] = Key.D,
            ["e"] = Key.E,
            ["f"] = Key.F,
            ["up"] = Key.UpArrow,
            ["down"] = Key.DownArrow,
            ["left"] = Key.LeftArrow,
            ["right"] = Key.RightArrow,
        };

        private readonly TextWriter output;

        public ConsoleHost(TextWriter output, string prefsPath)
        {
            this.output = output;
            // Each log line gets Time.unscaledTime, right-aligned in seven characters with two
            // decimals in invariant culture; at 1.5 s a line reads "[   1.50] ...".
            Engine.Start(prefsPath, "MainMenuScene", line =>
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0,7:0.00}] {1}", Time.unscaledTime, line)));
            // One frame is stepped before any command arrives, so the first command meets a game
            // that has already run once.
            Engine.Step(Frame);
        }

        public bool IsRunning => Application.isPlaying;

        /// <summary>Closes the window, as the player would.</summary>
        public void Close() => Application.Quit();

        public void Execute(string line)
        {
            // Repeated spaces are tolerated because empty entries are dropped, but tabs are not
            // separators: "wait\t1" is one word and prints the usage text. A blank line returns
            // with no output.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

            // Each when-clause checks the word count and parses the arguments. Any mismatch (an
            // unknown word, a wrong count, a bad number or an unknown key) reaches default. For
            // example, "hold w" has two words and prints the usage text instead of holding.
            switch (words[0])
            {
                case "wait" when words.Length == 2 && TryNumber(words[1], out float seconds):
                    Wait(seconds);
                    break;
                case "press" when words.Length == 2 && Keys.TryGetValue(words[1], out Key key):
                    // A press is a hold of exactly one frame.
                    Hold(key, Frame);
                    break;
                // "hold w 0.5" keeps W down for Math.Round(0.5 / (1/60)) = 30 frames.
                case "hold" when words.Length == 3 && Keys.TryGetValue(words[1], out Key key) && TryNumber(words[2], out float seconds):
                    Hold(key, seconds);
                    break;
                case "click" when words.Length == 2:
                    Use<Button>(words[1], button => button.onClick.Invoke());
                    break;
                case "slide" when words.Length == 3 && TryNumber(words[2], out float value):
                    // Negative values are refused by TryNumber, so "slide X -1" prints the usage
                    // text instead of moving the slider.
                    Use<Slider>(words[1], slider => slider.value = value);
                    break;
                case "toggle" when words.Length == 2:
                    Use<Toggle>(words[1], toggle => toggle.isOn = !toggle.isOn);
                    break;
                case "look":
                    output.Write(Look());
                    break;
                case "quit":
                    Close();
                    break;
                default:
                    output.WriteLine("commands: wait S | press KEY | hold KEY S | click NAME | slide NAME V | toggle NAME | look | quit;"
                        + " keys: " + string.Join(" ", Keys.Keys));
                    break;
            }
        }

        /// <summary>
        /// Accepts invariant-culture numbers, exponent form included, and refuses negatives; "1,5"
        /// fails because thousands separators are not allowed, and "NaN" parses but fails the &gt;=
        /// 0 test.
        /// </summary>
        private static bool TryNumber(string text, out float value) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= 0f;

        private void Wait(float seconds)
        {
            // The frame count is re-evaluated each pass and rounds to nearest with ties to even:
            // wait 1 gives 60 frames, wait 0.01 gives round(0.6) = 1, and wait 0.005 gives
            // round(0.3) = 0. Stepping stops early as soon as IsRunning turns false, so a quit
            // during a wait ends it.
            for (int frame = 0; frame < (int)Math.Round(seconds / Frame) && IsRunning; frame++)
            {
                Engine.Step(Frame);
            }
        }

        private void Hold(Key key, float seconds)
        {
            Engine.SetKey(key, true);
            // The Max guarantees at least one step between key down and key up, so even "hold w 0"
            // registers for one frame (Wait(Frame) rounds to 1).
            Wait(Math.Max(seconds, Frame));
            Engine.SetKey(key, false);
        }

        private void Use<T>(string name, Action<T> action) where T : Component
        {
            // GameObject.Find returns only active objects, and when names repeat it returns one of
            // them.
            GameObject target = GameObject.Find(name);
            // A missing object and a missing component both give the same message; for example,
            // "click PlayButton" on an object without a Button prints "there is no active button
            // named PlayButton".
            T control = target != null ? target.GetComponent<T>() : null;
            if (control == null)
            {
                output.WriteLine("there is no active " + typeof(T).Name.ToLowerInvariant() + " named " + name);
                return;
            }

            action(control);
        }

        /// <summary>The maze as text with the objects and the guide line on it, then the UI, lights and sounds.</summary>
        private static string Look()
        {
            var text = new StringBuilder();
            // The map is drawn only when tilemaps exist, so in the menu scene Look lists just
            // controls, lights and sounds.
            Tilemap[] tilemaps = Object.FindObjectsByType<Tilemap>(FindObjectsSortMode.None);
            if (tilemaps.Length > 0)
            {
                DrawMaze(text, tilemaps);
            }

            // Every component in the scene is visited, and the switch keeps only the listed types
            // by mapping all others to null. SortMode.None promises no order for the printed
            // lines.
            foreach (Component control in Object.FindObjectsByType<Component>(FindObjectsSortMode.None))
            {
                string line = control switch
                {
                    Text label => "text " + label.name + ": " + label.text,
                    Button => "button " + control.name,
                    Slider slider => string.Format(CultureInfo.InvariantCulture, "slider {0} = {1:0.00}", slider.name, slider.value),
                    Toggle toggle => "toggle " + toggle.name + (toggle.isOn ? " on" : " off"),
                    Light2D light => string.Format(CultureInfo.InvariantCulture, "light {0} {1}, intensity {2:0.00}, radius {3:0.00}",
                        light.name, light.enabled ? "on" : "off", light.intensity, light.pointLightOuterRadius),
                    AudioSource source when source.isPlaying || source.isPaused => string.Format(CultureInfo.InvariantCulture,
                        "sound {0} on {1}{2}, volume {3:0.00}{4}", source.clip.name, source.name, source.loop ? " (loop)" : string.Empty,
                        source.volume * AudioListener.volume, source.isPaused ? ", paused" : string.Empty),
                    _ => null
                };

                if (line != null)
                {
                    text.AppendLine(line);
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// # is a tile of a tilemap with a collider (a wall), . any other tile, * the guide line; an
        /// object with a visible sprite shows as its name's first letter, listed after the map.
        /// </summary>
        private static void DrawMaze(StringBuilder text, Tilemap[] tilemaps)
        {
            // The grid spans the union of all tilemaps' cell bounds, with the max edges exclusive:
            // an xMin of 0 and an xMax of 49 give a width of 49.
            int xMin = tilemaps.Min(map => map.cellBounds.xMin);
            int yMin = tilemaps.Min(map => map.cellBounds.yMin);
            int width = tilemaps.Max(map => map.cellBounds.xMax) - xMin;
            int height = tilemaps.Max(map => map.cellBounds.yMax) - yMin;
            // Every row starts as spaces, so cells without any tile stay blank.
            char[][] rows = Enumerable.Range(0, height).Select(_ => new string(' ', width).ToCharArray()).ToArray();

            // A tilemap counts as walls when its object carries a TilemapCollider2D.
            bool IsWall(Tilemap map) => map.GetComponent<TilemapCollider2D>() != null;

            void Mark(Vector3 position, char symbol)
            {
                // Every world position goes through the first tilemap's grid, whichever tilemap
                // the tile came from. The row is flipped because cell y grows upward while text
                // rows go down: with yMin 0 and height 21, y 20 becomes row 0. Positions outside
                // the grid are dropped.
                Vector3Int cell = tilemaps[0].WorldToCell(position);
                int row = height - 1 - (cell.y - yMin);
                if (row >= 0 && row < height && cell.x - xMin >= 0 && cell.x - xMin < width)
                {
                    rows[row][cell.x - xMin] = symbol;
                }
            }

            for (int y = yMin; y < yMin + height; y++)
            {
                for (int x = xMin; x < xMin + width; x++)
                {
                    var cell = new Vector3Int(x, y, 0);
                    // When tiles overlap, a wall tile wins over a floor tile at the same cell;
                    // otherwise the first tilemap that has a tile there is used.
                    Tilemap tilemap = tilemaps.FirstOrDefault(map => map.HasTile(cell) && IsWall(map))
                        ?? tilemaps.FirstOrDefault(map => map.HasTile(cell));
                    if (tilemap != null)
                    {
                        Mark(tilemap.GetCellCenterWorld(cell), IsWall(tilemap) ? '#' : '.');
                    }
                }
            }

            // Only enabled lines are drawn. Each point marks one cell, so the cells between two
            // distant points stay unmarked.
            foreach (LineRenderer line in Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None).Where(line => line.enabled))
            {
                for (int index = 0; index < line.positionCount; index++)
                {
                    Mark(line.GetPosition(index), '*');
                }
            }

            var legend = new List<string>();
            // Sprites are marked after the line, so they overwrite '*' and tiles in their cell,
            // and of two sprites in one cell the later one shows. The legend adds the sprite
            // asset's name only when it differs from the object's name.
            foreach (SpriteRenderer sprite in Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None).Where(sprite => sprite.enabled))
            {
                Vector3 position = sprite.transform.position;
                Mark(position, sprite.name[0]);
                legend.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} ({2:0.0}, {3:0.0}){4}", sprite.name[0], sprite.name,
                    position.x, position.y, sprite.sprite != null && sprite.sprite.name != sprite.name ? " " + sprite.sprite.name : string.Empty));
            }

            // Map rows are written first, top row first, then the legend entries.
            foreach (char[] row in rows)
            {
                text.AppendLine(new string(row));
            }

            foreach (string entry in legend)
            {
                text.AppendLine(entry);
            }
        }
    }
}
