using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRATETO.Modules.Shadows;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// The stand-in engine is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Drateto.Tests
{
    /// <summary>
    /// A fresh start of the stand-in engine with its own saved settings file, stepped at 60 frames a
    /// second, with the input a player gives.
    /// </summary>
    internal sealed class GameRun
    {
        public const float Frame = 1f / 60f;

        public GameRun(string firstScene = null, string prefsPath = null)
        {
            PrefsPath = prefsPath ?? Path.Combine(Path.GetTempPath(), "drateto-tests", Guid.NewGuid() + ".prefs");
            Engine.Start(PrefsPath, firstScene, Events.Add);
            Engine.Step(Frame);
        }

        public string PrefsPath { get; }

        public List<string> Events { get; } = new List<string>();

        /// <summary>Starts on the main menu and plays, as a player does.</summary>
        public static GameRun InMaze(string prefsPath = null)
        {
            var run = new GameRun("MainMenuScene", prefsPath);
            run.Click("PlayButton");
            run.Wait(0.2f);
            return run;
        }

        public static Transform Player => GameObject.Find("Player").transform;

        /// <summary>Takes the shadows out of the maze, for a test that needs the player left alone.</summary>
        public void RemoveShadows()
        {
            foreach (ShadowEnemy2D shadow in UnityEngine.Object.FindObjectsByType<ShadowEnemy2D>(FindObjectsSortMode.None))
            {
                UnityEngine.Object.Destroy(shadow.gameObject);
            }

            Wait(Frame);
        }

        /// <summary>Walks the player onto the named object and presses E there.</summary>
        public void Use(string name)
        {
            Player.position = GameObject.Find(name).transform.position;
            Wait(Frame);
            Hold(Key.E, Frame);
        }

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>(FindObjectsInactive.Include);

        public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

        public void Wait(float seconds)
        {
            for (int frame = 0; frame < Math.Max(1, (int)Math.Round(seconds / Frame)); frame++)
            {
                Engine.Step(Frame);
            }
        }

        public void Hold(Key key, float seconds)
        {
            Engine.SetKey(key, true);
            Wait(seconds);
            Engine.SetKey(key, false);
            Wait(Frame);
        }

        public void Click(string name) => Find<Button>(name).onClick.Invoke();

        /// <summary>The events that start with the text, cleared from the list.</summary>
        public int Count(string start)
        {
            int count = Events.Count(e => e.StartsWith(start, StringComparison.Ordinal));
            Events.RemoveAll(e => e.StartsWith(start, StringComparison.Ordinal));
            return count;
        }

        public static GameObject Create(string name, Transform parent = null)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            return gameObject;
        }
    }
}
