using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.System.Security
{
    /// <summary>
    /// Typed saved values over PlayerPrefs. It keeps the list of its keys in PlayerPrefs too, so
    /// the whole store can be read out as one text (ReadALLData) for the cloud save and written
    /// back (ParseAndSetAllData).
    /// </summary>
    public static class JEDataAccess
    {
        const string KeyList = "JEDataAccess.keys";

        static List<string> Keys()
        {
            string list = PlayerPrefs.GetString(KeyList, string.Empty);
            return list.Length == 0 ? new List<string>() : list.Split('\n').Select(global::System.Uri.UnescapeDataString).ToList();
        }

        /// <summary>Records a key as "i:name" or "s:name" so ReadALLData knows how to read it.</summary>
        static void Register(string kind, string key)
        {
            List<string> keys = Keys();
            if (keys.Contains(kind + key)) return;
            keys.Add(kind + key);
            PlayerPrefs.SetString(KeyList, string.Join("\n", keys.Select(global::System.Uri.EscapeDataString)));
        }

        public static int GetInt(string key, int defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            Register("i:", key);
            PlayerPrefs.SetInt(key, value);
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            return GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public static void SetBool(string key, bool value)
        {
            SetInt(key, value ? 1 : 0);
        }

        public static string GetString(string key)
        {
            return PlayerPrefs.GetString(key, string.Empty);
        }

        public static void SetString(string key, string value)
        {
            Register("s:", key);
            PlayerPrefs.SetString(key, value);
        }

        /// <summary>Kept as UTC ticks in a string.</summary>
        public static global::System.DateTime GetDateTime(string key, global::System.DateTime defaultValue)
        {
            long ticks;
            return long.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks)
                ? new global::System.DateTime(ticks, global::System.DateTimeKind.Utc) : defaultValue;
        }

        public static void SetDateTime(string key, global::System.DateTime value)
        {
            SetString(key, value.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The whole store as text: the date of the save in UTC ticks on the first line, then one
        /// line per value: "i" or "s", the key and the value, tab separated and escaped.
        /// </summary>
        public static string ReadALLData()
        {
            var lines = new List<string> { global::System.DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture) };
            foreach (string entry in Keys())
            {
                string key = entry.Substring(2);
                if (!PlayerPrefs.HasKey(key)) continue;
                string value = entry[0] == 'i' ? GetInt(key, 0).ToString(CultureInfo.InvariantCulture) : GetString(key);
                lines.Add(entry[0] + "\t" + global::System.Uri.EscapeDataString(key) + "\t" + global::System.Uri.EscapeDataString(value));
            }
            return string.Join("\n", lines);
        }

        public static global::System.DateTime ReadDateOfSave(string data)
        {
            long ticks;
            string first = data.Split('\n')[0];
            return long.TryParse(first, NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks)
                ? new global::System.DateTime(ticks, global::System.DateTimeKind.Utc) : global::System.DateTime.MinValue;
        }

        /// <summary>True when the text has the shape that ReadALLData writes.</summary>
        public static bool ParseAndCheckAllData(string data)
        {
            if (string.IsNullOrEmpty(data)) return false;
            string[] lines = data.Split('\n');
            long ticks;
            if (!long.TryParse(lines[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks)) return false;
            int number;
            foreach (string line in lines.Skip(1))
            {
                string[] part = line.Split('\t');
                if (part.Length != 3 || (part[0] != "i" && part[0] != "s")) return false;
                if (part[0] == "i" && !int.TryParse(global::System.Uri.UnescapeDataString(part[2]), NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) return false;
            }
            return true;
        }

        public static void ParseAndSetAllData(string data)
        {
            foreach (string line in data.Split('\n').Skip(1))
            {
                string[] part = line.Split('\t');
                if (part.Length != 3) continue;
                string key = global::System.Uri.UnescapeDataString(part[1]), value = global::System.Uri.UnescapeDataString(part[2]);
                if (part[0] == "i") SetInt(key, int.Parse(value, CultureInfo.InvariantCulture));
                else SetString(key, value);
            }
        }
    }
}
