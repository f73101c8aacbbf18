using UnityEngine;

public class SceneFader : MonoBehaviour
{
    public static SceneFader instance;
    // Shown only while a scene fades; the ball's physics waits while it is.
    public GameObject canvas;

    private void Awake()
    {
        instance = this;
        canvas.SetActive(false);
    }
}
