/*
 * Holds the scene's background and crowd particles behind a static instance set in Awake;
 * UpdateSkin recolours the background to a colour set's fog colour, at once or through a
 * coroutine.
 */
using System.Collections;
using UnityEngine;

public class BGManager : MonoBehaviour
{
    public static BGManager instance;
    public ParticleSystem crowd;
    public SpriteRenderer background;

    private void Awake()
    {
        instance = this;
    }

    public void CrowdEffect()
    {
        crowd.Play();
    }

    public void StopCrowdEffect()
    {
        crowd.Stop();
    }

    /// <summary>
    /// The background takes the colour set's fog colour, at once for no time, else fading to it.
    /// </summary>
    public void UpdateSkin(int colorIndex, float time)
    {
        // Stopping earlier coroutines keeps an older fade from overwriting the new colour.
        StopAllCoroutines();
        Color target = Spawner.s.colorSet[colorIndex].fog;
        if (time <= 0)
            background.color = target;
        else
            StartCoroutine(FadeTo(target, time));
    }

    IEnumerator FadeTo(Color target, float time)
    {
        Color start = background.color;
        // t/time stays below 1 inside the loop, so the assignment after it lands exactly on
        // target.
        for (float t = 0; t < time; t += Time.deltaTime)
        {
            background.color = Color.Lerp(start, target, t / time);
            yield return null;
        }
        background.color = target;
    }
}
