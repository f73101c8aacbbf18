using UnityEngine;

public class UIController : MonoBehaviour, GameSubscriber
{
    public static UIController ui;
    // The tap-to-start panel: the ball goes forward only while it is hidden.
    public GameObject gameui;
    public GameObject continueui;
    public GameObject gameover;
    public LevelUI levelUI;

    private void Awake()
    {
        ui = this;
    }

    private void Start()
    {
        GameController.c.addSubcriber(this);
    }

    public void gameStart()
    {
        gameui.SetActive(false);
    }

    public void gameContinue()
    {
        continueui.SetActive(false);
    }

    public void gamePrepare()
    {

    }

    public void gameOver()
    {

    }

    public void onGame()
    {

    }

    public void offGame()
    {

    }
}
