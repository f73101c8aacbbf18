// Stand-in for the ad service: an interstitial shows for a second of game time, then closes by itself.
using UnityEngine;

public enum VIDEOREWARD
{
    SKIPABLE_ENDGAME
}

public class AdsManager : MonoBehaviour
{
    public static AdsManager instance;

    // Game time at which the interstitial on screen closes.
    float closeTime = -1;

    public bool isInterstitialAdShow
    {
        get { return Time.time < closeTime; }
    }

    void Awake()
    {
        instance = this;
    }

    public void ShowInterstitialVideo(VIDEOREWARD reward)
    {
        closeTime = Time.time + 1;
        Debug.Log("Ad: interstitial shows (" + reward + ")");
    }

    public void RequestInterstitialVideo()
    {
        Debug.Log("Ad: interstitial requested");
    }

    public void CleanOverlay()
    {
    }
}
