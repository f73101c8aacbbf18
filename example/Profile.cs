/*
 * Runs a scripted walk-through of the profile against the database. Run performs each step on the
 * signed-in entry or on bare entries, then calls Show. Show reads the whole database through Read,
 * flattens it with Flatten into slash paths, and compares them with the map kept in last from the
 * previous call. Because of that comparison, the order of the steps decides what each report
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;

/// <summary>
/// The sign-in screens' part (--profile): signs in a stand-in player with the leaderboard panel open, then
/// saves, ranks, backs up, restores and deletes the player's record, printing after each step the database
/// paths set to a new value or removed, the whole database, and the saved data.
/// </summary>
public static class Profile
{
    public const string Song = "songs/endless_run";
    /// <summary>
    /// Flattened leaves from the previous report; it starts empty, so the first Show lists every
    /// leaf already in the database as set.
    /// </summary>
    static Dictionary<string, string> last = new Dictionary<string, string>();

    /// <summary>Opens the leaderboard panel and makes the stand-in user CoreUser's signed-in entry.</summary>
    public static UserEntry SignIn(string auId, string name, string fbId)
    {
        // Adding the component enables it, which sets LeaderBoardUI.instance while this object
        // stays enabled.
        new GameObject("LeaderBoard").AddComponent<LeaderBoardUI>();
        CoreUser.instance.user = new UserEntry(new FirebaseUser(auId, name), fbId);
        return CoreUser.instance.user;
    }

    public static DataSnapshot Read(string path)
    {
        // Blocks on Result until the read completes; the empty path reads the root, as Show does.
        return FirebaseSDK.instance.db.Child(path).GetValueAsync().Result;
    }

    public static void Run()
    {
        // Reserved characters become percent escapes, so "songs/endless_run" gives
        // "songs%2Fendless_run", since '/' is 0x2F and '_' is kept.
        string board = Util.SongToBoardId(Song);
        UserEntry me = SignIn("user-1", "Player One", "fb-1");
        Show("sign in user-1 (fb-1) as Player One");
        me.SaveProfiles();
        Show("SaveProfiles");

        PlayerPrefs.SetInt("GameLevel", 3);
        PlayerPrefs.SetInt("bestscore" + Song, 300);
        PlayerPrefs.SetInt("diamonds", 120);
        PlayerPrefs.SetString("songs/night_drive", "OPEN");
        Show("the player plays: GameLevel 3, best 300 on " + Song + ", diamonds 120, songs/night_drive unlocked");
        foreach ((string id, int score, int total) in new[] { ("user-1", 300, 1200), ("user-2", 500, 900), ("user-3", 100, 400) })
        {
            (id == me.auId ? me : new UserEntry { auId = id }).SaveScores(board, score, total);
            Show(id + " SaveScores(" + board + ", " + score + ", total " + total + ")");
        }

        foreach (string id in new[] { board, "Total" })
        {
            Console.WriteLine("GetMyRank(" + id + ") = " + me.GetMyRank(id) + "; rows: "
                + string.Join(", ", CoreUser.instance.boards[id].Select(r => r.ranks[id] + ". " + r.auId + " " + r.scores[id])));
        }

        me.Backup();
        Show("Backup");

        PlayerPrefs.SetInt("diamonds", 5);
        PlayerPrefs.SetInt("GameLevel", 1);
        PlayerPrefs.DeleteKey("bestscore" + Song);
        PlayerPrefs.DeleteKey("songs/night_drive");
        Show("saved data changed locally");

        // The entry is rebuilt from the record at Users/user-1 after the local prefs were altered,
        // so the values it binds come from the database.
        UserEntry back = new UserEntry(Read("Users/user-1"));
        Console.WriteLine("Bind: " + back.auId + " " + back.name + ", fbId " + back.fbId + ", level " + back.level + ", scores "
            + string.Join(", ", back.scores.Select(p => p.Key + " " + p.Value)) + ", gameData " + back.gameData);
        back.RestoreGameData();
        Show("RestoreGameData");
        back.Delete();
        Show("Delete");
    }

    /// <summary>Prints the step, the database paths set to a new value or removed by it, the database and the saved data.</summary>
    static void Show(string step)
    {
        object root = Read("").Value;
        Dictionary<string, string> now = new Dictionary<string, string>();
        Flatten(root, "", now);
        // Paths that are new or hold a different value are listed as set first, then paths missing
        // from this snapshot are listed as removed.
        List<string> changes = now.Where(p => !last.TryGetValue(p.Key, out string v) || v != p.Value).Select(p => "set     " + p.Key + " = " + p.Value)
            .Concat(last.Keys.Where(k => !now.ContainsKey(k)).Select(k => "removed " + k)).ToList();
        // Replaced only after the comparison, so the next step is measured against this one.
        last = now;
        Console.WriteLine("== " + step);
        foreach (string change in changes)
            Console.WriteLine("   " + change);
        Console.WriteLine("   database" + (changes.Count == 0 ? " unchanged" : ": " + Json.Serialize(root)));
        Console.WriteLine("   saved: diamonds " + PlayerPrefs.GetInt("diamonds") + ", GameLevel " + CoreData.GetGameLevel() + "; " + string.Join("; ",
            RemoteFilesData.instance.songList.Keys.Select(s => s + " best " + CoreData.GetBestScore(s) + " state " + (PlayerPrefs.HasKey(s) ? "\"" + PlayerPrefs.GetString(s) + "\"" : "unset"))));
    }

    /// <summary>
    /// Dictionaries recurse with "/" and the key appended; any other non-null value is a leaf
    /// stored by its ToString, so {"Users":{"user-1":{"name":"Player One"}}} gives
    /// "/Users/user-1/name" = "Player One". Null values and empty dictionaries add nothing.
    /// </summary>
    static void Flatten(object node, string path, Dictionary<string, string> into)
    {
        if (node is Dictionary<string, object> children)
        {
            foreach (KeyValuePair<string, object> child in children)
                Flatten(child.Value, path + "/" + child.Key, into);
        }
        else if (node != null)
            into[path] = node.ToString();
    }
}
