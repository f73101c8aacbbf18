/*
 * Per-stage level tuning table with four parallel arrays per GAME_STAGE. The table is read from a
 * remote config string through GAME_CONFIG_RAW, which stores each array as a comma-joined string.
 * TContainer wraps a list in an object, because JsonUtility serializes objects rather than bare
 * lists. CreateConfig fills the shared static list and falls back to built-in defaults when
 * nothing was parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Gives a list a "data" field so JsonUtility can encode and decode it.
/// </summary>
public struct TContainer<T>
{
	public List<T> data;

	public TContainer(List<T> _dataList)
	{
		data = _dataList;
	}

	public static string JsonEncode(List<T> _dataList)
	{
		TContainer<T> container = new TContainer<T>(_dataList);
		return JsonUtility.ToJson(container);
	}

	public static List<T> JsonDecode(string json)
	{
		return JsonUtility.FromJson<TContainer<T>>(json).data;
	}
}

[Serializable]
public struct GAME_CONFIG_RAW
{
	public string type;
	public string length;
	public string blockSize;
	public string distanceVertical;
	public string distanceHorizontal;

	/// <summary>
	/// E.g. length {4,5,6,7} becomes "4,5,6,7". Invariant culture keeps '.' as the decimal mark, so
	/// it cannot collide with the ',' separator.
	/// </summary>
	public static string ToJson(List<GAME_CONFIG> _dataList)
	{
		List<GAME_CONFIG_RAW> newList = new List<GAME_CONFIG_RAW>();
		foreach (var item in _dataList)
		{
			GAME_CONFIG_RAW g = new GAME_CONFIG_RAW
			{
				type = item.type.ToString(),
				length = string.Join(",",item.length.Select(p => p.ToString()).ToArray()),
				blockSize = string.Join(",", item.blockSize.Select(p => p.ToString(CultureInfo.InvariantCulture)).ToArray()),
				distanceVertical = string.Join(",", item.distanceVertical.Select(p => p.ToString(CultureInfo.InvariantCulture)).ToArray()),
				distanceHorizontal = string.Join(",", item.distanceHorizontal.Select(p => p.ToString(CultureInfo.InvariantCulture)).ToArray()),
			};
			newList.Add(g);
		}
		return TContainer<GAME_CONFIG_RAW>.JsonEncode(newList);
	}

	/// <summary>
	/// A failure on any entry, such as an unknown stage name or a bad number, is logged and ends
	/// parsing. Entries already parsed are returned, so the result may be partial or empty.
	/// </summary>
	public static List<GAME_CONFIG> FromJson(string data)
	{
		List<GAME_CONFIG> result = new List<GAME_CONFIG>();
		try
		{
			List<GAME_CONFIG_RAW> rawData = TContainer<GAME_CONFIG_RAW>.JsonDecode(data);
			foreach (var item in rawData)
			{
				// Argument order matches the constructor, with blockSize before the two distance
				// arrays.
				GAME_CONFIG g = new GAME_CONFIG(
					(GAME_STAGE)Enum.Parse(typeof(GAME_STAGE), item.type),
					Array.ConvertAll(item.length.Split(',').ToArray(), int.Parse),
					Array.ConvertAll(item.blockSize.Split(',').ToArray(), p => float.Parse(p, CultureInfo.InvariantCulture)),
					Array.ConvertAll(item.distanceVertical.Split(',').ToArray(), p => float.Parse(p, CultureInfo.InvariantCulture)),
					Array.ConvertAll(item.distanceHorizontal.Split(',').ToArray(), p => float.Parse(p, CultureInfo.InvariantCulture))
				);
				result.Add(g);
			}
		}
		catch (Exception ex)
		{
			Debug.Log(ex.ToString());
		}

		return result;
	}
}
public class GAME_CONFIG
{
	public GAME_STAGE type;
	public int[] length;
	public float[] distanceVertical;
	public float[] distanceHorizontal;
	public float[] blockSize;
	/// <summary>
	/// Arrays are kept by reference, not copied.
	/// </summary>
	public GAME_CONFIG(GAME_STAGE type, int[] length, float[] blockSize, float[] distanceVertical, float[] distanceHorizontal)
	{
		this.type = type;
		this.length = length;
		this.distanceVertical = distanceVertical;
		this.distanceHorizontal = distanceHorizontal;
		this.blockSize = blockSize;
	}

    /// <summary>
    /// Shared by every reader. It stays empty until CreateConfig runs.
    /// </summary>
    public static List<GAME_CONFIG> config = new List<GAME_CONFIG>();

	public static void CreateConfig()
	{
        config = GAME_CONFIG_RAW.FromJson(RemoteCfg.GetString(RemoteCfg.Key.Phases));
        // Only an empty result triggers the defaults; a partly parsed remote list is kept as is.
        if (config.Count == 0)
        {
			config = new List<GAME_CONFIG>
			{
				new GAME_CONFIG(GAME_STAGE.Normal, new int[]{4,5,6,7}, new float[]{1f,1f,1f,1f}, new float[]{8,8,8,8}, new float[]{6,8,10,12}),
				new GAME_CONFIG(GAME_STAGE.Stretch, new int[]{4,5,6,7}, new float[]{1,1,1,1}, new float[]{8,8,8,8}, new float[]{11,14,17,20}),
				new GAME_CONFIG(GAME_STAGE.Timing, new int[]{4,5,6,7}, new float[]{1,1,1,1}, new float[]{8,8,8,8}, new float[]{9,12,15,18}),
				new GAME_CONFIG(GAME_STAGE.NonStop, new int[]{4,5,6,7}, new float[]{1,1,1,1}, new float[]{8,8,8,8}, new float[]{10,12,14,16}),
				new GAME_CONFIG(GAME_STAGE.Aiming, new int[]{4,5,6,7}, new float[]{.8f,.7f,.6f,.5f}, new float[]{8,8,8,8}, new float[]{10,12,14,16}),
				new GAME_CONFIG(GAME_STAGE.Relax, new int[]{3,4,5,6}, new float[]{3,3,3,3}, new float[]{8,8,8,8}, new float[]{0,0,0,0}),
				new GAME_CONFIG(GAME_STAGE.HyperJump, new int[]{4,5,6,7}, new float[]{1,1,1,1}, new float[]{24,24,24,24}, new float[]{9,11,13,15}),
				new GAME_CONFIG(GAME_STAGE.Switching, new int[]{2,4,6,8}, new float[]{1,1,1,1}, new float[]{8,8,8,8}, new float[]{9,12,15,18})
			};
		}
	}
}
