using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: builds the scene in code and plays a song from the tap to the end of the given game time.
/// Options: --song PATH, --seconds N, --seed N, --steer auto|drag|none, --stop-steering SECONDS, --continue.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string song = "songs/endless_run";
        float seconds = 60, stopSteering = float.MaxValue;
        int seed = 1;
        Steering steering = Steering.Auto;
        bool pressContinue = false;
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
                default:
                    Console.Error.WriteLine("unknown option " + args[i]);
                    return 2;
            }
        }

        UnityEngine.Random.InitState(seed);
        Scene.Build(song, steering == Steering.Auto);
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
