/*
 * Registers itself as a game subscriber, with empty handlers, and ends the run when anything
 * enters its trigger during controllable play.
 */
using UnityEngine;

public class DeathTrigger : MonoBehaviour,GameSubscriber
{
    public void gameOver()
    {

    }

    public void gamePrepare()
    {
        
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

    }

    private void Start()
    {
        GameController.c.addSubcriber(this);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Both flags must hold, so contacts after game over or while control is locked during a
        // level switch do nothing.
        if (GameController.c.game == true && GameController.c.isCanControl == true) {

            SoundManager.instance.PlayDie();
            GameController.c.GameStop();
        }
        
    }
}
