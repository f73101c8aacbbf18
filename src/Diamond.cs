/*
 * Collectible worth 1 point, or 2 when x2 is set. On contact with the ball it credits TopBar and
 * GameController.diamond, plays the sound, and runs a burst effect. Boost diamonds keep their
 * GameObject active and hide only the model, so Colletor can reposition them and call Show for
 * reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Diamond : MonoBehaviour
{
    public ParticleSystem effect;
    public GameObject model;
    public GameObject highlight;
    public bool x2 = false;
    public bool isBoostDiamond = false;
    private void OnTriggerEnter(Collider other)
    {
        // Checking the model keeps a boost diamond, whose object stays active after being eaten,
        // from being collected twice.
        if (other.gameObject.name == "Ball" && model.activeSelf == true) {
            Eat();
        }
    }

    private void Eat() {
        int point = 1;
        if (x2) {
            point *= 2;
        }
        TopBar.instance.UpdateDiamond(point,Income_Type.NONE);
        GameController.c.diamond += point;
        SoundManager.instance.PlayDiamond();
        StartCoroutine(BrustEffect());
    }

    /// <summary>
    /// Boost diamonds hide only their visuals so the object stays active for reuse; any other
    /// diamond is deactivated entirely.
    /// </summary>
    public void Hide() {
        if (isBoostDiamond == true)
        {
            model.SetActive(false);
            if (highlight != null)
                highlight.SetActive(false);
        }
        else
            this.gameObject.SetActive(false);

    }

    public void Show() {
        model.SetActive(true);
        if (highlight != null)
            highlight.SetActive(true);
        this.gameObject.SetActive(true);
    }

    IEnumerator BrustEffect() {
        model.SetActive(false);
        if (highlight != null)
            highlight.SetActive(false);
        // Reparenting with worldPositionStays false keeps the effect's local offset relative to
        // this diamond.
        effect.transform.SetParent(transform, false);
        effect.Play();
        // Only non-boost diamonds are deactivated, one second after the burst; boost diamonds stay
        // active for reuse.
        if (isBoostDiamond == false)
        {
            yield return new WaitForSeconds(1f);
            Hide();
        }
    }
}
