using UnityEngine;
using UnityEngine.UI;

public class LevelUI : MonoBehaviour
{
    public Image progressBar;
    public Text levelText;

    // The bar shows the landed blocks against the level's last block. It stands still during the
    // boost that ends the level, so the full bar of PassLevelEffect stays.
    private void Update()
    {
        if (GameController.c.isLevel && GameController.c.game && !GameController.c.isBoost)
            progressBar.fillAmount = Mathf.Clamp01((float)Ball.b.hitCount / Spawner.s.endGameTrigger);
    }

    public void SetUI()
    {
        levelText.text = CoreData.GetGameLevel().ToString();
        progressBar.fillAmount = 0;
        progressBar.gameObject.SetActive(true);
    }

    public void gamePrepare()
    {
        progressBar.fillAmount = 0;
    }

    public void gameStart()
    {
        // Update fills the bar from here on.
    }

    public void SetEndless()
    {
        progressBar.gameObject.SetActive(false);
    }

    public void NewLevelEffect()
    {
        levelText.text = CoreData.GetGameLevel().ToString();
    }

    public void PassLevelEffect()
    {
        progressBar.fillAmount = 1;
    }
}
