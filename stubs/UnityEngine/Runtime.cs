// Stand-in for the Unity engine (not Unity's code): time, the application, logging, the screen and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        private static float scale = 1f;

        public static float time => (float)timeAsDouble;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)unscaledTimeAsDouble;
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Fixed at 0.02 with no setter, whereas Unity's fixedDeltaTime can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; private set; }
        public static double timeAsDouble { get; private set; }
        public static double unscaledTimeAsDouble { get; private set; }
        internal static double fixedTimeAsDouble { get; set; }

        public static float timeScale
        {
            get => scale;
            set => scale = Math.Max(0f, value);
        }

        internal static void Reset()
        {
            scale = 1f;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeAsDouble = unscaledTimeAsDouble = fixedTimeAsDouble = 0d;
        }

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTimeAsDouble += seconds;
            // Scaled by timeScale but not capped, whereas Unity limits deltaTime to
            // Time.maximumDeltaTime.
            deltaTime = seconds * scale;
            timeAsDouble += deltaTime;
        }
    }

    public static class Application
    {
        /// <summary>Raised when the application quits, after OnApplicationQuit.</summary>
        public static event Action quitting;

        public static bool isPlaying { get; internal set; }

        /// <summary>Closes the game: every active script gets OnApplicationQuit, then play ends.</summary>
        public static void Quit()
        {
            if (!isPlaying)
            {
                return;
            }

            Engine.Quit();
            isPlaying = false;
            Engine.Report("quit");
            quitting?.Invoke();
        }

        internal static void Reset()
        {
            quitting = null;
            isPlaying = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Report("log: " + message);

        public static void LogWarning(object message) => Engine.Report("warning: " + message);

        public static void LogError(object message) => Engine.Report("error: " + message);
    }

    public static class Screen
    {
        private static bool fullScreenValue;

        public static bool fullScreen
        {
            get => fullScreenValue;
            set
            {
                if (value != fullScreenValue)
                {
                    fullScreenValue = value;
                    Engine.Report(value ? "fullscreen on" : "fullscreen off");
                }
            }
        }
    }

    /// <summary>Values kept in memory; Save writes them to the file that Engine.Start read them from.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private static string path;

        public static float GetFloat(string key, float defaultValue) =>
            values.TryGetValue(key, out string value) ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;

        public static void SetFloat(string key, float value) => values[key] = value.ToString("R", CultureInfo.InvariantCulture);

        public static int GetInt(string key, int defaultValue) =>
            values.TryGetValue(key, out string value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;

        public static void SetInt(string key, int value) => values[key] = value.ToString(CultureInfo.InvariantCulture);

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, values.Select(pair => pair.Key + "=" + pair.Value));
        }

        internal static void Load(string prefsPath)
        {
            path = prefsPath;
            values.Clear();
            if (!File.Exists(path))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    values[line.Substring(0, separator)] = line.Substring(separator + 1);
                }
            }
        }
    }
}
