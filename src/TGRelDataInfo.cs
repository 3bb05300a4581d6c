/*
 * Keeps asset-to-bundle mappings and bundle version records as parallel key and value lists that
 * Unity can serialize, and Load rebuilds lookup dictionaries from those lists at runtime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The serialized class for a mapping between an object and its asset bundle!
/// </summary>
public class TGRelDataInfo : ScriptableObject
{
	[Serializable]
	public class TGAssetData
	{
		public string FileName;

		public string FilePath;

		public string AssetBundleName;

		public List<TGRelDataInfo.TGRelAssetData> RelAssetDatas;
	}

	[Serializable]
	public class TGRelAssetData
	{
		public string FileName;

		public string FilePath;

		public string AssetBundleName;
	}

	/// <summary>
	/// The serialized class for the version of asset bundles!
	/// </summary>
	[Serializable]
	public class TGAssetBundleInfo
	{
		public string Filename = string.Empty;

		public long Filesize;

		public uint CRCCode;

		public int Version = 1;
	}

	/// <summary>
	/// Filled only by Load; keyed by the hash code of each asset key string.
	/// </summary>
	public Dictionary<int, TGRelDataInfo.TGAssetData> RelAssetBundles = new Dictionary<int, TGRelDataInfo.TGAssetData>();

	public Dictionary<string, TGRelDataInfo.TGAssetBundleInfo> AssetVersions = new Dictionary<string, TGRelDataInfo.TGAssetBundleInfo>();

	public List<string> Keys = new List<string>();

	public List<TGRelDataInfo.TGAssetData> Values = new List<TGRelDataInfo.TGAssetData>();

	public List<string> VersionKeys = new List<string>();

	public List<TGRelDataInfo.TGAssetBundleInfo> VersionValues = new List<TGRelDataInfo.TGAssetBundleInfo>();

	/// <summary>
	/// Pairs each key with the value at the same index, so each value list must be at least as long
	/// as its key list. Entries already present are skipped, so a repeated key keeps its first
	/// value and Load can be called again without throwing.
	/// </summary>
	public void Load()
	{
		for (int i = 0; i < this.Keys.Count; i++)
		{
			// Lookups must hash their key string the same way; two strings with the same hash code
			// collapse to the first entry.
			int key = this.Keys[i].GetHashCode();
			if (this.RelAssetBundles.ContainsKey(key))
			{
				continue;
			}
			this.RelAssetBundles.Add(key, this.Values[i]);
		}
		for (int j = 0; j < this.VersionKeys.Count; j++)
		{
			if (this.AssetVersions.ContainsKey(this.VersionKeys[j]))
			{
				continue;
			}
			this.AssetVersions.Add(this.VersionKeys[j], this.VersionValues[j]);
		}
	}
}
