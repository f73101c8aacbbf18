// Stand-in for the analytics service: each event is printed with its values.
using UnityEngine;

public enum SONG_STATUS
{
    song_start,
    song_fail
}

public class AnalyticHelper : MonoBehaviour
{
    public static AnalyticHelper instance;

    void Awake()
    {
        instance = this;
    }

    public static void Song(SONG_STATUS status, Item song, int progress = 0, int score = 0, int duration = 0, int diamond = 0, string stage = "")
    {
        Debug.Log("Analytics: " + status + " song=" + (song != null ? song.path : "none") + " progress=" + progress
            + " score=" + score + " duration=" + duration + " diamond=" + diamond + " stage=" + stage);
    }

    public static void Tutorial(string name)
    {
        Debug.Log("Analytics: " + name);
    }

    public void IncreasePlayDuration(int seconds)
    {
        Debug.Log("Analytics: play_duration +" + seconds + " s");
    }
}
