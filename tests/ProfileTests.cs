/*
 * Checks the UserEntry record kept in the Firebase Realtime Database: saving, ranking across
 * boards, backing up and restoring local PlayerPrefs, deleting, binding from a snapshot and
 * caching ranks. The constructor runs before every test and clears prefs and the database root,
 * builds the Profile.Song scene and steps one frame, so each test starts with empty stores. Tests
 * write through UserEntry or FirebaseSDK.instance.UpdateValues and read back with Profile.Read,
 * whose snapshot has a null Value for a path that has been removed.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using UnityEngine;
using Xunit;

/// <summary>Job 11, the player's record in the online database (UserEntry), and the rules it rests on.</summary>
public class ProfileTests
{
    /// <summary>
    /// Board ids are song paths with the characters that Firebase keys forbid encoded, as
    /// BoardIdsInvertSongPaths checks.
    /// </summary>
    static readonly string Board = Util.SongToBoardId(Profile.Song);

    public ProfileTests()
    {
        PlayerPrefs.DeleteAll();
        FirebaseDatabase.DefaultInstance.RootReference.RemoveValueAsync();
        Scene.Build(Profile.Song, true);
        EngineLoop.RunFrame(Player.Step);
    }

    [Fact]
    public void Job11_ProfileSavedRankedBackedUpRestoredAndDeleted()
    {
        UserEntry me = Profile.SignIn("user-1", "Player One", "fb-1");
        me.SaveProfiles();
        PlayerPrefs.SetInt("diamonds", 120);
        PlayerPrefs.SetString("songs/night_drive", "OPEN");
        me.SaveScores(Board, 300, 1200);
        new UserEntry { auId = "user-2" }.SaveScores(Board, 500, 900);
        new UserEntry { auId = "user-3" }.SaveScores(Board, 100, 400);
        // On this board the scores are 500, 300 and 100, so this player ranks 2nd; on Total the
        // second figures are 1200, 900 and 400, so this player ranks 1st.
        Assert.Equal((2L, 1L), (me.GetMyRank(Board), me.GetMyRank("Total")));
        // The cached board lists entries from the highest score to the lowest.
        Assert.Equal(new[] { "user-2", "user-1", "user-3" }, CoreUser.instance.boards[Board].Select(r => r.auId));

        // The backup happens before the local values are changed, so the restore must bring back
        // 120 diamonds, a best score of 300 and the OPEN song state.
        me.Backup();
        PlayerPrefs.SetInt("diamonds", 5);
        PlayerPrefs.DeleteKey("songs/night_drive");
        UserEntry back = new UserEntry(Profile.Read("Users/user-1"));
        back.RestoreGameData();
        Assert.Equal((120, 300, "OPEN"), (PlayerPrefs.GetInt("diamonds"), CoreData.GetBestScore(Profile.Song), PlayerPrefs.GetString("songs/night_drive")));

        // Deleting removes the user node and this user's entry on every leaderboard.
        back.Delete();
        Assert.Null(Profile.Read("Users/user-1").Value);
        Assert.DoesNotContain(Profile.Read("LeaderBoards").Children, b => b.Child("user-1").Value != null);
    }

    [Fact]
    public void Bind_MergesOnlyThePresentChildrenOntoTheEntry()
    {
        FirebaseSDK.instance.UpdateValues(new Dictionary<string, object>
        {
            ["/Users/u/name"] = "New",
            ["/Users/u/score"] = new Dictionary<string, object> { ["b"] = 2, ["c"] = "not a number" }
        });
        // The server holds only name and scores b and c, so every other field must keep its local
        // value.
        UserEntry e = new UserEntry { auId = "u", name = "Old", fbId = "fb-9", photoUrl = "photo", level = 4, gameData = "{}" };
        e.scores["a"] = 1;

        e.Bind(Profile.Read("Users/u"));
        Assert.Equal("New", e.name);
        Assert.Equal(("fb-9", "photo", 4, "{}"), (e.fbId, e.photoUrl, e.level, e.gameData));
        // Score b is merged, the non-numeric c is skipped, and the local score a is kept.
        Assert.Equal(new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 }, e.scores);

        // An absent record changes nothing, not even the id.
        e.Bind(Profile.Read("Users/nobody"));
        Assert.Equal(("u", "New"), (e.auId, e.name));
    }

    [Fact]
    public void RestoreGameData_RoutesKeysByName_AndServerScoresReopenTheirSongs()
    {
        // These local values exist to show what the restore wipes and what it keeps.
        PlayerPrefs.SetInt("bestscoresongs/intro", 99);
        PlayerPrefs.SetString("songs/sunrise", "OPEN");
        PlayerPrefs.SetInt("retry", 4);
        UserEntry e = new UserEntry
        {
            level = 5,
            gameData = "{\"diamonds\":77,\"noads\":1,\"retry\":\"x\",\"beststarssongs/intro\":3,\"bestscoresongs/sunrise\":\"40\","
                + "\"achievement_status_RETRY\":2,\"songs/night_drive\":\"OPEN\",\"dailygift_date\":\"d1\"}"
        };
        e.scores[Board] = 250;
        // The restore first resets local best scores and song states, then applies the server
        // scores, level and gameData.
        e.RestoreGameData();

        // The resets: local scores and states wiped, each server score re-marks its song open.
        Assert.Equal(0, CoreData.GetBestScore("songs/intro"));
        Assert.False(PlayerPrefs.HasKey("songs/sunrise"));
        // The server's score of 250 becomes the best score and reopens that song, and level 5 is
        // applied.
        Assert.Equal((250, "OPEN", 5), (CoreData.GetBestScore(Profile.Song), PlayerPrefs.GetString(Profile.Song), CoreData.GetGameLevel()));
        // Named int keys and the stars, score and achievement prefixes as ints (a value that isn't one keeps
        // the old pref); every other key as a string.
        Assert.Equal((77, 1, 4), (PlayerPrefs.GetInt("diamonds"), PlayerPrefs.GetInt("noads"), PlayerPrefs.GetInt("retry")));
        // The string "40" under a score prefix is read as the integer 40.
        Assert.Equal((3, 40, 2), (PlayerPrefs.GetInt("beststarssongs/intro"), PlayerPrefs.GetInt("bestscoresongs/sunrise"), PlayerPrefs.GetInt("achievement_status_RETRY")));
        Assert.Equal(("OPEN", "d1"), (PlayerPrefs.GetString("songs/night_drive"), PlayerPrefs.GetString("dailygift_date")));
        // An achievement status of 2 becomes RECEIVED in the loaded achievement list.
        Assert.Equal(AchievementStatus.RECEIVED, CoreData.instance.achievementList.Single(a => a.type == ACHIEVEMENT_TYPE.RETRY).status);
    }

    [Fact]
    public void RestoreGameData_GameDataNotAnObject_ResetsThenStopsQuietly()
    {
        PlayerPrefs.SetInt("diamonds", 9);
        PlayerPrefs.SetInt("bestscoresongs/intro", 99);
        // The gameData here is a JSON array, not an object, so none of its keys are applied.
        UserEntry e = new UserEntry { level = 5, gameData = "[{\"diamonds\":77}]" };
        e.scores[Board] = 250;

        e.RestoreGameData();
        // The resets and server values still apply, but diamonds keep their local 9.
        Assert.Equal((0, 250, 5, 9), (CoreData.GetBestScore("songs/intro"), CoreData.GetBestScore(Profile.Song), CoreData.GetGameLevel(), PlayerPrefs.GetInt("diamonds")));

        // Not JSON at all: nothing is reset.
        PlayerPrefs.SetInt("bestscoresongs/intro", 99);
        e.gameData = "not json";
        e.RestoreGameData();
        // Text that is not JSON stops the restore before any reset, so the local 99 survives.
        Assert.Equal(99, CoreData.GetBestScore("songs/intro"));
    }

    [Fact]
    public void GetMyRank_LooksUpAfreshOnlyWhenTheCachedRankIsZero()
    {
        UserEntry me = Profile.SignIn("user-1", "Player One", "fb-1");
        FirebaseSDK.instance.UpdateValues(new Dictionary<string, object> { ["/LeaderBoards/b/user-1"] = 300, ["/LeaderBoards/b/user-2"] = 500 });

        // A cached rank of 0 forces a lookup: 500 ranks above 300, so the result is 2.
        me.ranks["b"] = 0;
        Assert.Equal(2, me.GetMyRank("b"));
        // A non-zero cached rank comes back unchanged, whatever the board holds.
        me.ranks["b"] = 7;
        Assert.Equal(7, me.GetMyRank("b"));
        // Not on the board: the lookup finds nothing and 0 comes back.
        Assert.Equal(0, me.GetMyRank("empty"));
    }
}
