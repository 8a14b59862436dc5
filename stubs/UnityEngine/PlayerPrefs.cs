// Stand-in for Unity's PlayerPrefs (UnityEngine): saved values kept in a file under
// Application.persistentDataPath, written at each change, so a second run sees the first run's saves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        /// <summary>
        /// path and Reload exist only in this stub. Unity's PlayerPrefs has neither member.
        /// </summary>
        public static string path { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                    {
                        string[] part = line.Split('\t');
                        if (part.Length != 3) continue;
                        string key = Uri.UnescapeDataString(part[1]), text = Uri.UnescapeDataString(part[2]);
                        if (part[0] == "i") values[key] = int.Parse(text, CultureInfo.InvariantCulture);
                        else if (part[0] == "f") values[key] = float.Parse(text, CultureInfo.InvariantCulture);
                        else values[key] = text;
                    }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        static T Get<T>(string key, T defaultValue)
        {
            return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, Values.Select(p => (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t"
                + Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }

        /// <summary>Drops the values held in memory, so the next read comes from the file.</summary>
        public static void Reload()
        {
            values = null;
        }
    }
}
