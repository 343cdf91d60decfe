// Stand-in for Application, Time, Screen, PlayerPrefs and QualitySettings on an Android phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        /// <summary>
        /// Always Android here; Unity reports the platform the game runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string persistentDataPath { get; internal set; } = "";
        public static string loadedLevelName { get; internal set; } = "";
        internal static string pendingLevel;
        internal static bool quit;
        public static void LoadLevel(string name) => pendingLevel = name;
        public static void Quit() => quit = true;
        public static void OpenURL(string url) => Phone.Open(url);
    }

    public static class Time
    {
        internal static float levelStart;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Every frame counts as 1/30 s here, where Unity measures each frame's real time.
        /// </summary>
        public static float deltaTime => 1f / 30;
        public static float smoothDeltaTime => 1f / 30;
        public static float timeSinceLevelLoad => time - levelStart;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1136x640 screen; Unity reports the device's resolution.
        /// </summary>
        public static int width => 1136;
        public static int height => 640;
    }

    public static class QualitySettings
    {
        // kept in PlayerPrefs, as the player does
        public static int GetQualityLevel() => PlayerPrefs.GetInt("UnityGraphicsQuality", 2);
        public static void SetQualityLevel(int l) => PlayerPrefs.SetInt("UnityGraphicsQuality", l);
    }

    // kept in <persistentDataPath>/PlayerPrefs.json, written on every change
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> prefs;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        internal static void Reset() => prefs = null;
        static Dictionary<string, JsonElement> P => prefs ??= System.IO.File.Exists(File)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, JsonElement>();
        static void Set(string k, object v) { P[k] = JsonSerializer.SerializeToElement(v); Save(); }
        static bool Get(string k, JsonValueKind kind, out JsonElement e) => P.TryGetValue(k, out e) && e.ValueKind == kind;

        public static void SetInt(string k, int v) => Set(k, v);
        public static void SetString(string k, string v) => Set(k, v ?? "");
        public static int GetInt(string k, int d = 0) => Get(k, JsonValueKind.Number, out var e) ? e.GetInt32() : d;
        public static string GetString(string k, string d = "") => Get(k, JsonValueKind.String, out var e) ? e.GetString() : d;
        public static bool HasKey(string k) => P.ContainsKey(k);
        public static void DeleteKey(string k) { P.Remove(k); Save(); }
        public static void DeleteAll() { P.Clear(); Save(); }
        public static void Save() => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(P));
    }
}
