/*
 * Holds one player's record and maps it to the Firebase Realtime Database. It is filled from a
 * leaderboard snapshot, a full user snapshot or a signed-in Firebase user. It writes name, scores,
 * level and backups with multi-path updates under /Users, /LeaderBoards and /Links through
 * FirebaseSDK. GetGameData packs local PlayerPrefs progress into a JSON string for backup.
 * RestoreGameData unpacks that JSON, with scores and level, back into PlayerPrefs. Ranks are
 * cached per board and refreshed through CoreUser.
 */
using System;
using System.Collections.Generic;
using Firebase.Auth;
using Firebase.Database;
using Facebook.Unity;
using Facebook.MiniJSON;
using UnityEngine;

public class UserEntry
{

	public string auId;
	public string fbId;
	public string name;
	public string photoUrl;
	public string gameData;

	public string createdDate;
	public string lastDate;
	public int level;
	public string lang;
	public string version;

	/// <summary>
	/// Keyed by board id, plus a "Total" entry written by SaveScores.
	/// </summary>
	public Dictionary<string, int> scores = new Dictionary<string, int> ();

	/// <summary>
	/// Cached rank per board id; missing or 0 means not known yet.
	/// </summary>
	public Dictionary<string, long> ranks = new Dictionary<string, long> ();

	public UserEntry ()
	{

	}

	/// <summary>
	/// For a leaderboard entry, the snapshot's key is the user id and its value is the score. If
	/// parsing fails the error is only logged, and auId and the rank may already be set.
	/// </summary>
	public UserEntry (DataSnapshot snapshot, string boardid, long rank)
	{
		try {
			auId = snapshot.Key;
			ranks [boardid] = rank;
			scores [boardid] = int.Parse (snapshot.Value.ToString ());
		} catch (Exception e) {
			Debug.Log (e.ToString ());
		}

	}

	public UserEntry (FirebaseUser user, string fbId)
	{
		auId = user.UserId;
		this.fbId = fbId;

		name = user.DisplayName;

		// The photo is built from the Facebook id and handed to the leaderboard UI if one is open.
		photoUrl = "https://graph.facebook.com/" + fbId + "/picture?type=large";
		if (LeaderBoardUI.instance != null) {
			LeaderBoardUI.instance.SetProfilePhoto (photoUrl);
		}
	}

	public UserEntry (DataSnapshot snapshot)
	{
		Bind (snapshot);
	}

	/// <summary>
	/// Does nothing when the snapshot has no value; each child is optional, and a missing child
	/// leaves its field unchanged.
	/// </summary>
	public void Bind (DataSnapshot snapshot)
	{
		if (snapshot.Value != null) {
			auId = snapshot.Key;
			if (snapshot.Child ("fbId").Value != null) {
				fbId = snapshot.Child ("fbId").Value.ToString ();
				photoUrl = "https://graph.facebook.com/" + fbId + "/picture?type=normal";
			}

			if (snapshot.Child ("name").Value != null) {
				name = snapshot.Child ("name").Value.ToString ();
			}

			if (snapshot.Child ("score").Value != null) {
				// Score entries that are not integers are skipped without affecting the others.
				Dictionary<string, object> parsedScores = (Dictionary<string, object>)snapshot.Child ("score").Value;
				foreach (KeyValuePair<string, object> pair in parsedScores) {
					try {
						scores [pair.Key] = int.Parse (pair.Value.ToString ());
					} catch {

					}

				}
			}


			if (snapshot.Child ("gameData").Value != null) {
				gameData = snapshot.Child ("gameData").Value.ToString ();
			}

			if (snapshot.Child ("lastDate").Value != null) {
				lastDate = snapshot.Child ("lastDate").Value.ToString ();
			}
			if (snapshot.Child ("createdDate").Value != null) {
				createdDate = snapshot.Child ("createdDate").Value.ToString ();
			}

			if (snapshot.Child ("lang").Value != null) {
				lang = snapshot.Child ("lang").Value.ToString ();
			}

			if (snapshot.Child ("level").Value != null) {
				try {
					level = int.Parse (snapshot.Child ("level").Value.ToString ());
				} catch {

				}
			}
			if (snapshot.Child ("version").Value != null) {
				version = snapshot.Child ("version").Value.ToString ();
			}
		}
	}



	/// <summary>
	/// Sends one multi-path update; does nothing before a user id is known.
	/// </summary>
	public void SaveProfiles ()
	{
		if (auId != null) {
			Dictionary<string, object> childUpdates = new Dictionary<string, object> ();
			string prefixKey = "/Users/" + auId;
			childUpdates [prefixKey + "/name"] = name;

			if (fbId != null) {
				childUpdates [prefixKey + "/fbId"] = fbId;
				// Links maps the Facebook id back to the auth id.
				childUpdates ["/Links/" + fbId] = auId;
			}

			if (scores != null) {
				Dictionary<string, object> userScore = new Dictionary<string, object> ();
				foreach (KeyValuePair<string, int> pair in scores) {
					userScore [pair.Key] = pair.Value;
					// Each score goes both to the board's leaderboard and to the user's own score
					// map.
					childUpdates ["/LeaderBoards/" + pair.Key + "/" + auId] = pair.Value;
				}
				childUpdates [prefixKey + "/score"] = userScore;
			}

			FirebaseSDK.instance.UpdateValues (childUpdates);

		}

	}

	/// <summary>
	/// Updates local scores first, writes board, Total and level in one update, then asks for fresh
	/// ranks on both boards.
	/// </summary>
	public void SaveScores (string boardId, int score, int total)
	{//save score
		scores [boardId] = score;
		scores ["Total"] = total;
		Dictionary<string, object> childUpdates = new Dictionary<string, object> ();

		childUpdates ["/LeaderBoards/" + boardId + "/" + auId] = score;
		childUpdates ["/LeaderBoards/Total/" + auId] = total;

		childUpdates ["/Users/" + auId + "/score/" + boardId] = score;
		childUpdates ["/Users/" + auId + "/score/Total"] = total;
		childUpdates ["/Users/" + auId + "/level"] = CoreData.GetGameLevel ();



		FirebaseSDK.instance.UpdateValues (childUpdates);
		SetMyRank (boardId);
		SetMyRank ("Total");
	}

	public void Backup ()
	{
		Dictionary<string, object> childUpdates = new Dictionary<string, object> ();
		childUpdates ["/Users/" + auId + "/gameData"] = GetGameData ();
		childUpdates ["/Users/" + auId + "/lang"] = Configuration.GetLanguageID ();
		childUpdates ["/Users/" + auId + "/level"] = CoreData.GetGameLevel ();
		childUpdates ["/Users/" + auId + "/lastDate"] = DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss");
		childUpdates ["/Users/" + auId + "/version"] = Application.version;
		// createdDate is sent once and then cleared, so later backups don't overwrite it.
		if (createdDate != null) {
			childUpdates ["/Users/" + auId + "/createdDate"] = createdDate;
			createdDate = null;
		}
			
		FirebaseSDK.instance.UpdateValues (childUpdates);
	}

	/// <summary>
	/// Asks for a refresh when the rank is missing or 0, then returns whatever is cached at that
	/// moment, or 0 if nothing is.
	/// </summary>
	public long GetMyRank (string boardID)
	{
		if (!ranks.ContainsKey (boardID) || ranks [boardID] == 0) {
			SetMyRank (boardID);
		}

		if (ranks.ContainsKey (boardID)) {
			return ranks [boardID];
		}
		return 0;
	}


	public void SetMyRank (string boardID)
	{
		CoreUser.instance.GetFriendList (boardID);
	}

	/// <summary>
	/// Snapshot of local progress and settings as JSON, the format RestoreGameData reads.
	/// </summary>
	private string GetGameData ()
	{
		Dictionary<string, object> data = new Dictionary<string, object> ();
		data ["noads"] = PlayerPrefs.GetInt ("noads");
		data ["bonus_fb_login"] = PlayerPrefs.GetInt ("bonus_fb_login");
		data ["bonus_sharing"] = PlayerPrefs.GetInt ("bonus_sharing");
		data ["diamonds"] = PlayerPrefs.GetInt ("diamonds");
		data ["themes"] = PlayerPrefs.GetString ("themes");
		data ["selected_theme"] = PlayerPrefs.GetInt ("selected_theme");
		data ["balls"] = PlayerPrefs.GetString ("balls");
		data ["selected_ball"] = PlayerPrefs.GetInt ("selected_ball");
		data ["RateLater"] = PlayerPrefs.GetInt ("RateLater", 0);
		data ["dailygift_number"] = PlayerPrefs.GetInt ("dailygift_number");
		data ["dailygift_date"] = PlayerPrefs.GetString ("dailygift_date");
		data ["retry"] = PlayerPrefs.GetInt ("retry");
		data ["revive"] = PlayerPrefs.GetInt ("revive");
		data ["istop1"] = PlayerPrefs.GetInt ("istop1");
		data ["perfect_count"] = PlayerPrefs.GetInt ("perfect_count");

		foreach (Item item in RemoteFilesData.instance.songList.Values) {
			// Per-song data is saved only for songs whose type is OPEN.
			if (CoreData.GetSongType (item.path, item.type) == SONGTYPE.OPEN) {
				data ["beststars" + item.path] = PlayerPrefs.GetInt ("beststars" + item.path);
				//if it is scored song, we don't need to backup locked status. 
				if (!scores.ContainsKey (Util.SongToBoardId (item.path))) {
					data [item.path] = PlayerPrefs.GetString (item.path);
				}

			}
		}
		foreach (AchievementObj obj in CoreData.instance.achievementList) {
			if (obj.status == AchievementStatus.RECEIVED) {
				data [AchievementObj.PRE_STATUS + obj.type.ToString ()] = PlayerPrefs.GetInt (AchievementObj.PRE_STATUS + obj.type.ToString (), 0);
			}
		}

		return data.ToJson ();

	}

	/// <summary>
	/// Order matters: per-song keys are cleared, then rebuilt from scores, then overwritten by any
	/// matching keys in the backup. Errors are logged and stop the restore partway.
	/// </summary>
	public void RestoreGameData ()
	{
		try {
			if (gameData != null) {
				object deserializedData = Json.Deserialize (gameData);
				if (deserializedData != null) {

					//reset data first
					PlayerPrefs.SetInt ("opened_song_total", 0);
					// A level of 0 (never loaded) leaves the local GameLevel alone.
					if (level > 0) {
						PlayerPrefs.SetInt ("GameLevel", level);
					}

					if (scores != null) {
						foreach (Item item in RemoteFilesData.instance.songList.Values) {
							PlayerPrefs.DeleteKey ("bestscore" + item.path);
							PlayerPrefs.DeleteKey ("beststars" + item.path);
							PlayerPrefs.DeleteKey (item.path);
						}
						foreach (KeyValuePair<string, int> pair in scores) {
							PlayerPrefs.SetInt ("bestscore" + Util.BoardToSongId (pair.Key), pair.Value);
							// Every scored song is marked open, which is why GetGameData leaves
							// out lock status for scored songs.
							PlayerPrefs.SetString (Util.BoardToSongId (pair.Key), SONGTYPE.OPEN.ToString ());
						}
					}
					foreach (AchievementObj ach in CoreData.instance.achievementList) {
						PlayerPrefs.DeleteKey (AchievementObj.PRE_STATUS + ach.type.ToString ());
					}
					Dictionary<string, object> gameData = (Dictionary<string, object>)deserializedData;
					foreach (KeyValuePair<string, object> pair in gameData) {
						switch (pair.Key) {
						case "diamonds":
							int diamonds = 0;
							// Diamonds go through CoreData rather than straight to PlayerPrefs; a
							// value that isn't a number is ignored.
							if (int.TryParse (pair.Value.ToString (), out diamonds)) {
								CoreData.instance.SetDiamonds (diamonds);
							}
							break;
						case "noads":
						case "bonus_fb_login":
						case "bonus_sharing":
						case "selected_theme":
						case "selected_ball":
						case "dailygift_number":
						case "RateLater":
						case "retry":
						case "revive":
						case "istop1":
						case "perfect_count":
							DataUpdate_Int (pair);
							break;
						default:
							// Per-song star and score keys and achievement status keys are stored
							// as ints; all other keys, such as themes, balls and song lock states,
							// are stored as strings.
							if (pair.Key.Contains ("beststars") || pair.Key.Contains ("bestscore") || pair.Key.Contains (AchievementObj.PRE_STATUS)) {
								DataUpdate_Int (pair);

							} else {
								PlayerPrefs.SetString (pair.Key, pair.Value.ToString ());
							}

							break;
						}

					}
				}

				// Runs whenever gameData is non-null, even if it couldn't be deserialized.
				CoreData.instance.UpdateAchievement ();
				PlayerPrefs.Save ();
			}

		} catch (Exception ex) {
			Debug.Log ("RestoreGameData Error:" + ex.ToString ());
		}
	}

	/// <summary>
	/// Writes the value only if it parses as an int; otherwise the existing key is kept.
	/// </summary>
	void DataUpdate_Int (KeyValuePair<string, object> pair)
	{
		int value = 0;
		if (int.TryParse (pair.Value.ToString (), out value)) {
			PlayerPrefs.SetInt (pair.Key, value);
		}
	}

	/// <summary>
	/// Removes the user node, the Total entry, the entry on every song's board and the Facebook
	/// link; does nothing without an auth id.
	/// </summary>
	public void Delete ()
	{
		if (auId != null) {
			string prefixKey = "/Users/" + auId;
			FirebaseSDK.instance.db.Child (prefixKey).RemoveValueAsync ();
			FirebaseSDK.instance.db.Child ("/LeaderBoards/Total/" + auId).RemoveValueAsync ();
			foreach (Item song in RemoteFilesData.instance.songList.Values) {
				FirebaseSDK.instance.db.Child ("/LeaderBoards/" + Util.SongToBoardId (song.path) + "/" + auId).RemoveValueAsync ();
			}
			if (fbId != null) {
				FirebaseSDK.instance.db.Child ("/Links/" + fbId).RemoveValueAsync ();
			}
		}

	}

	private static Dictionary<string, int> em;
}
