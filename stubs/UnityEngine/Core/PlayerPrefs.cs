// Stand-in for UnityEngine.PlayerPrefs: kept in a JSON file (env GAME_PLAYERPREFS, default playerprefs.json in the
// working directory), read on first use and written on every change, so a restart keeps what was stored.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Values sit in one lazily loaded dictionary behind one lock. Unlike Unity, there is no
    /// SetInt, SetFloat, GetFloat or HasKey, and no getter without a default, so GetInt can only
    /// find an int that was read from the file.
    /// </summary>
    public class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;   // int, float or string

        static string FilePath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_PLAYERPREFS");
                return string.IsNullOrEmpty(p) ? Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.json") : p;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                var d = new Dictionary<string, object>();
                try
                {
                    string path = FilePath;
                    if (File.Exists(path))
                    {
                        foreach (var kv in JObject.Parse(File.ReadAllText(path)))
                        {
                            switch (kv.Value.Type)
                            {
                                case JTokenType.Integer: d[kv.Key] = (int)(long)kv.Value; break;
                                case JTokenType.Float: d[kv.Key] = (float)(double)kv.Value; break;
                                case JTokenType.String: d[kv.Key] = (string)kv.Value; break;
                            }
                        }
                    }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + FilePath + ": " + e.Message); }
                return s_Values = d;
            }
        }

        static void Write()
        {
            var o = new JObject();
            foreach (var kv in Values)
            {
                if (kv.Value is int i) o[kv.Key] = i;
                else if (kv.Value is float f) o[kv.Key] = (double)f;
                else o[kv.Key] = (string)kv.Value;
            }
            try
            {
                string path = FilePath;
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(path, o.ToString());
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot write " + FilePath + ": " + e.Message); }
        }

        static void Set(string key, object value)
        {
            lock (s_Lock) { Values[key] = value; Write(); }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (s_Lock) { return Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }
        }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Write(); } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Write(); } }
        /// <summary>
        /// Every change already writes the file, so Save only rewrites the same contents.
        /// </summary>
        public static void Save() { lock (s_Lock) Write(); }

        // EngineLoop.Reset: read the file again on next use.
        internal static void DropCache() { lock (s_Lock) s_Values = null; }
    }
}
