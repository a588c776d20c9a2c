using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Mosaic
{
    /// <summary>
    /// The program's settings, kept as one JSON file. Every call reads the file again and every
    /// setter writes it back whole, so a second window of the program sees the change at once.
    /// Json.NET hands whole numbers back as long and nested lists and maps as JSON tokens, which
    /// the getters turn into the types their callers cast to.
    /// </summary>
    internal static class PersistentStore
    {
        private static string GetSettingsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mosaic", "settings.json");
        }

        private static Dictionary<string, object> Load()
        {
            try
            {
                string path = GetSettingsPath();
                if (File.Exists(path))
                {
                    Dictionary<string, object> settings = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path));
                    if (settings != null)
                    {
                        return settings;
                    }
                }
            }
            catch (Exception ex)
            {
                GeometryHelpers.Log("PersistentStore: cannot read the settings: " + ex.Message);
                // The file is there but another program holds it: null, so that no setter writes
                // the other settings away.
                if (ex is IOException)
                {
                    return null;
                }
            }
            return new Dictionary<string, object>();
        }

        private static void Set(string key, object value)
        {
            Dictionary<string, object> settings = Load();
            if (settings == null)
            {
                return;
            }
            if (value == null)
            {
                settings.Remove(key);
            }
            else
            {
                settings[key] = value;
            }
            try
            {
                string path = GetSettingsPath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(settings));
            }
            catch (Exception ex)
            {
                GeometryHelpers.Log("PersistentStore: cannot write the settings: " + ex.Message);
            }
        }

        private static object Get(string key)
        {
            object value;
            Dictionary<string, object> settings = Load();
            return settings != null && settings.TryGetValue(key, out value) ? value : null;
        }

        public static bool HasKey(string key)
        {
            return Get(key) != null;
        }

        public static void RemoveValue(string key)
        {
            Set(key, null);
        }

        public static bool GetBool(string key)
        {
            object value = Get(key);
            return value is bool && (bool)value;
        }

        public static void SetBool(string key, bool value)
        {
            Set(key, value);
        }

        public static DateTime GetDate(string key)
        {
            object value = Get(key);
            return value is long ? new DateTime((long)value) : DateTime.MinValue;
        }

        public static void SetDate(string key, DateTime value)
        {
            Set(key, value.Ticks);
        }

        public static ArrayList GetArrayList(string key)
        {
            JArray items = Get(key) as JArray;
            if (items == null)
            {
                return null;
            }
            ArrayList list = new ArrayList();
            foreach (JToken item in items)
            {
                list.Add(item.ToObject<Dictionary<object, object>>());
            }
            return list;
        }

        public static void SetArrayList(string key, ArrayList value)
        {
            Set(key, value);
        }

        public static Dictionary<string, string> GetStringDictionary(string key)
        {
            JObject map = Get(key) as JObject;
            return map == null ? null : map.ToObject<Dictionary<string, string>>();
        }

        public static void SetStringDictionary(string key, Dictionary<string, string> value)
        {
            Set(key, value);
        }
    }
}
