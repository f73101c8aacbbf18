// Stand-in for the music player (a device): a loaded song whose position runs with game time while it plays.
using UnityEngine;

public class SuperpoweredSDK : MonoBehaviour
{
    public static SuperpoweredSDK instance;

    public float musicLength;

    bool loaded;
    bool playing;
    float speed = 1;
    // The position at markTime (game time); later positions are worked out from Time.time.
    float position;
    float markTime;
    // Game time at which a smooth pause takes effect, or -1 when none is pending.
    float pauseAt = -1;

    void Awake()
    {
        instance = this;
    }

    // The stand-in's own call: loads a song of the given length in seconds.
    public void LoadSong(float length)
    {
        musicLength = length;
        loaded = true;
        playing = false;
        position = 0;
        pauseAt = -1;
        markTime = Time.time;
    }

    // Brings position up to the current game time.
    void Advance()
    {
        float now = Time.time;
        if (pauseAt >= 0 && now >= pauseAt)
        {
            Run(pauseAt);
            playing = false;
            pauseAt = -1;
        }
        Run(now);
    }

    void Run(float until)
    {
        if (playing)
        {
            position += (until - markTime) * speed;
            if (position >= musicLength)
            {
                position = musicLength;
                playing = false;
            }
        }
        markTime = until;
    }

    public bool IsReady()
    {
        return loaded;
    }

    public bool IsPlaying()
    {
        Advance();
        return playing;
    }

    public void SetPosition(float seconds, bool _)
    {
        Advance();
        position = seconds;
    }

    public float GetPosition()
    {
        Advance();
        return position;
    }

    public void SmoothPlay(float fadeTime, float volume)
    {
        Advance();
        playing = true;
        pauseAt = -1;
        Debug.Log("Music plays from " + position.ToString("0.00") + " s");
    }

    public void SmoothPause(float fadeTime, bool _)
    {
        Advance();
        pauseAt = Time.time + fadeTime;
        Debug.Log("Music fades out over " + fadeTime.ToString("0.00") + " s");
    }

    public void SetSpeed(float value)
    {
        Advance();
        speed = value;
    }

    public void PauseMusic()
    {
        Advance();
        playing = false;
        pauseAt = -1;
        Debug.Log("Music pauses at " + position.ToString("0.00") + " s");
    }
}
