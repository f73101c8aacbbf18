using UnityEngine;

public class Configuration : MonoBehaviour
{
    public static Configuration instance;

    public bool isTutorial;
    public bool isAutoPlay;
    // The autoplay's sideways easing, from 0 to 1.
    public AnimationCurve defaultCurve;

    void Awake()
    {
        instance = this;
    }

    // The language of the text table (StreamingAssets/<id>.csv).
    public static string GetLanguageID()
    {
        return "en";
    }
}
