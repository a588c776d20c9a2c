/*
 * Keeps named settings as one JSON object in a file under a special folder, passing the text
 * through an encrypt call on write and a decrypt call on read. Each public getter or setter first
 * calls Load to read and parse the whole file. Each setter then changes at most one entry and
 * calls Save to write the whole dictionary back, even when it changed nothing. Load and Save share
 * the thread-static readFailed flag, which ties each Save to the Load just before it on the same
 * thread. Values come back as Json.NET types, so the getters convert them.
 */
namespace App.Imaging
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.IO;

    internal class EncryptedSettingsStore
    {
        // Set by Load when the file is there but another program holds it, so that the Save after
        // it does not write the other settings away.
        [ThreadStatic]
        private static bool readFailed;

        public EncryptedSettingsStore()
        {
        }

        private static string GetSettingsPath()
        {
            // Both the folder and the file name are read again on every call rather than cached.
            string folder = Environment.GetFolderPath((Environment.SpecialFolder)PackedDataReader.ReadInt32(0x167C));
            return Path.Combine(folder, PackedStringReader.ReadString(0x4E53));
        }

        private static Dictionary<object, object> Load()
        {
            // Cleared first so that a failure from an earlier call cannot block this call's Save.
            readFailed = false;
            try
            {
                byte[] data = File.ReadAllBytes(GetSettingsPath());
                // An empty file skips parsing and reaches the empty dictionary at the end, just as
                // a missing file does.
                if (data.Length != 0)
                {
                    string json = StaticHolder056.Decrypt(SingletonHolder085.GetKey(), data);
                    Dictionary<object, object> settings = JsonConvert.DeserializeObject<Dictionary<object, object>>(json);
                    return settings;
                }
            }
            catch (Exception ex)
            {
                // FileNotFoundException is an IOException, but File.Exists is then false, so a
                // missing file leaves the flag false. Decrypt or JSON errors also leave it false,
                // so the next Save replaces the file.
                readFailed = ex is IOException && File.Exists(GetSettingsPath());
                DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(0x4EA0), StaticHolder088.Describe(ex)));
            }

            return new Dictionary<object, object>();
        }

        private static void Save(Dictionary<object, object> settings)
        {
            try
            {
                // The Save skips writing only when the Load before it on this thread set
                // readFailed.
                if (settings != null && !readFailed)
                {
                    // The Formatting value comes from PackedDataReader and is cast to the Json.NET
                    // enum.
                    string json = JsonConvert.SerializeObject(settings, (Formatting)PackedDataReader.ReadInt32(0x1680));
                    byte[] data = InstanceHolder98.Encrypt(SingletonHolder085.GetKey(), json);
                    File.WriteAllBytes(GetSettingsPath(), data);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void RemoveKey(string key)
        {
            // The file is loaded and saved back even when the key is rejected, so a rejected call
            // rewrites the same contents.
            Dictionary<object, object> settings = Load();
            if (key != null)
            {
                // The trimmed key decides validity, but Remove uses the key untrimmed, so "a " and
                // "a" are different entries.
                if (key.Trim().Length > PackedDataReader.ReadInt32(0x1684))
                {
                    bool removed = settings.Remove(key);
                }
            }

            Save(settings);
        }

        public static bool ContainsKey(string key)
        {
            Dictionary<object, object> settings = Load();
            if (key != null)
            {
                if (key.Trim().Length > PackedDataReader.ReadInt32(0x1688))
                {
                    return settings.ContainsKey(key);
                }
            }

            // A rejected key gets a fixed answer from PackedDataReader without the file being
            // consulted.
            return PackedDataReader.ReadInt32(0x168C) != 0;
        }

        public static string GetString(string key)
        {
            // Getters check the key before loading, unlike the setters, so a rejected key causes
            // no file read.
            if (key == null || key.Trim().Length <= PackedDataReader.ReadInt32(0x1690))
            {
                return null;
            }

            Dictionary<object, object> settings = Load();
            if (settings != null)
            {
                if (settings.ContainsKey(key))
                {
                    // The cast throws if the entry was stored by another setter, such as SetInt.
                    return (string)settings[key];
                }
            }

            return null;
        }

        public static void SetString(string key, string value)
        {
            Dictionary<object, object> settings = Load();
            if (key != null)
            {
                if (value != null)
                {
                    if (key.Trim().Length > PackedDataReader.ReadInt32(0x1694))
                    {
                        // A value whose trimmed length is at or below the threshold is not stored,
                        // and any existing entry for the key stays as it was.
                        if (value.Trim().Length > PackedDataReader.ReadInt32(0x1698))
                        {
                            settings[key] = value;
                        }
                    }
                }
            }

            Save(settings);
        }

        public static int GetInt(string key)
        {
            if (key == null || key.Trim().Length <= PackedDataReader.ReadInt32(0x169C))
            {
                return PackedDataReader.ReadInt32(0x16A0);
            }

            Dictionary<object, object> settings = Load();
            if (settings != null && settings.ContainsKey(key))
            {
                // Json.NET parses integers into an object slot as long, so SetInt("n", 5) writes 5
                // and GetInt("n") reads back a long 5, which the cast turns into the int 5.
                return (int)(long)settings[key];
            }

            return PackedDataReader.ReadInt32(0x16A4);
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<object, object> settings = Load();
            if (key != null)
            {
                if (key.Trim().Length > PackedDataReader.ReadInt32(0x16A8))
                {
                    settings[key] = value;
                }
            }

            Save(settings);
        }

        public static bool GetBool(string key)
        {
            if (key == null || key.Trim().Length <= PackedDataReader.ReadInt32(0x16AC))
            {
                return PackedDataReader.ReadInt32(0x16B0) != 0;
            }

            Dictionary<object, object> settings = Load();
            if (settings != null)
            {
                if (settings.ContainsKey(key))
                {
                    // JSON true and false parse to bool, so entries written by SetBool cast back
                    // directly.
                    return (bool)settings[key];
                }
            }

            return PackedDataReader.ReadInt32(0x16B4) != 0;
        }

        public static void SetBool(string key, bool value)
        {
            Dictionary<object, object> settings = Load();
            if (key != null)
            {
                if (key.Trim().Length > PackedDataReader.ReadInt32(0x16B8))
                {
                    settings[key] = value;
                }
            }

            Save(settings);
        }

        public static ArrayList GetList(string key)
        {
            if (key == null || key.Trim().Length <= PackedDataReader.ReadInt32(0x16BC))
            {
                return null;
            }

            Dictionary<object, object> settings = Load();
            if (settings != null && settings.ContainsKey(key))
            {
                // A list written by SetList comes back from parsing as a JArray, not as the
                // original ArrayList.
                JArray items = (JArray)settings[key];
                if ((object)items != null)
                {
                    ArrayList result = new ArrayList();
                    IEnumerator<JToken> enumerator = items.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            // Every element must be a JSON object. Each one becomes a new
                            // dictionary, so the list holds dictionaries whatever type the items
                            // had when they were stored.
                            var item = (JObject)enumerator.Current;
                            Dictionary<object, object> entry = item.ToObject<Dictionary<object, object>>();
                            int index = result.Add(entry);
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Dispose();
                        }
                    }

                    return result;
                }
            }

            return null;
        }

        public static void SetList(string key, ArrayList list)
        {
            Dictionary<object, object> settings = Load();
            if (key != null)
            {
                if (key.Trim().Length > PackedDataReader.ReadInt32(0x16C0) && list != null)
                {
                    // The ArrayList is serialized as a JSON array, and GetList later returns its
                    // items as dictionaries.
                    settings[key] = list;
                }
            }

            Save(settings);
        }

        public static Dictionary<string, string> GetDictionary(string key)
        {
            if (key == null || key.Trim().Length <= PackedDataReader.ReadInt32(0x16C4))
            {
                return null;
            }

            Dictionary<object, object> settings = Load();
            if (settings != null && settings.ContainsKey(key))
            {
                return ((JObject)settings[key]).ToObject<Dictionary<string, string>>();
            }

            return null;
        }

        public static void SetDictionary(string key, Dictionary<string, string> dictionary)
        {
            Dictionary<object, object> settings = Load();
            if (key != null)
            {
                if (key.Trim().Length > PackedDataReader.ReadInt32(0x16C8) && dictionary != null)
                {
                    // A dictionary whose count is at or below the threshold is not stored, and an
                    // existing entry is left in place.
                    if (dictionary.Count > PackedDataReader.ReadInt32(0x16CC))
                    {
                        settings[key] = dictionary;
                    }
                }
            }

            Save(settings);
        }

        public static DateTime GetDate(string key)
        {
            if (key == null || key.Trim().Length <= PackedDataReader.ReadInt32(0x16D0))
            {
                return CounterHolder.GetDefault();
            }

            Dictionary<object, object> settings = Load();
            if (settings != null && settings.ContainsKey(key))
            {
                // The date is stored as a tick count, which parses back as long.
                var ticks = (long)settings[key];
                var stored = new DateTime(ticks);
                // new DateTime(ticks) has Kind Unspecified, so any Kind the date had when it was
                // stored is not kept. Lagoon.FromStored gets the rebuilt value by reference.
                return Lagoon.FromStored(ref stored);
            }

            return CounterHolder.GetDefault();
        }

        public static void SetDate(string key, DateTime date)
        {
            Dictionary<object, object> settings = Load();
            if (key != null)
            {
                if (key.Trim().Length > PackedDataReader.ReadInt32(0x16D4))
                {
                    // The date goes through SingletonHolder110.ToStored before its Ticks are
                    // stored, and GetDate reverses this with Lagoon.FromStored.
                    DateTime stored = SingletonHolder110.ToStored(ref date);
                    settings[key] = stored.Ticks;
                }
            }

            Save(settings);
        }
    }
}
