using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// The player's bag of stackable items (materials, jewels, tokens, usable and battle items); the
/// equipment pieces are kept by TGEquipments. The server sends each stack as a row
/// {"item_id", "itemindex", "count"} holding the stack as it stands after the change, so applying
/// a row sets the count, and a count of 0 or less empties the stack.
/// </summary>
public class TGBagage : MonoBehaviour
{
	/// <summary>
	/// One stack in the bag. ItemTable is looked up from ItemIndex.
	/// </summary>
	public class TGItemData
	{
		public long ItemID;
		public int ItemIndex;
		public int ItemCount;
		public bool IsNew;
		public TGItemsTable.Item ItemTable;

		public TGItemData(long InItemID, int InItemIndex, int InItemCount)
		{
			ItemID = InItemID;
			ItemIndex = InItemIndex;
			ItemCount = InItemCount;
			ItemTable = TGItemsTable.Instance.GetItem(InItemIndex);
		}
	}

	/// <summary>
	/// A weak reference, so the static does not keep a destroyed bag alive; Instance is null until
	/// the component has woken.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	public static TGBagage Instance
	{
		get { return s_Instance.Target as TGBagage; }
	}

	void Awake()
	{
		s_Instance.Target = this;
	}

	/// <summary>
	/// A field, not a property: the item screens sort it in place through a ref parameter.
	/// </summary>
	[HideInInspector]
	public List<TGItemData> ItemDatas = new List<TGItemData>();

	/// <summary>
	/// Replaces the whole bag from the login answer. Rows whose itemindex has no table row are
	/// dropped, so every stack kept has an ItemTable.
	/// </summary>
	public void SetBagage(string InInventory)
	{
		JsonData Rows = JsonMapper.ToObject(InInventory);
		ItemDatas.Clear();
		for (int i = 0; i < Rows.Count; ++i)
		{
			SetRow(Rows[i], false);
		}
	}

	public void AddItem(string InItem)
	{
		AddItems(InItem);
	}

	/// <summary>
	/// Applies one row or an array of rows and returns how many of each item index were gained,
	/// for the reward popups. A stack first seen here goes to the front and is marked new; a stack
	/// that shrank (an item used) adds nothing to the result.
	/// </summary>
	public Dictionary<int, int> AddItems(string InItems)
	{
		Dictionary<int, int> Gains = new Dictionary<int, int>();
		JsonData Rows = JsonMapper.ToObject(InItems);
		if (Rows.IsArray)
		{
			for (int i = 0; i < Rows.Count; ++i)
			{
				AddGain(Gains, Rows[i]);
			}
		}
		else
		{
			AddGain(Gains, Rows);
		}
		return Gains;
	}

	/// <summary>
	/// Sets the counts of the stacks named in the rows; a stack not yet held is added at the end.
	/// </summary>
	public void UpdateItems(string InItems)
	{
		JsonData Rows = JsonMapper.ToObject(InItems);
		if (Rows.IsArray)
		{
			for (int i = 0; i < Rows.Count; ++i)
			{
				SetRow(Rows[i], false);
			}
		}
		else
		{
			SetRow(Rows, false);
		}
	}

	/// <summary>
	/// Each entry is an item id, or a row holding one in "item_id".
	/// </summary>
	public void RemoveItems(string InItems)
	{
		JsonData Rows = JsonMapper.ToObject(InItems);
		for (int i = 0; i < Rows.Count; ++i)
		{
			RemoveItem(Rows[i].IsObject ? (long)Rows[i]["item_id"] : (long)Rows[i]);
		}
	}

	public void RemoveItem(long InItemID)
	{
		TGItemData Slot = GetItem(InItemID);
		if (Slot != null)
		{
			ItemDatas.Remove(Slot);
		}
	}

	/// <summary>
	/// Returns null when the bag holds no stack with this id.
	/// </summary>
	public TGItemData GetItem(long InItemID)
	{
		for (int i = 0; i < ItemDatas.Count; ++i)
		{
			if (ItemDatas[i].ItemID == InItemID)
			{
				return ItemDatas[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The total held of one item index, over all its stacks.
	/// </summary>
	public int GetItemCount(int InItemIndex)
	{
		int Count = 0;
		for (int i = 0; i < ItemDatas.Count; ++i)
		{
			if (ItemDatas[i].ItemIndex == InItemIndex)
			{
				Count += ItemDatas[i].ItemCount;
			}
		}
		return Count;
	}

	public bool HasItem(int InItemIndex, int InItemCount)
	{
		return GetItemCount(InItemIndex) >= InItemCount;
	}

	/// <summary>
	/// How many of the item the bag can hold: the material stack limit for stackable items, one
	/// otherwise.
	/// </summary>
	public int GetMaxItemCount(int InItemIndex)
	{
		TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(InItemIndex);
		if (ItemTable != null && !ItemTable.isStackable)
		{
			return 1;
		}
		return TGEconomyconstsTable.Instance.MainConsts.StorageLimit.MaterialStackLimit;
	}

	/// <summary>
	/// The stacks that take material storage (jewels, tokens and limit-break materials, the bag's
	/// All view), counted against MaterialStorageExceed.
	/// </summary>
	public int GetMaterialItemCount()
	{
		int Count = 0;
		for (int i = 0; i < ItemDatas.Count; ++i)
		{
			TGEnums.ItemTypes Type = ItemDatas[i].ItemTable.Type;
			if (Type == TGEnums.ItemTypes.Jewel || Type == TGEnums.ItemTypes.Token || Type == TGEnums.ItemTypes.GetOver)
			{
				Count++;
			}
		}
		return Count;
	}

	/// <summary>
	/// False once any held stack of the index has been viewed; true when every stack is still new
	/// or none is held.
	/// </summary>
	public bool IsNew(int InItemIndex)
	{
		for (int i = 0; i < ItemDatas.Count; ++i)
		{
			if (ItemDatas[i].ItemIndex == InItemIndex && ItemDatas[i].IsNew == false)
			{
				return false;
			}
		}
		return true;
	}

	private void AddGain(Dictionary<int, int> InGains, JsonData InRow)
	{
		int Gain = SetRow(InRow, true);
		if (Gain > 0)
		{
			int ItemIndex = (int)InRow["itemindex"];
			int Held;
			InGains.TryGetValue(ItemIndex, out Held);
			InGains[ItemIndex] = Held + Gain;
		}
	}

	/// <summary>
	/// Applies one row and returns the change in its stack's count. Rows whose itemindex has no
	/// table row are skipped.
	/// </summary>
	private int SetRow(JsonData InRow, bool InAddToFront)
	{
		long ItemID = (long)InRow["item_id"];
		int ItemIndex = (int)InRow["itemindex"];
		int ItemCount = (int)InRow["count"];

		TGItemData Slot = GetItem(ItemID);
		int Gain;
		if (Slot == null)
		{
			if (TGItemsTable.Instance.GetItem(ItemIndex) == null || ItemCount <= 0)
			{
				return 0;
			}
			Slot = new TGItemData(ItemID, ItemIndex, ItemCount);
			if (InAddToFront)
			{
				Slot.IsNew = true;
				ItemDatas.Insert(0, Slot);
			}
			else
			{
				ItemDatas.Add(Slot);
			}
			return ItemCount;
		}

		Gain = ItemCount - Slot.ItemCount;
		Slot.ItemCount = ItemCount;
		if (Slot.ItemCount <= 0)
		{
			ItemDatas.Remove(Slot);
		}
		return Gain;
	}
}
