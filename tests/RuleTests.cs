/*
 * Exercises the single rules and failure branches that the jobs rest on: a missing song,
 * remote-config overrides, score formulas, difficulty phases, speed steps, boost endings, falls
 * and continues, remote stage tables, song types and board-id encoding. Most tests start a scene,
 * step it once, then set prefs or fields such as Spawner.s.spawnCount directly and call the method
 * under test, so each result depends only on that state. FirebaseRemoteConfig.SetValues swaps the
 * remote values mid-test, and passing null brings the defaults back.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.RemoteConfig;
using UnityEngine;
using Xunit;

// The rules, branches and error paths the jobs rest on.
public class RuleTests
{
    static GameController C => GameController.c;

    [Fact]
    public void SongNotInList()
    {
        Game.Start("songs/missing");
        Game.Run(0.5f);
        // Tapping the middle of the screen tries to start the song that is missing from the list.
        Input.Press(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        Game.Run(1);
        string text = LocalizationManager.instance.GetLocalizedValue("CANT_LOAD_SONG");
        Assert.NotEqual("CANT_LOAD_SONG", text);
        Assert.Contains(text, Game.Log.ToString());
        Assert.False(C.game);
        Assert.Empty(Spawner.s.blockList);
        Assert.False(SuperpoweredSDK.instance.IsPlaying());
    }

    [Fact]
    public void RemoteValueOverridesDefault()
    {
        Game.Start(remote: new() { ["Block_Total"] = "8", ["Block_Span"] = "6" });
        Game.Until(() => true);
        Assert.Equal(8, Spawner.s.blockList.Count);
        // A span of 6 replaces the default 8 between block heights.
        Assert.Equal(6, Spawner.s.blockList[1].transform.position.y);
        // A key that is not overridden keeps its default.
        Assert.Equal(0.5f, RemoteCfg.GetFloat(RemoteCfg.Key.Block_Sag));
        FirebaseRemoteConfig.SetValues(null);
        Assert.Equal(12, RemoteCfg.GetInt(RemoteCfg.Key.Block_Total));
    }

    [Fact]
    public void ScoreInLevelAndEndless()
    {
        // At level 3 the level mode scores 3 × 2 = 6, and endless adds the base score's 2 to give
        // 8.
        foreach ((string song, int expected) in new[] { (Game.Level, 3 * 2), (Game.Endless, 3 * 2 + 2) })
        {
            Game.Start(song);
            PlayerPrefs.SetInt("GameLevel", 3);
            Game.Until(() => true);
            C.IncreaseBonusScore();
            C.IncreaseBaseScore();
            Assert.Equal(expected, C.IncreaseScore());
            Assert.Equal(expected, C.GetScore());
        }
    }

    [Fact]
    public void DifficultyPhases()
    {
        Game.Start();
        Game.Until(() => true);
        foreach ((int level, string ids) in new[] { (5, "0,0,1,1,1,2"), (6, "1,1,2,2,3"), (11, "1,2,3") })
        {
            PlayerPrefs.SetInt("GameLevel", level);
            // The first pick passes true and the later ones false; at level 5, for example, six
            // picks give 0,0,1,1,1,2.
            Assert.Equal(ids, string.Join(",", ids.Split(',').Select((_, i) => Spawner.s.GetDificultyId(i == 0))));
        }
        FirebaseRemoteConfig.SetValues(new Dictionary<string, string> { ["Difficulty_ForceUpdate"] = "3" });
        // Forcing 3 makes the first pick 2.
        Assert.Equal(2, Spawner.s.GetDificultyId(true));
    }

    [Fact]
    public void EndlessDifficultyOnTenthPlay()
    {
        foreach ((int plays, int difficulty) in new[] { (0, 0), (9, 1) })
        {
            Game.Start();
            // Nine earlier plays make this the tenth, which raises endless difficulty from 0 to 1.
            PlayerPrefs.SetInt("PlayCount", plays);
            Game.Until(() => true);
            Assert.Equal(difficulty, Game.Difficulty());
        }
    }

    [Fact]
    public void EndlessNewBackgroundStageSoundsCheckpoint()
    {
        Game.Start();
        Game.Until(() => true);
        Spawner.s.spawnCount = 20;
        // The log is cleared first, so the checkpoint sound found below can only come from this
        // call.
        Game.Log.GetStringBuilder().Clear();
        Spawner.s.PrepareStage(false, true);
        Assert.Contains("[sound] checkpoint", Game.Log.ToString());
    }

    [Fact]
    public void SpeedSteps()
    {
        Game.Start();
        Game.Until(() => true);
        Physics2 ph = Ball.b.ph;
        // The speed scale follows the spawn count in steps: 9 gives 1, 25 gives 1.15, 85 gives
        // 2.2, and both 95 and 400 give the cap of 2.5.
        foreach ((int spawned, float scale) in new[] { (9, 1f), (25, 1.15f), (85, 2.2f), (95, 2.5f), (400, 2.5f) })
        {
            Spawner.s.spawnCount = spawned;
            ph.UpdateTimeScale();
            Assert.Equal(scale, ph.timeScale, 3);
            // Forward speed covers 10 units per jump at the current scale; with a jumpTime of 0.5
            // and a scale of 2.5, for example, it is 50.
            Assert.Equal(10 * scale / Spawner.s.jumpTime, ph.forwardSpeed, 2);
        }
        // Passing true puts the scale back to 1.
        ph.UpdateTimeScale(true);
        Assert.Equal(1, ph.timeScale);

        Game.Start(Game.Level);
        Game.Until(() => true);
        Spawner.s.spawnCount = 50;
        Ball.b.ph.UpdateTimeScale();
        // Level mode keeps a scale of 1 however many blocks have spawned.
        Assert.Equal(1, Ball.b.ph.timeScale);
    }

    [Fact]
    public void SpeedFromLevelWhenUpSpeedEnabled()
    {
        // With UpSpeed enabled, a level song speeds up with its level (1.2 at level 5, 1.6 at
        // level 20), while endless stays at 1.
        foreach ((string song, int level, float scale) in new[] { ("songs/night_drive", 5, 1.2f), ("songs/night_drive", 20, 1.6f), (Game.Endless, 20, 1f) })
        {
            Game.Start(song, remote: new() { ["UpSpeed_Enable"] = "true" });
            PlayerPrefs.SetInt("GameLevel", level);
            Game.Until(() => true);
            Assert.Equal(scale, Ball.b.ph.timeScale, 3);
        }
    }

    [Fact]
    public void BoostEndingLandsOnFifthBlock()
    {
        Game.Start(steer: Steering.Drag);
        Assert.True(Game.Until(() => C.isBoost, 30));
        Game.Run(Time.time + 0.1f);
        // A drag of 12/30 of the screen width must leave the ball at x 12 when the boost ends.
        Input.Move(Input.mousePosition + new Vector3(Screen.width * 12 / 30f, 0, 0));
        Assert.True(Game.Until(() => !C.isBoost, 30));
        Assert.Equal(12, Ball.b.transform.position.x, 1);
        int landings = Game.P.landings;
        Assert.True(Game.Until(() => Game.P.landings > landings + 5, 40));

        // Seed 2's first boost ends over a fifth block that a NonStop stage left at half height.
        Game.Start(seed: 2);
        Assert.True(Game.Until(() => C.isBoost, 30));
        Assert.True(Game.Until(() => !C.isBoost, 30));
        // The fifth block's square is at half height, and the ball must land on it and keep going.
        Assert.Equal(0.5f, Spawner.s.blockList[4].sq.transform.localScale.y);
        landings = Game.P.landings;
        Assert.True(Game.Until(() => Game.P.landings > landings + 5, 40));
    }

    [Fact]
    public void EarlyFallEndsTheGame()
    {
        Game.Start(steer: Steering.None);
        Assert.True(Game.Until(() => Game.P.GameOver, 5));
        Assert.False(UIController.ui.continueui.activeSelf);
        // No more than the twelve blocks of the opening layout have spawned, and no continue was
        // used.
        Assert.True(Spawner.s.spawnCount <= 12);
        Assert.Equal(0, C.replayCount);
    }

    [Fact]
    public void LevelContinueReplacesStage()
    {
        Game.Start(Game.Level, cont: true);
        PlayerPrefs.SetInt("GameLevel", 5);
        Game.Run(7);
        Configuration.instance.isAutoPlay = false;
        Assert.True(Game.Until(() => UIController.ui.continueui.activeSelf, 12));
        List<int> plan = Spawner.s.stageArray.ToList();
        Configuration.instance.isAutoPlay = true;
        Assert.True(Game.Until(() => C.replayCount == 1, 13));
        // The continue must replace exactly one stage, setting it to stage 0, and leave the rest
        // of the plan unchanged.
        int[] changed = Enumerable.Range(0, plan.Count).Where(i => Spawner.s.stageArray[i] != plan[i]).ToArray();
        Assert.Single(changed);
        Assert.Equal(0, Spawner.s.stageArray[changed[0]]);
        Assert.True(Game.Until(() => CoreData.GetGameLevel() == 6, 40));
    }

    [Fact]
    public void StageBannerOnlyWhenDifficultyForced()
    {
        foreach (string force in new[] { "1", "0" })
        {
            Game.Start(Game.Level, remote: new() { ["Difficulty_ForceUpdate"] = force });
            PlayerPrefs.SetInt("GameLevel", 5);
            Game.Until(() => true);
            string next = GAME_CONFIG.config[Spawner.s.stageArray[1]].type.ToString().ToUpper();
            string[] banners = Spawner.s.blockList.Where(b => b.lineBreak.gameObject.activeSelf).Select(b => b.lineBreak.textmesh.text).ToArray();
            // Only a forced difficulty shows a banner, and it shows the localized upper-case name
            // of the next stage.
            Assert.Equal(force == "1" ? new[] { LocalizationManager.instance.GetLocalizedValue(next) } : new string[0], banners);
        }
        Assert.NotEqual("STRETCH", LocalizationManager.instance.GetLocalizedValue("STRETCH"));
    }

    [Fact]
    public void StageTableKeepsEntriesBeforeABadOne()
    {
        var table = new List<GAME_CONFIG>
        {
            new GAME_CONFIG(GAME_STAGE.Aiming, new[] { 4 }, new[] { 0.5f }, new[] { 8f }, new[] { 10f }),
            new GAME_CONFIG(GAME_STAGE.Relax, new[] { 3 }, new[] { 3f }, new[] { 8f }, new[] { 0f }),
            new GAME_CONFIG(GAME_STAGE.Timing, new[] { 5 }, new[] { 1f }, new[] { 8f }, new[] { 12f })
        };
        // Renaming Relax to the unknown stage Rest makes the second entry invalid.
        string json = GAME_CONFIG_RAW.ToJson(table).Replace("Relax", "Rest");
        // Parsing keeps the entries before the invalid one, here Aiming alone, and CreateConfig
        // applies the same table.
        Assert.Equal(Game.Describe(table.Take(1)), Game.Describe(GAME_CONFIG_RAW.FromJson(json)));
        FirebaseRemoteConfig.SetValues(new Dictionary<string, string> { ["Phases"] = json });
        GAME_CONFIG.CreateConfig();
        Assert.Equal(Game.Describe(table.Take(1)), Game.Describe(GAME_CONFIG.config));
    }

    [Fact]
    public void SongTypeAndMode()
    {
        Game.Start();
        Game.Until(() => true);
        Dictionary<string, Item> songs = RemoteFilesData.instance.songList;
        Assert.True(CoreData.IsLevelMode(songs[Game.Level]));
        Assert.False(CoreData.IsLevelMode(songs[Game.Endless]));
        Assert.False(CoreData.IsLevelMode(null));
        Assert.Equal(SONGTYPE.LOCK, CoreData.GetSongType("songs/night_drive", SONGTYPE.LOCK));
        PlayerPrefs.SetString("songs/night_drive", "OPEN");
        Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("songs/night_drive", SONGTYPE.LOCK));
        PlayerPrefs.SetString("songs/night_drive", "bought");
        // Any stored value other than OPEN leaves the default type.
        Assert.Equal(SONGTYPE.LOCK, CoreData.GetSongType("songs/night_drive", SONGTYPE.LOCK));
    }

    [Fact]
    public void BoardIdsInvertSongPaths()
    {
        foreach (string path in new[] { "songs/a.b", "x#1$[2]/%2E.c", "plain" })
        {
            string id = Util.SongToBoardId(path);
            // Ids must contain none of the characters Firebase keys forbid, and must decode back
            // to the original path.
            Assert.Equal(-1, id.IndexOfAny("./#$[]".ToCharArray()));
            Assert.Equal(path, Util.BoardToSongId(id));
        }
        // A literal escape sequence in a path must never collide with an escaped character.
        Assert.NotEqual(Util.SongToBoardId("a.b"), Util.SongToBoardId("a%2Eb"));
    }
}
