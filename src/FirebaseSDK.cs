using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;

public class FirebaseSDK : MonoBehaviour
{
    public static FirebaseSDK instance;
    // The database root.
    public DatabaseReference db;

    private void Awake()
    {
        instance = this;
        db = FirebaseDatabase.DefaultInstance.RootReference;
    }

    /// <summary>
    /// Writes every "/a/b" path of the dictionary in one request.
    /// </summary>
    public void UpdateValues(Dictionary<string, object> childUpdates)
    {
        db.UpdateChildrenAsync(childUpdates);
    }
}
