/*
 * Plays the default clip of the Animation on the same object.
 */
using UnityEngine;

public class BackgroundLine : MonoBehaviour
{
    public void RunAnimation()
    {
        GetComponent<Animation>().Play();
    }
}
