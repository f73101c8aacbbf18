using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ContentReader;
using UnityEngine;

public class RemoteFilesData : MonoBehaviour
{
    public static RemoteFilesData instance;

    // Song path to song, from the song list that ships with the game.
    public Dictionary<string, Item> songList;
    // Paths of the songs bundled with the game.
    HashSet<string> localSongs;

    void Awake()
    {
        instance = this;
        songList = new Dictionary<string, Item>();
        localSongs = new HashSet<string>();
        foreach (Dictionary<string, string> row in CsvReader.Read(Path.Combine(Application.streamingAssetsPath, "songs.csv")))
        {
            Item item = new Item();
            item.path = row["path"];
            item.bmp = float.Parse(row["bmp"], CultureInfo.InvariantCulture);
            item.startTime = float.Parse(row["startTime"], CultureInfo.InvariantCulture);
            item.type = System.Enum.Parse<SONGTYPE>(row["type"]);
            item.isLevelMode = bool.Parse(row["levelMode"]);
            songList[item.path] = item;
            if (bool.Parse(row["bundled"]))
                localSongs.Add(item.path);
        }
    }

    public bool IsLocalSong(string path)
    {
        return localSongs.Contains(path);
    }
}
