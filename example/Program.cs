using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: builds the scene in code and plays a song from the tap to the end of the given game time.
/// Options: --song PATH, --seconds N, --seed N, --steer auto|drag|none, --stop-steering SECONDS, --continue,
/// --profile (instead of playing: the player's record in the online database, step by step).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string song = "songs/endless_run";
        float seconds = 60, stopSteering = float.MaxValue;
        int seed = 1;
        Steering steering = Steering.Auto;
        bool pressContinue = false, profile = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--song": song = args[++i]; break;
                case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--seed": seed = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--steer": steering = Enum.Parse<Steering>(args[++i], true); break;
                case "--stop-steering": stopSteering = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--continue": pressContinue = true; break;
                case "--profile": profile = true; break;
                default:
                    Console.Error.WriteLine("unknown option " + args[i]);
                    return 2;
            }
        }

        UnityEngine.Random.InitState(seed);
        Scene.Build(song, steering == Steering.Auto);
        if (profile)
        {
            EngineLoop.RunFrame(Player.Step);
            Profile.Run();
            return 0;
        }
        Player player = new Player(steering, stopSteering, pressContinue);
        player.Run(Player.Step);
        if (!SuperpoweredSDK.instance.IsReady())
        {
            Console.WriteLine("No song loaded: nothing plays.");
            return 0;
        }
        player.Run(seconds);
        Console.WriteLine(player.Summary());
        return 0;
    }
}
