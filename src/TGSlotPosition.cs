using UnityEngine;

/// <summary>
/// A cell of the battle grid: x runs from the allies toward the enemies, y across. The enemy block
/// is the 3x3 around EnemyCenter (0,0); each corps stands in a 3x3 block three cells out from it,
/// corps A on the left facing +x, then B, C and D around the raid boss. Direction points from a
/// block toward the other side, and Right is the Direction turned a quarter clockwise seen from
/// above. The same class serves as a cell and as an offset between cells.
/// </summary>
public class TGSlotPosition
{
	/// <summary>
	/// The block a cell belongs to. PartyA to PartyD are the corps indexes; Party1 is the player's
	/// own corps outside raids, the same block as PartyA.
	/// </summary>
	public enum BattleLocation
	{
		Party1 = 0,
		PartyA = 0,
		PartyB = 1,
		PartyC = 2,
		PartyD = 3,
		Enemy = 4,
	}

	public static readonly TGSlotPosition INVALID_SLOT_IDX = new TGSlotPosition(-99, -99);

	public static readonly TGSlotPosition EnemyCenter = new TGSlotPosition(0, 0);
	public static readonly TGSlotPosition EnemyDirection = new TGSlotPosition(-1, 0);
	public static readonly TGSlotPosition EnemyRight = new TGSlotPosition(0, 1);

	public static readonly TGSlotPosition[] PartyPositions = new TGSlotPosition[]
	{
		new TGSlotPosition(-3, 0),
		new TGSlotPosition(0, -3),
		new TGSlotPosition(3, 0),
		new TGSlotPosition(0, 3),
	};

	public static readonly TGSlotPosition[] PartyDirections = new TGSlotPosition[]
	{
		new TGSlotPosition(1, 0),
		new TGSlotPosition(0, 1),
		new TGSlotPosition(-1, 0),
		new TGSlotPosition(0, -1),
	};

	public static readonly TGSlotPosition[] PartyRights = new TGSlotPosition[]
	{
		new TGSlotPosition(0, -1),
		new TGSlotPosition(1, 0),
		new TGSlotPosition(0, 1),
		new TGSlotPosition(-1, 0),
	};

	/// <summary>
	/// The front middle cell of each corps, the one nearest the boss, where the raid boss's
	/// attention is shown.
	/// </summary>
	public static readonly TGSlotPosition[] PartyAggressivePositions = new TGSlotPosition[]
	{
		PartyPositions[0] + PartyDirections[0],
		PartyPositions[1] + PartyDirections[1],
		PartyPositions[2] + PartyDirections[2],
		PartyPositions[3] + PartyDirections[3],
	};

	public int x;
	public int y;

	public TGSlotPosition()
	{
	}

	public TGSlotPosition(int InX, int InY)
	{
		x = InX;
		y = InY;
	}

	/// <summary>
	/// Reads the "x,y" text that ToString writes, as saved battles and raid relay messages carry
	/// cells.
	/// </summary>
	public TGSlotPosition(string InText)
	{
		string[] Parts = InText.Split(',');
		x = int.Parse(Parts[0]);
		y = int.Parse(Parts[1]);
	}

	public TGSlotPosition Left { get { return new TGSlotPosition(x - 1, y); } }
	public TGSlotPosition Right { get { return new TGSlotPosition(x + 1, y); } }
	public TGSlotPosition Up { get { return new TGSlotPosition(x, y + 1); } }
	public TGSlotPosition Down { get { return new TGSlotPosition(x, y - 1); } }

	/// <summary>
	/// Steps along the grid lines: (1,1) is 2, so the cells at Length 1 form a cross.
	/// </summary>
	public int Length { get { return Mathf.Abs(x) + Mathf.Abs(y); } }

	/// <summary>
	/// The number of lines between two cells, counting a diagonal step as one: a front-row ally
	/// reaches the whole enemy front row at range 1.
	/// </summary>
	public int GetRange(TGSlotPosition InOther)
	{
		return Mathf.Max(Mathf.Abs(x - InOther.x), Mathf.Abs(y - InOther.y));
	}

	/// <summary>
	/// One integer per cell, for dictionaries of slots; distinct while both coordinates stay
	/// within ±500.
	/// </summary>
	public int GetKey()
	{
		return x * 1000 + y;
	}

	/// <summary>
	/// The corps block holding the cell, or Enemy for any cell outside the four corps blocks.
	/// </summary>
	public static BattleLocation GetBattlePosition(TGSlotPosition InPosition)
	{
		for (int i = 0; i < PartyPositions.Length; ++i)
		{
			TGSlotPosition Dist = GetLength(InPosition, PartyPositions[i]);
			if (Dist.x <= 1 && Dist.y <= 1)
			{
				return (BattleLocation)i;
			}
		}
		return BattleLocation.Enemy;
	}

	public static TGSlotPosition GetCenterPosition(BattleLocation InLocation)
	{
		if (InLocation == BattleLocation.Enemy)
		{
			return EnemyCenter;
		}
		return PartyPositions[(int)InLocation];
	}

	public static TGSlotPosition GetDirection(BattleLocation InLocation)
	{
		if (InLocation == BattleLocation.Enemy)
		{
			return EnemyDirection;
		}
		return PartyDirections[(int)InLocation];
	}

	/// <summary>
	/// The distance between two cells on each axis, both never negative.
	/// </summary>
	public static TGSlotPosition GetLength(TGSlotPosition InA, TGSlotPosition InB)
	{
		return new TGSlotPosition(Mathf.Abs(InA.x - InB.x), Mathf.Abs(InA.y - InB.y));
	}

	public static TGSlotPosition operator +(TGSlotPosition InA, TGSlotPosition InB)
	{
		return new TGSlotPosition(InA.x + InB.x, InA.y + InB.y);
	}

	public static TGSlotPosition operator -(TGSlotPosition InA, TGSlotPosition InB)
	{
		return new TGSlotPosition(InA.x - InB.x, InA.y - InB.y);
	}

	public static TGSlotPosition operator *(TGSlotPosition InA, int InScale)
	{
		return new TGSlotPosition(InA.x * InScale, InA.y * InScale);
	}

	public override bool Equals(object obj)
	{
		TGSlotPosition Other = obj as TGSlotPosition;
		return Other != null && Other.x == x && Other.y == y;
	}

	public override int GetHashCode()
	{
		return GetKey();
	}

	public override string ToString()
	{
		return x + "," + y;
	}
}
