using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;
    public AudioSource source;
    public AudioClip impactExtend;
    public AudioClip checkPoint;
    public AudioClip die;
    public AudioClip diamond;

    private void Awake()
    {
        instance = this;
    }

    public void PlayImpactExtend()
    {
        source.PlayOneShot(impactExtend);
    }

    public void PlayCheckPoint()
    {
        source.PlayOneShot(checkPoint);
    }

    public void PlayDie()
    {
        source.PlayOneShot(die);
    }

    public void PlayDiamond()
    {
        source.PlayOneShot(diamond);
    }
}
