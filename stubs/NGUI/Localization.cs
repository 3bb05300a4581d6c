// Stands in for NGUI (a Unity UI library no registry serves): Localization, the key/value string
// tables of this game. Each language's table is a text asset of "key,value" CSV rows, found
// under Resources at Table/Strings/<language>/common (the path the game's loader fetches) or
// handed in as a global pack. An unknown key comes back as itself.
using System.Collections.Generic;
using UnityEngine;

static public class Localization
{
	/// <summary>
	/// The languages the string packs come in; the index of a pack is its language. Korean is 0
	/// (the Korean particle rules of TGUtil run for it).
	/// </summary>
	public enum SupportLanguage
	{
		Korean,
		Japanese,
	}

	/// <summary>
	/// The language the strings are read in.
	/// </summary>
	static public SupportLanguage language = SupportLanguage.Japanese;

	/// <summary>
	/// While set, only the packs handed to LoadGlobalLocalizationPack are read (the update scene,
	/// before the string tables are downloaded).
	/// </summary>
	static public bool UseGlobalLangPackOnly = false;

	static Dictionary<SupportLanguage, Dictionary<string, string>> mGlobalPacks = new Dictionary<SupportLanguage, Dictionary<string, string>>();
	static Dictionary<SupportLanguage, Dictionary<string, string>> mTables = new Dictionary<SupportLanguage, Dictionary<string, string>>();

	static public SupportLanguage GetCurLanguage()
	{
		return language;
	}

	static public void LoadGlobalLocalizationPack(SupportLanguage lang, TextAsset asset)
	{
		mGlobalPacks[lang] = Read(asset);
	}

	static Dictionary<string, string> Read(TextAsset asset)
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		if (asset == null) return dict;
		ByteReader reader = new ByteReader(asset);
		for (BetterList<string> row = reader.ReadCSV(false); row != null; row = reader.ReadCSV(false))
		{
			if (row.size < 2 || string.IsNullOrEmpty(row[0])) continue;
			dict[row[0]] = row[1];
		}
		return dict;
	}

	static Dictionary<string, string> Table(SupportLanguage lang)
	{
		Dictionary<string, string> table;
		if (!mTables.TryGetValue(lang, out table))
		{
			table = Read(Resources.Load("Table/Strings/" + lang.ToString() + "/common") as TextAsset);
			mTables[lang] = table;
		}
		return table;
	}

	/// <summary>
	/// The text of the key in the current language; the key itself when no table has it.
	/// </summary>
	static public string Get(string key)
	{
		if (string.IsNullOrEmpty(key)) return key;
		string value;
		if (!UseGlobalLangPackOnly && Table(language).TryGetValue(key, out value)) return value;
		Dictionary<string, string> pack;
		if (mGlobalPacks.TryGetValue(language, out pack) && pack.TryGetValue(key, out value)) return value;
		return key;
	}

	static public string Format(string key, params object[] parameters)
	{
		return string.Format(Get(key), parameters);
	}
}
