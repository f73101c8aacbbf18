using System.Collections.Generic;
using UnityEngine;

public class CoreData : MonoBehaviour
{
    public static CoreData instance;

    // The song chosen to play.
    public Item currentSong;
    // Ball skins by id, and the skin of the carnival songs.
    public Material[] ballMaterials;
    public Material carnivalMaterial;

    public List<AchievementObj> achievementList;

    void Awake()
    {
        instance = this;
        achievementList = new List<AchievementObj>();
        foreach (ACHIEVEMENT_TYPE type in System.Enum.GetValues<ACHIEVEMENT_TYPE>())
        {
            AchievementObj obj = new AchievementObj();
            obj.type = type;
            achievementList.Add(obj);
        }
        UpdateAchievement();
    }

    public Item GetCurrentSong()
    {
        return currentSong;
    }

    public static int GetGameLevel()
    {
        return PlayerPrefs.GetInt("GameLevel", 1);
    }

    public static int GetGameRuleLevel()
    {
        return GetGameLevel() - 1;
    }

    public static void IncreaseGameLevel()
    {
        PlayerPrefs.SetInt("GameLevel", GetGameLevel() + 1);
    }

    public static int GetSelectedBall()
    {
        return PlayerPrefs.GetInt("selected_ball", 0);
    }

    public static int GetSelectedTheme()
    {
        return PlayerPrefs.GetInt("selected_theme", 0);
    }

    public static int GetBestScore(string path)
    {
        return PlayerPrefs.GetInt("bestscore" + path, 0);
    }

    // A song's saved lock state is a string pref under its path; the list's type when none is saved.
    public static SONGTYPE GetSongType(string path, SONGTYPE type)
    {
        SONGTYPE saved;
        return System.Enum.TryParse(PlayerPrefs.GetString(path, ""), out saved) ? saved : type;
    }

    public static bool IsLevelMode(Item item)
    {
        return item != null && item.isLevelMode;
    }

    public void SetDiamonds(int total)
    {
        PlayerPrefs.SetInt("diamonds", total);
    }

    // Re-reads each achievement's status from its pref.
    public void UpdateAchievement()
    {
        foreach (AchievementObj obj in achievementList)
            obj.status = (AchievementStatus)PlayerPrefs.GetInt(AchievementObj.PRE_STATUS + obj.type.ToString(), 0);
    }
}
