/*
 * GetString asks Firebase Remote Config for the key's enum name and falls back to the default
 * table, and the typed getters parse that string on every read, so each key needs a default entry
 * and each value must parse as the type its getter expects.
 */
using System.Collections.Generic;
using System.Globalization;

// The game's settings: the remote-config server's value where it has one, else the default below.
public static class RemoteCfg
{
    /// <summary>
    /// Member names double as the remote-config keys, so renaming one changes which remote value it
    /// reads.
    /// </summary>
    public enum Key
    {
        Block_Total, Block_Span, Block_SpanZ, Block_MaxSize, Block_MovingTime, Block_Sag,
        BoosterInterval, CammeraFollowSpeed, Carnaval_Songs, Difficulty_ForceUpdate, Enable_NewArt,
        FS_Option, FingerSensitivity, FingerSpeed, FixLatency, JumpHeight, LevelInterval,
        Level_Easy_DifficultyValue, Level_Normal_DifficultyValue, Level_Hard_DifficultyValue,
        Level_PhaseA_DifficultyStart, Level_PhaseA_DifficultyModify,
        Level_PhaseB_DifficultyStart, Level_PhaseB_DifficultyModify,
        Level_PhaseC_DifficultyStart, Level_PhaseC_DifficultyModify,
        Level_StartLength, Level_LengthStep, Level_MaxLength,
        NewDifficulty, Phases, Phases_NewRule, Reborn_MaxReborn, ShowBoosterAfterStageCount,
        UpSpeed_Enable, UpSpeed_MinBpm, UpSpeed_MaxBpm, UpSpeed_StepBpm
    }

    /// <summary>
    /// Carnaval_Songs and Phases default to empty strings, which only GetString returns as they
    /// are.
    /// </summary>
    static readonly Dictionary<Key, string> defaults = new Dictionary<Key, string>
    {
        { Key.Block_Total, "12" },
        { Key.Block_Span, "8" },
        { Key.Block_SpanZ, "10" },
        { Key.Block_MaxSize, "1" },
        { Key.Block_MovingTime, "2" },
        { Key.Block_Sag, "0.5" },
        { Key.BoosterInterval, "10" },
        { Key.CammeraFollowSpeed, "0.1" },
        { Key.Carnaval_Songs, "" },
        { Key.Difficulty_ForceUpdate, "0" },
        { Key.Enable_NewArt, "true" },
        { Key.FS_Option, "0" },
        { Key.FingerSensitivity, "5" },
        { Key.FingerSpeed, "30" },
        { Key.FixLatency, "0" },
        // A hyper jump's 2.4 x 12 clears the block three spans up, so the ball comes down onto it.
        { Key.JumpHeight, "12" },
        { Key.LevelInterval, "30" },
        { Key.Level_Easy_DifficultyValue, "1.2" },
        { Key.Level_Normal_DifficultyValue, "1.6" },
        { Key.Level_Hard_DifficultyValue, "2.2" },
        { Key.Level_PhaseA_DifficultyStart, "1" },
        { Key.Level_PhaseA_DifficultyModify, "1.1" },
        { Key.Level_PhaseB_DifficultyStart, "1.3" },
        { Key.Level_PhaseB_DifficultyModify, "1.15" },
        { Key.Level_PhaseC_DifficultyStart, "1.6" },
        { Key.Level_PhaseC_DifficultyModify, "1.2" },
        { Key.Level_StartLength, "2" },
        { Key.Level_LengthStep, "0.5" },
        { Key.Level_MaxLength, "6" },
        { Key.NewDifficulty, "false" },
        { Key.Phases, "" },
        { Key.Phases_NewRule, "false" },
        { Key.Reborn_MaxReborn, "1" },
        { Key.ShowBoosterAfterStageCount, "3" },
        { Key.UpSpeed_Enable, "false" },
        { Key.UpSpeed_MinBpm, "100" },
        { Key.UpSpeed_MaxBpm, "160" },
        { Key.UpSpeed_StepBpm, "5" }
    };

    public static string GetString(Key key)
    {
        string value;
        if (Firebase.RemoteConfig.FirebaseRemoteConfig.TryGetValue(key.ToString(), out value))
            return value;
        // A key with neither a remote value nor a default throws KeyNotFoundException here.
        return defaults[key];
    }

    public static bool GetBool(Key key)
    {
        // bool.Parse accepts "true" or "false" in any letter case and throws FormatException on
        // anything else.
        return bool.Parse(GetString(key));
    }

    public static int GetInt(Key key)
    {
        // The invariant culture makes "1.2" parse the same on any device locale; a malformed
        // remote value throws FormatException.
        return int.Parse(GetString(key), CultureInfo.InvariantCulture);
    }

    public static float GetFloat(Key key)
    {
        return float.Parse(GetString(key), CultureInfo.InvariantCulture);
    }
}
