/*
 * Starts, stops and sets the start colour of the particle system assigned to ps.
 */
using UnityEngine;

public class BackgroundBoost : MonoBehaviour
{
    public ParticleSystem ps;

    public void RunAnimation()
    {
        ps.Play();
    }

    public void StopAnimation()
    {
        ps.Stop();
    }

    public void SetColor(Color color)
    {
        ps.startColor = color;
    }
}
