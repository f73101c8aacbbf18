/*
 * Drives a particle system's emission rate from the game state. The base rate is read once in
 * Start, restored on prepare and game over, and rescaled every in-game frame by the ball's time
 * scale.
 */
using UnityEngine;

public class BoliderEffect : MonoBehaviour, GameSubscriber
{
    public ParticleSystem ps;
    public ParticleSystem.EmissionModule psEmi;
    float rate;
    void Start()
    {
        // psEmi must be assigned before the base rate is read from it, and the rate is captured
        // only once so later scaling never compounds.
        psEmi = ps.emission;
        GameController.c.addSubcriber(this);
        rate = psEmi.rateOverTime.constant;
    }


    #region GameSubscriber implementation
    public void gameOver()
    {
        psEmi.rateOverTime = rate;
    }

    public void gamePrepare()
    {
        psEmi.rateOverTime = rate;
    }

    public void gameStart()
    {
    }

    public void gameContinue()
    {
    }

    public void offGame()
    {
    }

    public void onGame()
    {
        // Scales with the square of the time scale; e.g. base rate 10 at timeScale 1.5 gives 22.5
        // particles per second.
        psEmi.rateOverTime = this.rate * Ball.b.ph.timeScale * Ball.b.ph.timeScale;
    }

    #endregion
}
