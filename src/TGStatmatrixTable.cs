/*
 * Loads a single character-level stat record from XML text assets into MainCharLevel.
 * PopulateDataTable reads the base asset and then the numbered companions in order, handing each
 * to LoadAsset. LoadAsset builds a fresh CharLevel for every CharLevel element and assigns it to
 * MainCharLevel. Because each element replaces the previous one, the record that remains comes
 * from the last CharLevel element in the last asset loaded. Numeric fields start at -1, which is
 * also what an empty element or attribute yields; non-numeric text makes int.Parse throw.
 */
using UnityEngine;
using System.Xml;

public class TGStatmatrixTable : TGTableBase
{
	/// <summary>
	/// Assigned in the constructor; Instance returns the latest constructed table, or null before
	/// any construction.
	/// </summary>
	static TGStatmatrixTable            _instance;
	
	/// <summary>
	/// Holds only one CharLevel. It is null until a loaded asset contains a CharLevel element, and
	/// each later element replaces it outright rather than merging fields.
	/// </summary>
	public CharLevel				MainCharLevel;
	//==========================================================
	public TGStatmatrixTable()
	{
		_instance = this;
	}
	//==========================================================
	[System.Serializable]
	public class CharLevel
	{
		/// <summary>
		/// Index and Lv come from attributes of the CharLevel element and BaseDef from a child
		/// element; each stays -1 when its source is absent or empty.
		/// </summary>
		public int Index = -1;
		public int Lv = -1;
		public int BaseDef = -1;
		/// <summary>
		/// The seven CharNative groups are separate classes with identical fields. LoadAsset
		/// matches each by its exact element name, so a group absent from the XML keeps this
		/// default instance with every field at -1.
		/// </summary>
		public sCharNative_R1 CharNative_R1 = new sCharNative_R1();
		public sCharNative_R2 CharNative_R2 = new sCharNative_R2();
		public sCharNative_R3 CharNative_R3 = new sCharNative_R3();
		public sCharNative_R4 CharNative_R4 = new sCharNative_R4();
		public sCharNative_R5 CharNative_R5 = new sCharNative_R5();
		public sCharNative_R6 CharNative_R6 = new sCharNative_R6();
		public sCharNative_R7 CharNative_R7 = new sCharNative_R7();
		/// <summary>
		/// Filled from a Sum child element, of which only ATKRatio is read.
		/// </summary>
		public sSum Sum = new sSum();
		[System.Serializable]
		public class sCharNative_R1
		{
			/// <summary>
			/// Each field is set from the child element of the same name; other child names are
			/// ignored.
			/// </summary>
			public int ACT = -1;
			public int ATK = -1;
			public int CRIT = -1;
			public int CRITBonus = -1;
			public int DAA = -1;
			public int DAR = -1;
			public int DEF = -1;
			public int DPEN = -1;
			public int HP = -1;
		}
		[System.Serializable]
		public class sCharNative_R2
		{
			/// <summary>
			/// These defaults are what remain whenever the CharNative_R2 element omits a stat,
			/// since LoadAsset replaces the whole object rather than updating an existing one.
			/// </summary>
			public int ACT = -1;
			public int ATK = -1;
			public int CRIT = -1;
			public int CRITBonus = -1;
			public int DAA = -1;
			public int DAR = -1;
			public int DEF = -1;
			public int DPEN = -1;
			public int HP = -1;
		}
		[System.Serializable]
		public class sCharNative_R3
		{
			/// <summary>
			/// Stored as int, so a value with a decimal point such as 1.5 makes int.Parse throw
			/// while the asset loads.
			/// </summary>
			public int ACT = -1;
			public int ATK = -1;
			public int CRIT = -1;
			public int CRITBonus = -1;
			public int DAA = -1;
			public int DAR = -1;
			public int DEF = -1;
			public int DPEN = -1;
			public int HP = -1;
		}
		[System.Serializable]
		public class sCharNative_R4
		{
			/// <summary>
			/// int.Parse accepts a leading sign and surrounding whitespace, so " -20 " stores -20;
			/// a value beyond the int range throws OverflowException.
			/// </summary>
			public int ACT = -1;
			public int ATK = -1;
			public int CRIT = -1;
			public int CRITBonus = -1;
			public int DAA = -1;
			public int DAR = -1;
			public int DEF = -1;
			public int DPEN = -1;
			public int HP = -1;
		}
		[System.Serializable]
		public class sCharNative_R5
		{
			/// <summary>
			/// A -1 here cannot be told apart from a stat written as -1 in the XML, since empty
			/// input is mapped to the same value.
			/// </summary>
			public int ACT = -1;
			public int ATK = -1;
			public int CRIT = -1;
			public int CRITBonus = -1;
			public int DAA = -1;
			public int DAR = -1;
			public int DEF = -1;
			public int DPEN = -1;
			public int HP = -1;
		}
		[System.Serializable]
		public class sCharNative_R6
		{
			/// <summary>
			/// Only direct children of CharNative_R6 are read; a stat nested one level deeper is
			/// not found and stays -1.
			/// </summary>
			public int ACT = -1;
			public int ATK = -1;
			public int CRIT = -1;
			public int CRITBonus = -1;
			public int DAA = -1;
			public int DAR = -1;
			public int DEF = -1;
			public int DPEN = -1;
			public int HP = -1;
		}
		[System.Serializable]
		public class sCharNative_R7
		{
			/// <summary>
			/// If CharNative_R7 appears twice under one CharLevel, the second element's object
			/// replaces the first, so only its stats survive.
			/// </summary>
			public int ACT = -1;
			public int ATK = -1;
			public int CRIT = -1;
			public int CRITBonus = -1;
			public int DAA = -1;
			public int DAR = -1;
			public int DEF = -1;
			public int DPEN = -1;
			public int HP = -1;
		}
		[System.Serializable]
		public class sSum
		{
			/// <summary>
			/// Stays -1 when the Sum element is missing or has no ATKRatio child.
			/// </summary>
			public int ATKRatio = -1;
		}
	}
	//==========================================================
	public static TGStatmatrixTable Instance
	{
		get{ return _instance; }
	}
	//==========================================================
	public override void PopulateDataTable()
	{
		// Nothing is reset first, so a MainCharLevel from an earlier call remains when none of the
		// loaded assets has a CharLevel element.
		var AssetObj = TGLoader.Load("Table/statmatrix", "txt");
		if(AssetObj)
		{
			LoadAsset(AssetObj as TextAsset);
		}

		// Companions are probed as statmatrix_1, statmatrix_2 and so on until one fails to load.
		// Because later assets load after the base one, a CharLevel in statmatrix_2 overrides
		// those in statmatrix and statmatrix_1.
		var idx = 1;
		while(true)
		{
			AssetObj = TGLoader.Load("Table/statmatrix" + "_" + idx, "txt");
			if(AssetObj == null) break;
			LoadAsset(AssetObj as TextAsset);
			idx++;
		}
	}
	//==========================================================
	void LoadAsset(TextAsset xmlTextAsset)
	{	
		// Only direct children of the root named CharLevel are processed; other root children are
		// skipped.
		XmlDocument doc = TGXmlReader.loadXml(xmlTextAsset);
		
		foreach(XmlNode childNode in doc.DocumentElement.ChildNodes)
		{
			if(true == childNode.Name.Equals("CharLevel"))
			{
				// A new object per element means fields not present in this element fall back to
				// -1 instead of inheriting values from an earlier CharLevel.
				CharLevel tmpCharLevel = new CharLevel();
				if(null != childNode.Attributes["Index"])
				    tmpCharLevel.Index = (childNode.Attributes["Index"].Value == null || childNode.Attributes["Index"].Value.Equals(string.Empty) == true) ? -1 : int.Parse(childNode.Attributes["Index"].Value);
				if(null != childNode.Attributes["Lv"])
				    tmpCharLevel.Lv = (childNode.Attributes["Lv"].Value == null || childNode.Attributes["Lv"].Value.Equals(string.Empty) == true) ? -1: int.Parse(childNode.Attributes["Lv"].Value);
				// Children are checked against BaseDef, the seven CharNative names and Sum in an
				// else-if chain. A child with any other name, including comment and text nodes,
				// falls through untouched.
				foreach(XmlNode childChildNode in childNode.ChildNodes)
				{
					if(true == childChildNode.Name.Equals("BaseDef"))
					{
						// InnerText gathers all text under the element, so <BaseDef>40</BaseDef>
						// yields 40. Whitespace-only content is not empty, so it reaches
						// int.Parse, which throws.
						tmpCharLevel.BaseDef = (childChildNode.InnerText == null || childChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildNode.InnerText);
					}
					else if(true == childChildNode.Name.Equals("CharNative_R1"))
					{
						// The group object is filled locally and assigned to the CharLevel only
						// after all its children are read, replacing the default instance created
						// with the CharLevel.
						CharLevel.sCharNative_R1 tmpNative = new CharLevel.sCharNative_R1();
						foreach(XmlNode childChildChildNode in childChildNode.ChildNodes)
						{
							// Names are compared with string.Equals, which is ordinal and
							// case-sensitive, so an element named atk would not match ATK and
							// would be ignored.
							if(true == childChildChildNode.Name.Equals("ACT"))
							{
								// For example, <ACT>7</ACT> stores 7 and <ACT></ACT> stores -1;
								// the same null-or-empty test guards every stat below.
								tmpNative.ACT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("ATK"))
							{
								tmpNative.ATK = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRIT"))
							{
								tmpNative.CRIT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRITBonus"))
							{
								// CRIT and CRITBonus are compared by full name, so testing CRIT
								// first never captures a CRITBonus element.
								tmpNative.CRITBonus = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAA"))
							{
								tmpNative.DAA = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAR"))
							{
								tmpNative.DAR = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DEF"))
							{
								tmpNative.DEF = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DPEN"))
							{
								tmpNative.DPEN = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("HP"))
							{
								// If HP appears twice inside the group, each match overwrites the
								// field, so the later value is kept.
								tmpNative.HP = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
						}
						// Assigning a new object here means a CharNative_R1 with no recognised
						// children resets every R1 stat to -1.
						tmpCharLevel.CharNative_R1 = tmpNative;
					}
					else if(true == childChildNode.Name.Equals("CharNative_R2"))
					{
						// Each remaining group repeats the R1 parsing with its own class type, so
						// a change to stat parsing has to be made in all seven blocks and in the
						// matching nested classes.
						CharLevel.sCharNative_R2 tmpNative = new CharLevel.sCharNative_R2();
						foreach(XmlNode childChildChildNode in childChildNode.ChildNodes)
						{
							if(true == childChildChildNode.Name.Equals("ACT"))
							{
								tmpNative.ACT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("ATK"))
							{
								tmpNative.ATK = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRIT"))
							{
								tmpNative.CRIT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRITBonus"))
							{
								tmpNative.CRITBonus = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAA"))
							{
								tmpNative.DAA = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAR"))
							{
								tmpNative.DAR = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DEF"))
							{
								tmpNative.DEF = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DPEN"))
							{
								tmpNative.DPEN = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("HP"))
							{
								tmpNative.HP = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
						}
						tmpCharLevel.CharNative_R2 = tmpNative;
					}
					else if(true == childChildNode.Name.Equals("CharNative_R3"))
					{
						// Groups are only looked for inside a CharLevel element; a CharNative_R3
						// placed directly under the root is never visited.
						CharLevel.sCharNative_R3 tmpNative = new CharLevel.sCharNative_R3();
						foreach(XmlNode childChildChildNode in childChildNode.ChildNodes)
						{
							if(true == childChildChildNode.Name.Equals("ACT"))
							{
								tmpNative.ACT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("ATK"))
							{
								tmpNative.ATK = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRIT"))
							{
								tmpNative.CRIT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRITBonus"))
							{
								tmpNative.CRITBonus = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAA"))
							{
								tmpNative.DAA = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAR"))
							{
								tmpNative.DAR = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DEF"))
							{
								tmpNative.DEF = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DPEN"))
							{
								tmpNative.DPEN = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("HP"))
							{
								tmpNative.HP = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
						}
						tmpCharLevel.CharNative_R3 = tmpNative;
					}
					else if(true == childChildNode.Name.Equals("CharNative_R4"))
					{
						// An element name outside R1 to R7, such as CharNative_R8, matches no
						// branch and is dropped without error.
						CharLevel.sCharNative_R4 tmpNative = new CharLevel.sCharNative_R4();
						foreach(XmlNode childChildChildNode in childChildNode.ChildNodes)
						{
							if(true == childChildChildNode.Name.Equals("ACT"))
							{
								tmpNative.ACT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("ATK"))
							{
								tmpNative.ATK = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRIT"))
							{
								tmpNative.CRIT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRITBonus"))
							{
								tmpNative.CRITBonus = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAA"))
							{
								tmpNative.DAA = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAR"))
							{
								tmpNative.DAR = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DEF"))
							{
								tmpNative.DEF = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DPEN"))
							{
								tmpNative.DPEN = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("HP"))
							{
								tmpNative.HP = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
						}
						tmpCharLevel.CharNative_R4 = tmpNative;
					}
					else if(true == childChildNode.Name.Equals("CharNative_R5"))
					{
						CharLevel.sCharNative_R5 tmpNative = new CharLevel.sCharNative_R5();
						foreach(XmlNode childChildChildNode in childChildNode.ChildNodes)
						{
							if(true == childChildChildNode.Name.Equals("ACT"))
							{
								tmpNative.ACT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("ATK"))
							{
								tmpNative.ATK = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRIT"))
							{
								tmpNative.CRIT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRITBonus"))
							{
								tmpNative.CRITBonus = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAA"))
							{
								tmpNative.DAA = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAR"))
							{
								tmpNative.DAR = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DEF"))
							{
								tmpNative.DEF = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DPEN"))
							{
								tmpNative.DPEN = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("HP"))
							{
								tmpNative.HP = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
						}
						tmpCharLevel.CharNative_R5 = tmpNative;
					}
					else if(true == childChildNode.Name.Equals("CharNative_R6"))
					{
						CharLevel.sCharNative_R6 tmpNative = new CharLevel.sCharNative_R6();
						foreach(XmlNode childChildChildNode in childChildNode.ChildNodes)
						{
							if(true == childChildChildNode.Name.Equals("ACT"))
							{
								tmpNative.ACT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("ATK"))
							{
								tmpNative.ATK = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRIT"))
							{
								tmpNative.CRIT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRITBonus"))
							{
								tmpNative.CRITBonus = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAA"))
							{
								tmpNative.DAA = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAR"))
							{
								tmpNative.DAR = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DEF"))
							{
								tmpNative.DEF = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DPEN"))
							{
								tmpNative.DPEN = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("HP"))
							{
								tmpNative.HP = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
						}
						// Each group is assigned only after its child loop finishes. An exception
						// while parsing one stat therefore leaves this CharLevel unfinished, and
						// it never reaches MainCharLevel.
						tmpCharLevel.CharNative_R6 = tmpNative;
					}
					else if(true == childChildNode.Name.Equals("CharNative_R7"))
					{
						CharLevel.sCharNative_R7 tmpNative = new CharLevel.sCharNative_R7();
						foreach(XmlNode childChildChildNode in childChildNode.ChildNodes)
						{
							if(true == childChildChildNode.Name.Equals("ACT"))
							{
								tmpNative.ACT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("ATK"))
							{
								tmpNative.ATK = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRIT"))
							{
								tmpNative.CRIT = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("CRITBonus"))
							{
								tmpNative.CRITBonus = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAA"))
							{
								tmpNative.DAA = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DAR"))
							{
								tmpNative.DAR = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DEF"))
							{
								tmpNative.DEF = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("DPEN"))
							{
								tmpNative.DPEN = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
							else if(true == childChildChildNode.Name.Equals("HP"))
							{
								tmpNative.HP = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
						}
						// After R7 only Sum remains in the chain; a child matched by an earlier
						// branch is never tested against later ones.
						tmpCharLevel.CharNative_R7 = tmpNative;
					}
					else if(true == childChildNode.Name.Equals("Sum"))
					{
						// Other children of Sum are ignored, and a Sum element with no ATKRatio
						// leaves the value at -1.
						CharLevel.sSum tmpSum = new CharLevel.sSum();
						foreach(XmlNode childChildChildNode in childChildNode.ChildNodes)
						{
							if(true == childChildChildNode.Name.Equals("ATKRatio"))
							{
								tmpSum.ATKRatio = (childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText);
							}
						}
						tmpCharLevel.Sum = tmpSum;
					}
				}
				// Assigned once per CharLevel element, so when one asset holds two CharLevel
				// elements, the second replaces the first before LoadAsset returns.
				MainCharLevel = tmpCharLevel;
			}
		}
	}

	//==========================================================
	Vector2 GetVector2(string data)
	{
		// Only two components are read, so "0.5,,3" gives (0.5, 1): the empty second component
		// falls back to 1.0f and the third is ignored.
		string[] strSplit = data.Split(new char[]{','});
		Vector2 v2 = new Vector2(	float.Parse(strSplit[0]),
			(strSplit.Length > 1 && string.IsNullOrEmpty(strSplit[1]) == false) ? float.Parse(strSplit[1]) : 1.0f		);
		return v2;
	}
	Vector3 GetVector3(string data)
	{
		string[] strSplit = data.Split(new char[]{','});
		// "0.5,,3" gives (0.5, 1, 3): the empty middle component falls back to 1.0f while the
		// third is parsed.
		Vector3 v3 = new Vector3(	float.Parse(strSplit[0]),
			(strSplit.Length > 1 && string.IsNullOrEmpty(strSplit[1]) == false) ? float.Parse(strSplit[1]) : 1.0f,
			(strSplit.Length > 2 && string.IsNullOrEmpty(strSplit[2]) == false) ? float.Parse(strSplit[2]) : 1.0f			);
		return v3;
	}
	Vector4 GetVector4(string data)
	{
		string[] strSplit = data.Split(new char[]{','});
		// "2" gives (2, 1, 1, 1). Components beyond the fourth are ignored, and an empty first
		// component makes float.Parse throw.
		Vector4 v4 = new Vector4(	float.Parse(strSplit[0]),
			(strSplit.Length > 1 && string.IsNullOrEmpty(strSplit[1]) == false) ? float.Parse(strSplit[1]) : 1.0f,
			(strSplit.Length > 2 && string.IsNullOrEmpty(strSplit[2]) == false) ? float.Parse(strSplit[2]) : 1.0f,
			(strSplit.Length > 3 && string.IsNullOrEmpty(strSplit[3]) == false) ? float.Parse(strSplit[3]) : 1.0f		);
		return v4;
	}
}
