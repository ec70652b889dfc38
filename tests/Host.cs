using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary> Starts a scene through the example's own code on a fresh device: an empty data path and PlayerPrefs. </summary>
    public static class Host
    {
        public static string DataPath;

        /// <summary> A fresh data path, with the given PlayerPrefs, before any scene starts. </summary>
        public static void Fresh(params (string key, int value)[] prefs)
        {
            if (Directory.Exists(DataPath ?? "")) Directory.Delete(DataPath, true);
            DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
            foreach (var (key, value) in prefs) PlayerPrefs.SetInt(key, value);
            Application.openedUrls.Clear();
            AndroidJavaObject.startedActivities.Clear();
            Social.progress.Clear();
            UnityEngine.Analytics.Analytics.events.Clear();
        }

        public static void Load(string scene, params (string key, int value)[] prefs)
        {
            Fresh(prefs);
            Example.Scenes.Start(scene);
        }

        public static string Run(params string[] commands)
        {
            string output = "";
            foreach (var c in commands) output += Example.Commands.Run(c);
            return output;
        }

        public static T Find<T>(string name) => Engine.Find(name).GetComponent<T>();
    }
}
