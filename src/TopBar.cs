using UnityEngine;
using UnityEngine.UI;

public class TopBar : MonoBehaviour
{
    public static TopBar instance;
    public Text scoreText;
    public Text diamondText;

    private void Awake()
    {
        instance = this;
    }

    public void GamePrepare()
    {
        scoreText.text = "0";
        diamondText.text = PlayerPrefs.GetInt("diamonds").ToString();
    }

    public void UpdateScore(int score)
    {
        scoreText.text = score.ToString();
    }

    public void UpdateDiamond(int amount, Income_Type type)
    {
        int total = PlayerPrefs.GetInt("diamonds") + amount;
        CoreData.instance.SetDiamonds(total);
        diamondText.text = total.ToString();
    }
}
