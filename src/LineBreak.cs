/*
 * Text-and-line marker. Ball contact flags it as hiding, and Hide slides the text left and the
 * line right at 100 units per second for 0.5 s, about 50 units each. It then restores their local
 * positions and deactivates itself. OnEnable shows both parts again, so the marker can be reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class LineBreak : MonoBehaviour
{
    public GameObject textObj;
    public TextMesh textmesh;
    public GameObject lineObj;

    [HideInInspector] public bool isHiding = false;
    Vector3 originalText, originalline;

    void Awake()
    {
        // Layout is captured once so HideIE can restore it after the slide.
        originalText = textObj.transform.localPosition;
        originalline = lineObj.transform.localPosition;

    }

    public void SetText(string str)
    {
        textmesh.text = str;
    }

    void OnEnable()
    {
        // Clearing the flag lets a reused marker react to the ball again.
        isHiding = false;
        textObj.gameObject.SetActive(true);
        lineObj.gameObject.SetActive(true);
    }

    void OnTriggerEnter(Collider col)
    {
        // Only the first ball contact sets the flag.
        if (col.gameObject.name == "Ball" && isHiding == false)
        {
            isHiding = true;
        }
    }

    public void Hide()
    {
        StartCoroutine(HideIE());
    }

    IEnumerator HideIE(float time = 0.5f)
    {
        float t = 0;
        while (t < time)
        {
            t += Time.deltaTime;
            // Movement is in world space and scaled by frame time, so the distance depends only on
            // duration.
            textObj.transform.position += (Vector3.left * Time.deltaTime * 100);
            lineObj.transform.position += (Vector3.right * Time.deltaTime * 100);
            yield return null;
        }
        // Restoring before deactivation means the next enable starts from the original layout.
        textObj.transform.localPosition = originalText;
        lineObj.transform.localPosition = originalline;
        gameObject.SetActive(false);

    }

}
