using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Firebase.RemoteConfig;
using UnityEngine;

// The start as the tests use it: a clean scene, the example's player, frames until a condition holds.
static class Game
{
    public const string Endless = "songs/endless_run", Level = "songs/level_one";
    public static Player P;
    public static StringWriter Log;

    public static Player Start(string song = Endless, Steering steer = Steering.Auto, bool cont = false,
        Dictionary<string, string> remote = null, int seed = 1)
    {
        PlayerPrefs.DeleteAll();
        FirebaseRemoteConfig.SetValues(remote);
        UnityEngine.Random.InitState(seed);
        Console.SetOut(Log = new StringWriter());
        Scene.Build(song, steer == Steering.Auto);
        return P = new Player(steer, float.MaxValue, cont);
    }

    /// <summary>Runs the first frame, then frames until cond holds (true), or game time reaches max or the game is over (false).</summary>
    public static bool Until(Func<bool> cond, float max = 60)
    {
        if (Time.time == 0)
            P.Run(Player.Step);
        while (!cond())
        {
            if (Time.time >= max - Player.Step / 2 || Time.time > 0 && P.GameOver)
                return false;
            P.Run(Time.time + Player.Step);
        }
        return true;
    }

    public static void Run(float until, Action each = null)
    {
        Until(() => { each?.Invoke(); return false; }, until);
    }

    /// <summary>The difficulty step of the stage being laid out, read back from its horizontal distance.</summary>
    public static int Difficulty()
    {
        GAME_CONFIG stage = GAME_CONFIG.config.First(g => g.type == Spawner.s.GetCurrentStageType());
        return Array.IndexOf(stage.distanceHorizontal, 2 * Spawner.s.GetMaxDistance());
    }

    public static string Describe(IEnumerable<GAME_CONFIG> table)
    {
        return string.Join("; ", table.Select(g => g.type + " " + string.Join("/", new[] { g.length.Select(x => (float)x), g.blockSize, g.distanceVertical, g.distanceHorizontal }.Select(a => string.Join(",", a)))));
    }
}
