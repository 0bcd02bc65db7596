using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in engine is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Drateto.Tests
{
    /// <summary>
    /// A fresh start of the stand-in engine with its own saved settings file, stepped at 60 frames a second.
    /// </summary>
    internal sealed class GameRun
    {
        public const float Frame = 1f / 60f;

        public GameRun(string firstScene = null, string prefsPath = null)
        {
            PrefsPath = prefsPath ?? Path.Combine(Path.GetTempPath(), "drateto-tests", Guid.NewGuid() + ".prefs");
            Engine.Start(PrefsPath, firstScene, Events.Add);
        }

        public string PrefsPath { get; }

        public List<string> Events { get; } = new List<string>();

        public void Wait(float seconds)
        {
            for (int frame = 0; frame < Mathf.Max(1, (int)Math.Round(seconds / Frame)); frame++)
            {
                Engine.Step(Frame);
            }
        }

        public static GameObject Create(string name, Transform parent = null)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            return gameObject;
        }

        public static AudioClip Clip(string name) => AudioClip.Create(name, 4410, 1, 44100, false);
    }
}
