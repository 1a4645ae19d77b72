// A plain stand-in for the Unity engine, not the engine: string preferences kept in memory, read
// from a file under Application.persistentDataPath at first use and written there by Save.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    string file = Path.Combine(Application.persistentDataPath, FileName);
                    values = File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        /// <summary>The stored string, or "" when the key is not set.</summary>
        public static string GetString(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void Save()
        {
            string file = Path.Combine(Application.persistentDataPath, FileName);
            File.WriteAllText(file, JsonSerializer.Serialize(Values));
        }

        /// <summary>Drops the values in memory; the next use reads the file again.</summary>
        internal static void ForgetMemory()
        {
            values = null;
        }
    }
}
