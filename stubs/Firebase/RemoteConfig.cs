// Stand-in for the remote-config server: values from the JSON file that REMOTE_CONFIG_FILE names, or set by a test.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Firebase.RemoteConfig
{
    public static class FirebaseRemoteConfig
    {
        static Dictionary<string, string> values;

        public static bool TryGetValue(string key, out string value)
        {
            if (values == null)
            {
                values = Load();
            }
            return values.TryGetValue(key, out value);
        }

        // The stand-in's own call: replaces all values (null clears them).
        public static void SetValues(IDictionary<string, string> newValues)
        {
            values = newValues == null ? new Dictionary<string, string>() : new Dictionary<string, string>(newValues);
        }

        static Dictionary<string, string> Load()
        {
            Dictionary<string, string> loaded = new Dictionary<string, string>();
            string file = Environment.GetEnvironmentVariable("REMOTE_CONFIG_FILE");
            if (string.IsNullOrEmpty(file))
            {
                return loaded;
            }
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
            {
                foreach (JsonProperty property in doc.RootElement.EnumerateObject())
                {
                    JsonElement v = property.Value;
                    long whole;
                    switch (v.ValueKind)
                    {
                        case JsonValueKind.Null:
                            break;
                        case JsonValueKind.String:
                            loaded[property.Name] = v.GetString();
                            break;
                        case JsonValueKind.Number:
                            loaded[property.Name] = v.TryGetInt64(out whole) ? whole.ToString(CultureInfo.InvariantCulture) : v.GetDouble().ToString(CultureInfo.InvariantCulture);
                            break;
                        default:
                            // true and false, or a nested object or array kept as its JSON text.
                            loaded[property.Name] = v.GetRawText();
                            break;
                    }
                }
            }
            return loaded;
        }
    }
}
