/*
 * Keeps the player's formations in memory, keyed by formation index, and fills them from JSON
 * arrays whose items carry formation_id, formation_index and exp. SetFormation replaces the whole
 * set, AddFormation inserts one new entry with zero exp, and UpdateFormation only changes the exp
 * of entries already held. Each Formation links to its static row from TGFormationsTable and works
 * out its level and progress from the exp bands in entry 1 of TGFormationexpsTable. Instance finds
 * the component in the scene on first access.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;


public class TGFormation : MonoBehaviour
{
	
	[NonSerialized]
	[HideInInspector]
	public Dictionary<int/*formation_index*/, Formation> Formations = new Dictionary<int, Formation>();
	
	
    private static TGFormation s_Instance = null;

    public static TGFormation Instance
    {
        get
        {
            if (s_Instance == null)
            {
                // The lookup runs only while no instance is cached; if the scene holds no
                // TGFormation, Instance returns null and callers must check for it.
                s_Instance = GameObject.FindObjectOfType(typeof(TGFormation)) as TGFormation;
                if (s_Instance)
                {
					s_Instance.Init();
                }
            }
            return s_Instance;
        }
    }
	
	
	private void Awake()
	{
	}
	
	
	public void SetFormation(string InRecv)
	{
		Formations.Clear();
		JsonData recvData = JsonMapper.ToObject(InRecv);
		for (int i = 0; i < recvData.Count; ++i)
		{
			Formation formation = new Formation();
			formation.ID = (long)recvData[i]["formation_id"];
            formation.Index = (int)recvData[i]["formation_index"];
			formation.OriExp = (int)recvData[i]["exp"];
            formation.Exp = (int)recvData[i]["exp"];
			formation.FormationTable = TGFormationsTable.Instance.GetFormation(formation.Index);
			// If the data repeats an index, the first item is kept and later ones are dropped.
			if (!Formations.ContainsKey(formation.Index))
				Formations.Add(formation.Index, formation);
		}
	}
	
	
	public void AddFormation(long id, int InIndex)
	{
		Formation formation = new Formation();
		formation.ID = id;
        formation.Index = InIndex;
        formation.Exp = 0;
		formation.OriExp = 0;
		formation.FormationTable = TGFormationsTable.Instance.GetFormation(formation.Index);
		// Dictionary.Add throws if this index is already held, unlike SetFormation, which skips
		// duplicates.
		Formations.Add(InIndex, formation);
	}
	
	
	public Formation GetFormation(int index)
	{
		Formation formation = null;
        Formations.TryGetValue(index, out formation);
		return formation;
	}
	
	
	public Formation GetFormationByID(long InID)
	{
		// A linear scan that returns the first formation whose ID matches.
		foreach (Formation formation in Formations.Values)
		{
			if (formation.ID == InID)
                return formation;
		}
		return null;
	}
	
	
	public bool HasFormation(int InIndex)
	{
        if (Formations.ContainsKey(InIndex))
            return true;
		return false;
	}
	
	
	public void UpdateFormation(string recvStr)
	{
		JsonData data = JsonMapper.ToObject(recvStr);
		for (int i = 0; i < data.Count; ++i)
		{
			Formation formation = GetFormation((int)data[i]["formation_index"]);
			if (formation == null)
				continue;
			// OriExp keeps the exp from before this update, so the gain is Exp minus OriExp;
			// indexes not held are ignored.
			formation.OriExp = formation.Exp;
			formation.Exp = (int)data[i]["exp"];
		}
	}
	
	
	public int GetCount()
	{
		return Formations.Count;
	}

	
	private void Init()
	{
	}

	
	public class Formation
	{
		public long ID = -1;
		public int Index = -1;
		public int Exp = 0;
		public int OriExp = 0;
		
		public TGFormationsTable.Formation FormationTable = null;
		
		public int MaxLevel
		{
			get
			{
				return FormationTable.MaxLv;
			}	
		}
		
		public int Level
		{
			get
			{
				// The level is capped at MaxLevel, which comes from the formation's table row, so
				// FormationTable must be set.
				if (GetLevelFromExp(Exp)>MaxLevel)
				{
					return MaxLevel;
				}
				else
					return GetLevelFromExp(Exp);
			}
		}
		
		public int ExpMin
		{
			get
			{
				TGFormationexpsTable.FormationExpTable TGFormationExpTable = TGFormationexpsTable.Instance.FormationExpTables[1];
				// Lvs is indexed by Level-1, so the bands are taken to be stored in level order
				// starting at level 1.
				return TGFormationExpTable.Lvs[Level-1].ExpMin;
			}
		}
		
		public int ExpMax
		{
			get
			{
				TGFormationexpsTable.FormationExpTable TGFormationExpTable = TGFormationexpsTable.Instance.FormationExpTables[1];
				return TGFormationExpTable.Lvs[Level-1].ExpMax;
			}
		}
		
		public string ExpString
		{
			get
			{
				int sub = (Exp-ExpMin);
				// Exp is shown relative to the current band; for example, Exp 150 in a band of 100
				// to 200 gives "50/100".
				return sub.ToString()+"/"+(ExpMax-ExpMin).ToString();
			}
		}
		
		public float PureExp
		{
			get
			{
				// For the same numbers, this gives (150-100)/(200-100) = 0.5; a band whose ExpMin
				// equals its ExpMax would divide by zero.
				return (Exp-ExpMin)/(float)(ExpMax-ExpMin);
			}
		}
		
		public int GetLevelFromExp(int InExp)
		{
			TGFormationexpsTable.FormationExpTable table = TGFormationexpsTable.Instance.FormationExpTables[1];
			for (int i=0;i<table.Lvs.Count;++i)
			{
				TGFormationexpsTable.FormationExpTable.sLv lv = table.Lvs[i];
				// Both ends of a band are inclusive, and the first matching band wins.
				if ( lv.ExpMin<=InExp && InExp<=lv.ExpMax)
				{
					if (lv.Lvl>MaxLevel)
					{
						return MaxLevel;	
					}
					else
						return lv.Lvl;
				}
			}
			// Exp past the last band takes the last level (capped at MaxLevel); any other exp
			// that no band holds counts as level 1.
			if (table.Lvs.Count > 0 && InExp > table.Lvs[table.Lvs.Count-1].ExpMax)
				return Math.Min(table.Lvs[table.Lvs.Count-1].Lvl, MaxLevel);
			return 1;
		}
		
		public TGFormationexpsTable.FormationExpTable.sLv GetLevelData(int InExp)
		{
			int Lv = GetLevelFromExp(InExp);
			TGFormationexpsTable.FormationExpTable table = TGFormationexpsTable.Instance.FormationExpTables[1];
			return table.Lvs[Lv-1];
		}
	}
}
