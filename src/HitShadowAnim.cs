/*
 * Shadow pop that grows from 0.3 to 0.57 scale over 0.1 s after ActiveAnim. t starts at 1, so the
 * shadow stays idle until it is triggered.
 */
using UnityEngine;

public class HitShadowAnim : MonoBehaviour
{
    float t = 1;
    float time = 0.1f;
    Vector3 start = new Vector3(0.3f, 0.3f, 1);
    Vector3 end = new Vector3(0.57f, 0.57f, 1);

    public void Prepare()
    {
        transform.localScale = start;
    }

    public void ActiveAnim()
    {
        t = 0;
    }

    void Update()
    {
        if (t < time)
        {
            t += Time.deltaTime;
            // E.g. 0.05 s in, the shadow is halfway, at about 0.435 scale.
            transform.localScale = Vector3.Lerp(start, end, t / time);
        }
    }
}
