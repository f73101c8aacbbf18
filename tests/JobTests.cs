/*
 * Drives each player-facing job through the Game harness: a test calls Game.Start with a song,
 * steering, seed or remote-config overrides, then advances play with Game.Run or Game.Until and
 * reads shared singletons such as GameController.c, Spawner.s, Ball.b and UIController.ui.
 * Game.Until reports whether its predicate came true within the time given, so each timed call
 * sits inside Assert.True. Prefs written just after Game.Start must be in place before those
 * steps, as J6 shows when the diamond text reads the value set there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// One test a job, through the example's scene and player.
public class JobTests
{
    /// <summary>
    /// These are properties rather than cached fields, so each use reads whatever singleton the
    /// latest Game.Start left in place.
    /// </summary>
    static GameController C => GameController.c;
    static List<Block> Blocks => Spawner.s.blockList;

    [Fact]
    public void J1_Prepare()
    {
        Game.Start();
        // A predicate that is already true lets the scene take its first step before anything is
        // read.
        Game.Until(() => true);
        Assert.Equal(12, Blocks.Count);
        Assert.Equal(Vector3.zero, Blocks[0].transform.position);
        for (int i = 1; i < Blocks.Count; i++)
        {
            Vector3 a = Blocks[i - 1].transform.position, b = Blocks[i].transform.position;
            // Each block sits 8 above the one before it, or 24 when that earlier block's
            // hyperJumpFlag is active, and always 10 further along z; for example, a block at y 0
            // without the flag puts the next one at y 8.
            Assert.Equal(Blocks[i - 1].hyperJumpFlag.activeSelf ? 24 : 8, b.y - a.y);
            Assert.Equal(10, b.z - a.z);
        }
        // The second block is offset 5 to one side, and either sign is accepted.
        Assert.Equal(5, Math.Abs(Blocks[1].transform.position.x));
        Vector3 ball = Ball.b.transform.position;
        Assert.Equal((0f, 0f), (ball.x, ball.z));
        Assert.InRange(ball.y, 11.5f, 12);
        bool rose = false;
        // The |= keeps the flag set once any step shows upward velocity, so a single bounce before
        // the tap is enough.
        Game.Run(0.95f, () => rose |= Ball.b.ph.customVelocity > 0);
        Assert.True(rose);
        Assert.InRange(Ball.b.transform.position.y, 0, 12);
        Assert.True(UIController.ui.gameui.activeSelf);
        // The title UI is still up and the run has not started.
        Assert.False(C.game);
    }

    [Fact]
    public void J2_TapAndHop()
    {
        Game.Start();
        Assert.True(Game.Until(() => C.game, 2));
        Assert.False(UIController.ui.gameui.activeSelf);
        // Keeps each block's height from the previous step, so that a move can be measured one
        // step at a time.
        var y = Blocks.ToDictionary(b => b, b => b.transform.position.y);
        var recycled = new HashSet<Block>();
        Game.Run(10, () =>
        {
            // A block that rises more than 50 in a single step has been moved to the front, so it
            // counts as recycled. The dictionary is refreshed afterwards, so each jump is measured
            // against the step before it.
            recycled.UnionWith(Blocks.Where(b => b.transform.position.y > y[b] + 50));
            Blocks.ForEach(b => y[b] = b.transform.position.y);
        });
        Assert.True(SuperpoweredSDK.instance.IsPlaying());
        Assert.True(Game.P.landings >= 15);
        // The camera must keep the ball between 0 and 16 units above itself.
        Assert.InRange(Ball.b.transform.position.y - Spawner.s.followCamera.transform.position.y, 0, 16);
        Assert.True(recycled.Count >= 8);
        // Ten seconds of landings must have raised the speed above its starting scale of 1.
        Assert.True(Ball.b.ph.timeScale > 1);
    }

    [Fact]
    public void J3_Steer()
    {
        foreach (Steering steer in new[] { Steering.Drag, Steering.Auto })
        {
            Game.Start(steer: steer);
            // Both steering modes must land on the second block within 3 seconds, and only Auto
            // turns on isAutoPlay.
            Assert.True(Game.Until(() => Blocks[1].hitFlag.activeSelf, 3));
            Assert.Equal(5, Math.Abs(Blocks[1].transform.position.x));
            Assert.Equal(steer == Steering.Auto, Configuration.instance.isAutoPlay);
        }
    }

    [Fact]
    public void J4_Score()
    {
        Game.Start();
        // A stored best of 40 is low enough for this run to pass it, and passing it is what shows
        // the banner awaited below.
        PlayerPrefs.SetInt("bestscore" + Game.Endless, 40);
        Assert.True(Game.Until(() => C.GetScore() > 0));
        Assert.Equal(2, C.GetScore());
        Assert.Equal("2", TopBar.instance.scoreText.text);
        Assert.Contains(Ball.b.scoreEffectList, t => t.gameObject.activeSelf && t.text == "+ 2");

        int last = 2, perfect = 0;
        Assert.True(Game.Until(() =>
        {
            // d is the score gained since the last step; a perfect landing shows one of the
            // PerfectText strings, a line break, then the gain wrapped in a size tag.
            int d = C.GetScore() - last;
            last = C.GetScore();
            if (Ball.b.scoreEffectList.Any(t => t.gameObject.activeSelf && CONFIG_STRING.PerfectText.Any(p => t.text == p + "\n+ <size=60>" + d + "</size>")))
                perfect = d;
            return perfect > 0;
        }, 20));
        // A perfect landing is worth twice the level plus the base score; at level 1 with a base
        // of 2, for example, it is worth 4.
        Assert.Equal(CoreData.GetGameLevel() * 2 + C.GetBaseScore(), perfect);

        string best = LocalizationManager.instance.GetLocalizedValue("NEW_HIGHSCORE");
        // The key must resolve to real text, not come back unchanged, or the banner match below
        // would be meaningless.
        Assert.NotEqual("NEW_HIGHSCORE", best);
        Assert.True(Game.Until(() => Blocks.Any(b => b.lineBreak.gameObject.activeInHierarchy && b.lineBreak.textmesh.text == best), 20));
        Assert.Equal(C.GetScore().ToString(), TopBar.instance.scoreText.text);
    }

    [Fact]
    public void J5_Stages()
    {
        Game.Start();
        var landed = new HashSet<GAME_STAGE>();
        int hardest = 0;
        Game.Run(60, () =>
        {
            // Collects the stage of every block that has been landed on, so stages that only
            // appear and are never reached do not count.
            landed.UnionWith(Blocks.Where(b => b.hitFlag.activeSelf).Select(b => b.currentStage));
            hardest = Math.Max(hardest, Game.Difficulty());
        });
        Assert.False(Game.P.GameOver);
        // The failure message lists the stages that were reached.
        Assert.True(landed.Count(s => s != GAME_STAGE.Normal) >= 3, string.Join(",", landed));
        Assert.True(hardest >= 2);
    }

    [Fact]
    public void J6_Diamonds()
    {
        Game.Start();
        PlayerPrefs.SetInt("diamonds", 5);
        Game.Until(() => true);
        Assert.Equal("5", TopBar.instance.diamondText.text);
        Game.Run(20);
        Assert.True(C.diamond > 10);
        // Collected diamonds are added to the stored 5 and saved; collecting 12, for example,
        // leaves 17 both in prefs and on screen.
        Assert.Equal(5 + C.diamond, PlayerPrefs.GetInt("diamonds"));
        Assert.Equal((5 + C.diamond).ToString(), TopBar.instance.diamondText.text);
    }

    [Fact]
    public void J7_Boost()
    {
        Game.Start();
        int bg = 0;
        Assert.True(Game.Until(() =>
        {
            if (C.isBoost)
                return true;
            // bg is captured only while no boost is running, so it ends as the background in use
            // just before the boost.
            bg = Spawner.s.currentBg;
            return false;
        }, 30));
        float y = Ball.b.transform.position.y;
        Assert.True(Game.Until(() => !C.isBoost, 40));
        // The boost must carry the ball more than 300 units up.
        Assert.True(Ball.b.transform.position.y - y > 300);
        Assert.NotEqual(bg, Spawner.s.currentBg);
        Color body = Spawner.s.colorSet[Spawner.s.currentBg].blockBody;
        Assert.Equal(1, body.a);
        // Every block's second material must take the new colour set's opaque body colour.
        Assert.All(Blocks, b => Assert.Equal(body, b.ma[1].color));
        int landings = Game.P.landings;
        // Normal play must resume after the boost, with eight more landings.
        Assert.True(Game.Until(() => Game.P.landings >= landings + 8, 40));
        Assert.False(C.isBoost);
    }

    [Fact]
    public void J8_LevelMode()
    {
        Game.Start(Game.Level, remote: new() { ["FS_Option"] = "1" });
        Game.Until(() => true);
        Assert.True(C.isLevel);
        // The first level has exactly two stages, the first being stage 0.
        Assert.Equal(2, Spawner.s.stageArray.Count);
        Assert.Equal(0, Spawner.s.stageArray[0]);
        var bar = UIController.ui.levelUI.progressBar;
        float half = 0;
        Assert.True(Game.Until(() =>
        {
            // The fill is sampled at exactly six landings, so it should equal 6 divided by
            // endGameTrigger; a trigger of 12, for example, gives 0.5.
            if (Game.P.landings == 6)
                half = bar.fillAmount;
            return CoreData.GetGameLevel() == 2;
        }, 20));
        Assert.Equal(6f / Spawner.s.endGameTrigger, half, 3);
        Assert.Equal(1, bar.fillAmount);
        Assert.True(Game.Until(() => AdsManager.instance.isInterstitialAdShow, 20));
        int landings = Game.P.landings, score = C.GetScore();
        Assert.True(Game.Until(() => Game.P.landings >= landings + 3, 25));
        Assert.Equal("2", UIController.ui.levelUI.levelText.text);
        // In level 2 every landing adds exactly 2 points, so three landings add 6.
        Assert.Equal(2 * (Game.P.landings - landings), C.GetScore() - score);

        // An intro level under the new rule keeps its two stages, whatever the start length.
        Game.Start(Game.Level, remote: new() { ["Phases_NewRule"] = "true", ["Level_StartLength"] = "3" });
        // The level must still be finished within 20 seconds.
        Assert.True(Game.Until(() => CoreData.GetGameLevel() == 2, 20));
    }

    [Fact]
    public void J9_Fall()
    {
        // Without autoplay the ball misses; the player presses Continue once.
        Game.Start(cont: true);
        // Autoplay first builds up some progress, and only then is it switched off so that the
        // ball misses.
        Game.Run(20);
        Configuration.instance.isAutoPlay = false;
        Assert.True(Game.Until(() => UIController.ui.continueui.activeSelf, 25));
        Assert.Contains("Analytics: song_fail song=" + Game.Endless, Game.Log.ToString());
        Configuration.instance.isAutoPlay = true;
        int landings = Game.P.landings;
        // After the continue the ball lands eight more times and the continue screen is gone.
        Assert.True(Game.Until(() => Game.P.landings >= landings + 8, 35));
        Assert.False(UIController.ui.continueui.activeSelf);
        Configuration.instance.isAutoPlay = false;
        // A second miss ends the game outright, with no second offer to continue.
        Assert.True(Game.Until(() => Game.P.GameOver, 40));
        Assert.False(UIController.ui.continueui.activeSelf);
    }

    [Fact]
    public void J10_RemoteStageTable()
    {
        // Each entry holds parallel per-difficulty arrays; both entries here have two
        // difficulties.
        var table = new List<GAME_CONFIG>
        {
            new GAME_CONFIG(GAME_STAGE.Relax, new[] { 3, 4 }, new[] { 3f, 2.5f }, new[] { 8f, 8f }, new[] { 0f, 1.5f }),
            new GAME_CONFIG(GAME_STAGE.Switching, new[] { 2, 6 }, new[] { 1f, 0.75f }, new[] { 8f, 16f }, new[] { 9f, 18f })
        };
        Game.Start(remote: new() { ["Phases"] = GAME_CONFIG_RAW.ToJson(table) });
        Game.Until(() => true);
        // The remote table must replace the built-in one entry for entry, and the first block
        // takes the first entry's stage.
        Assert.Equal(Game.Describe(table), Game.Describe(GAME_CONFIG.config));
        Assert.Equal(GAME_STAGE.Relax, Blocks[0].currentStage);

        // A device that writes decimals with a comma reads and writes the table the same.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE writes 2.5 as "2,5", so any formatting or parsing that depends on the culture
        // would fail the round trip.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        List<GAME_CONFIG> read;
        try
        {
            read = GAME_CONFIG_RAW.FromJson(GAME_CONFIG_RAW.ToJson(table));
        }
        finally
        {
            // The culture is restored even if parsing throws, so later tests keep their own number
            // format.
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(Game.Describe(table), Game.Describe(read));

        // Truncated JSON must fall back to the default table, which holds one entry per GAME_STAGE
        // value in enum order.
        Game.Start(remote: new() { ["Phases"] = "{\"data\": [" });
        Game.Until(() => true);
        Assert.Equal(Enum.GetValues<GAME_STAGE>(), GAME_CONFIG.config.Select(g => g.type));
    }
}
