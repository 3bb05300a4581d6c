using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// The player's record per dungeon, from the server: how often each difficulty was cleared, and
/// Reward, a bitmask of the difficulties whose clear reward was taken (bit 1 &lt;&lt; difficulty).
/// Rows arrive as {"dungeon_index", "reward", "easy_clear_count", "normal_clear_count",
/// "hard_clear_count", "abyss_clear_count", "legend_clear_count"}.
/// </summary>
public class TGDungeonReward : MonoBehaviour
{
	public class DungeonReward
	{
		public int DungeonID;
		public int Reward;
		public int EasyClearCount;
		public int NormalClearCount;
		public int HardClearCount;
		public int AbyssClearCount;
		public int LegendClearCount;
	}

	/// <summary>
	/// A weak reference, so the static does not keep a destroyed component alive.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	public static TGDungeonReward Instance
	{
		get { return s_Instance.Target as TGDungeonReward; }
	}

	void Awake()
	{
		s_Instance.Target = this;
	}

	public List<TGDungeonReward.DungeonReward> DungeonRewards = new List<TGDungeonReward.DungeonReward>();

	/// <summary>
	/// Replaces every record with the login answer's list.
	/// </summary>
	public void SetDungeonRewards(string InRewards)
	{
		DungeonRewards.Clear();
		UpdateDungeonReward(InRewards);
	}

	/// <summary>
	/// Takes one row or an array of rows; a row for a dungeon already held replaces its values.
	/// </summary>
	public void UpdateDungeonReward(string InReward)
	{
		JsonData Rows = JsonMapper.ToObject(InReward);
		if (Rows.IsArray)
		{
			for (int i = 0; i < Rows.Count; ++i)
			{
				SetRow(Rows[i]);
			}
		}
		else
		{
			SetRow(Rows);
		}
	}

	/// <summary>
	/// Returns null for a dungeon never entered.
	/// </summary>
	public TGDungeonReward.DungeonReward GetDungeonReward(int InDungeonID)
	{
		return DungeonRewards.Find(delegate(TGDungeonReward.DungeonReward i) { return i.DungeonID == InDungeonID; });
	}

	private void SetRow(JsonData InRow)
	{
		int DungeonID = (int)InRow["dungeon_index"];
		TGDungeonReward.DungeonReward Data = GetDungeonReward(DungeonID);
		if (Data == null)
		{
			Data = new TGDungeonReward.DungeonReward();
			Data.DungeonID = DungeonID;
			DungeonRewards.Add(Data);
		}
		Data.Reward = (int)InRow["reward"];
		Data.EasyClearCount = (int)InRow["easy_clear_count"];
		Data.NormalClearCount = (int)InRow["normal_clear_count"];
		Data.HardClearCount = (int)InRow["hard_clear_count"];
		Data.AbyssClearCount = (int)InRow["abyss_clear_count"];
		Data.LegendClearCount = (int)InRow["legend_clear_count"];
	}
}
