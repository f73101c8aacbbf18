using System.Text;
using UnityEngine;

public static class Util
{
    // Characters a database key may not hold, and '%', the escape itself, so that escaping is
    // reversible.
    const string BoardReserved = "%./#$[]";

    public static Vector3 SetPositionX(this Vector3 v, float x)
    {
        v.x = x;
        return v;
    }

    public static Vector3 SetPositionY(this Vector3 v, float y)
    {
        v.y = y;
        return v;
    }

    public static Vector3 SetPositionXY(this Vector3 v, float x, float y)
    {
        v.x = x;
        v.y = y;
        return v;
    }

    // x and z as ratios of the prefab block's scale; y is kept.
    public static Vector3 SetPositionXZ_Ratio(this Vector3 v, float x, float z)
    {
        v.x = Spawner.s.blockScale.x * x;
        v.z = Spawner.s.blockScale.z * z;
        return v;
    }

    public static void SetPosition(this Transform t, Vector3 position)
    {
        t.position = position;
    }

    public static void SetLocalPosition(this Transform t, Vector3 position)
    {
        t.localPosition = position;
    }

    public static void SetScale(this Transform t, float scale)
    {
        t.localScale = new Vector3(scale, scale, scale);
    }

    // A ball skin by id; -1 is the carnival skin.
    public static Material GetBallMaterial(int id)
    {
        return id == -1 ? CoreData.instance.carnivalMaterial : CoreData.instance.ballMaterials[id];
    }

    public static void ShowMessage(string text)
    {
        Debug.Log(text);
    }

    // Each reserved character becomes '%' and its two hex digits, so "songs/a.b" is "songs%2Fa%2Eb".
    public static string SongToBoardId(string path)
    {
        StringBuilder sb = new StringBuilder();
        foreach (char ch in path)
        {
            if (BoardReserved.IndexOf(ch) >= 0)
                sb.Append('%').Append(((int)ch).ToString("X2"));
            else
                sb.Append(ch);
        }
        return sb.ToString();
    }

    public static string BoardToSongId(string boardId)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < boardId.Length; i++)
        {
            if (boardId[i] == '%')
            {
                sb.Append((char)System.Convert.ToInt32(boardId.Substring(i + 1, 2), 16));
                i += 2;
            }
            else
                sb.Append(boardId[i]);
        }
        return sb.ToString();
    }
}
