/*
 * Loads combo-bonus definitions from one or more XML text assets into a list, and lets callers
 * look entries up by index. PopulateDataTable clears the list and parses the base asset plus any
 * numbered extras through LoadAsset. Only ResetDictionary fills the lookup dictionary from that
 * list, and GetComboBonus and ComboBonuss read just that dictionary, so it has to run after
 * loading. The constructor stores itself as the static instance, so Instance returns the most
 * recently constructed table.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class TGCombobonusTable : TGTableBase
{
	#region SingleTone
	private static TGCombobonusTable _instance;


	public TGCombobonusTable()
	{
		_instance = this;
	}

	#endregion

    #region field-rendering	
    [System.Serializable]
    public class ComboBonus
    {
        [System.Serializable]
        public class sBonus
	    {
		    public TGEnums.ComboBonusType Type;
		    public int Value = -1;
	    }

        public List<sBonus> Bonuss = new List<sBonus>();
        public int Index = -1;
    }
    #endregion field-rendering

    #region 클래스 함수
	public List<ComboBonus> m_ComboBonuss = new List<ComboBonus>();
    private Dictionary<int, ComboBonus> m_ComboBonussDict = new Dictionary<int, ComboBonus>();

	/// <summary>
	/// Matches the exact, case-sensitive string to a bonus type; any unrecognized string falls back
	/// to NA, the same as "NA" itself.
	/// </summary>
	TGEnums.ComboBonusType GetComboBonusType(string typeString)
	{
        if (typeString.Equals("NA"))            
			return TGEnums.ComboBonusType.NA;            
		if (typeString.Equals("SP"))            
			return TGEnums.ComboBonusType.SP;
		if (typeString.Equals("CoolReset"))            
			return TGEnums.ComboBonusType.CoolReset;
		if (typeString.Equals("Redo"))            
			return TGEnums.ComboBonusType.Redo;
		return  TGEnums.ComboBonusType.NA;
		
		
	}
	
	
	
	public static TGCombobonusTable Instance
	{
		get{
			return _instance;
		}
	}
	
	public Dictionary<int, ComboBonus> ComboBonuss
	{
		get{
			return m_ComboBonussDict;
		}
	}
	
	/// <summary>
	/// Reads only the dictionary, so it returns null for an unknown index and for every index until
	/// ResetDictionary has run.
	/// </summary>
	public ComboBonus GetComboBonus(int Index)
	{
		ComboBonus comboBonus = null;
        if (!m_ComboBonussDict.TryGetValue(Index, out comboBonus))
            return null;
        return comboBonus;
	}
	
	/// <summary>
	/// When two entries share an Index, the first in list order wins and later ones are skipped, so
	/// the base file beats the numbered files. Entries lacking an Index attribute all share the key
	/// -1, so only the first of them is kept.
	/// </summary>
	public override void ResetDictionary()
	{
		m_ComboBonussDict.Clear();
        foreach (var comboBonus in this.m_ComboBonuss)
        {
			if ( m_ComboBonussDict.ContainsKey(comboBonus.Index) == true )
			{
				continue;
			}
            m_ComboBonussDict.Add(comboBonus.Index, comboBonus);
        }   		 
	}
	
	public override void PopulateDataTable()
	{
		this.m_ComboBonuss.Clear();

		UnityEngine.Object obj = null;
		obj = TGLoader.Load("Table/combobonus","txt");
        if ( obj != null ) 
		{
			LoadAsset( obj as TextAsset );
		}
		
		
		
		// Probes _1, _2 and so on with no upper bound and stops at the first missing number, so
		// with _1 and _3 present but no _2, _3 is never loaded.
		for(int i=1;; ++i)
		{
			obj = TGLoader.Load("Table/combobonus" + "_" + i,"txt");
	        if ( obj == null )
	            break;
			LoadAsset( obj as TextAsset );
		}
	}
	
	void LoadAsset( TextAsset xmlTextAsset )
	{
		XmlDocument xmlDoc = TGXmlReader.loadXml( xmlTextAsset );
        foreach (XmlNode nodeRoot in xmlDoc.DocumentElement.ChildNodes)
        {
            if (nodeRoot.Name.Equals("ComboBonus"))
            {
                ComboBonus comboBonus = new ComboBonus();
                // A missing Index attribute leaves the default -1, but an attribute that is not an
                // integer makes TryParse write 0, overriding the -1 set just before.
                if (nodeRoot.Attributes["Index"] != null)
                {
                    comboBonus.Index = -1;
                    int.TryParse(nodeRoot.Attributes["Index"].Value != null ? nodeRoot.Attributes["Index"].Value : "-1", out comboBonus.Index);
                }

                foreach( XmlNode node in nodeRoot.ChildNodes )
                {
                    if ( node.Name.Equals("Bonus") )
                    {
                        ComboBonus.sBonus bonus = new ComboBonus.sBonus();
                        foreach( XmlNode innerNode in node.ChildNodes)
                        {
                            if (innerNode.Name.Equals("Type"))
                                bonus.Type = GetComboBonusType(innerNode.InnerText);
                            else if (innerNode.Name.Equals("Value"))
                            {
                                bonus.Value = -1;
                                // As with Index, non-numeric text yields 0, while a missing Value
                                // element leaves -1.
                                int.TryParse(innerNode.InnerText != null ? innerNode.InnerText : "-1", out bonus.Value);
                            }
                        }
                        // Every Bonus element adds one entry, even one with neither a Type nor a
                        // Value child.
                        comboBonus.Bonuss.Add(bonus);
                    }
                }
                this.m_ComboBonuss.Add(comboBonus);
            }
        }            
	}
	#endregion 클래스 함수
	
	/// <summary>
	/// The first component must parse (float.Parse throws otherwise), and missing or empty later
	/// components become 1. For example, "2.5" gives (2.5, 1), and "3,,4" in GetVector3 gives (3,
	/// 1, 4). Components beyond the vector's size are ignored.
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[] values	= data.Split(',');
		Vector2 result 	= new Vector2(float.Parse(values[0]),
									 values.Length <= 1 || string.IsNullOrEmpty(values[1]) ? 1 : float.Parse(values[1]));
		
		return result;
	}
	private Vector3 GetVector3(string data)
	{
		string[] values	= data.Split(',');
		Vector3 result 	= new Vector3(float.Parse(values[0]),
									  values.Length <= 1 || string.IsNullOrEmpty(values[1]) ? 1 : float.Parse(values[1]),
									  values.Length <= 2 || string.IsNullOrEmpty(values[2]) ? 1 : float.Parse(values[2]));
		
		return result;
	}
	private Vector4 GetVector4(string data)
	{
		string[] values	= data.Split(',');
		Vector4 result	= new Vector4(float.Parse(values[0]),
									  values.Length <= 1 || string.IsNullOrEmpty(values[1]) ? 1 : float.Parse(values[1]),
									  values.Length <= 2 || string.IsNullOrEmpty(values[2]) ? 1 : float.Parse(values[2]),
									  values.Length <= 3 || string.IsNullOrEmpty(values[3]) ? 1 : float.Parse(values[3]));
	
		return result;
	}
}
