using System.Collections.Generic;
using System.IO;
using ContentReader;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager instance;

    Dictionary<string, string> texts;

    void Awake()
    {
        instance = this;
        texts = new Dictionary<string, string>();
        foreach (Dictionary<string, string> row in CsvReader.Read(Path.Combine(Application.streamingAssetsPath, Configuration.GetLanguageID() + ".csv")))
            texts[row["key"]] = row["value"];
    }

    // The text of a key, or the key itself when the table has none.
    public string GetLocalizedValue(string key)
    {
        string value;
        return texts.TryGetValue(key, out value) ? value : key;
    }
}
