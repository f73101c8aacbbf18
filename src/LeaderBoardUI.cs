/*
 * Tracks the open leaderboard panel through the static instance, set on enable and cleared on
 * disable, and records the last profile photo URL it was given.
 */
using UnityEngine;

public class LeaderBoardUI : MonoBehaviour
{
    // Set only while the leaderboard panel is open.
    public static LeaderBoardUI instance;
    public string photoUrl;

    private void OnEnable()
    {
        instance = this;
    }

    private void OnDisable()
    {
        instance = null;
    }

    public void SetProfilePhoto(string url)
    {
        photoUrl = url;
        Debug.Log("Profile photo: " + url);
    }
}
