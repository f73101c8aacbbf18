using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;

public class CoreUser : MonoBehaviour
{
    public static CoreUser instance;
    // The signed-in player.
    public UserEntry user;
    // Each board's rows, rank 1 first.
    public Dictionary<string, List<UserEntry>> boards = new Dictionary<string, List<UserEntry>>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Reads /LeaderBoards/&lt;boardId&gt; into rows ranked by score, highest first, and sets the
    /// signed-in player's rank on that board.
    /// </summary>
    public async void GetFriendList(string boardId)
    {
        DataSnapshot snapshot = await FirebaseSDK.instance.db.Child("LeaderBoards/" + boardId).GetValueAsync();
        List<DataSnapshot> children = new List<DataSnapshot>(snapshot.Children);
        children.Sort((a, b) => Score(b).CompareTo(Score(a)));

        List<UserEntry> rows = new List<UserEntry>();
        for (int i = 0; i < children.Count; i++)
        {
            UserEntry row = new UserEntry(children[i], boardId, i + 1);
            rows.Add(row);
            if (user != null && row.auId == user.auId)
                user.ranks[boardId] = i + 1;
        }
        boards[boardId] = rows;
    }

    // A score that is not a whole number counts as 0.
    static long Score(DataSnapshot s)
    {
        long score;
        long.TryParse(s.Value?.ToString(), out score);
        return score;
    }
}
