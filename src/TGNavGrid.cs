/*
 * Asset holding one byte array of navigation grid data for each building index.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGNavGrid : ScriptableObject {

	public List<BuildingNavGrid> BuildingNavGrids;

	/// <summary>
	/// Each mask is 1 shifted left by the matching GridLinkDir value; for example, TopLeft (4)
	/// gives 0x10.
	/// </summary>
	public enum GridLinkMask {
		Top = 0x01,
		Bottom = 0x02,
		Left = 0x04,
		Right = 0x08,
		TopLeft = 0x10,
		TopRight = 0x20,
		BottomLeft = 0x40,
		BottomRight = 0x80,
		};

	public enum GridLinkDir {
		Top,
		Bottom,
		Left,
		Right,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
		};

	[System.Serializable]
	public class BuildingNavGrid {
		public int BuildingIndex = -1;
		public byte[] NavGridDatas;
	}
}
