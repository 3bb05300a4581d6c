// Stands in for NGUI (a Unity UI library no registry serves): BetterList, the list NGUI hands
// out, and ByteReader, which reads the CSV rows of a text asset (through .NET's own CSV reader).
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using UnityEngine;

public class BetterList<T> : List<T>
{
	public int size
	{
		get { return Count; }
	}
}

public class ByteReader
{
	TextFieldParser mParser;

	public ByteReader(TextAsset asset)
	{
		if (asset == null) return;
		mParser = new TextFieldParser(new StreamReader(new MemoryStream(asset.bytes)));
		mParser.SetDelimiters(",");
		mParser.HasFieldsEnclosedInQuotes = true;
		mParser.TrimWhiteSpace = false;
	}

	public bool canRead
	{
		get { return mParser != null && !mParser.EndOfData; }
	}

	/// <summary>
	/// The next row's values, blank lines passed over; a quoted value may hold commas, line breaks
	/// and doubled quotes. Null once the text is used up. Every value is a string, hashed or not.
	/// </summary>
	public BetterList<string> ReadCSV(bool hashed = true)
	{
		string[] fields = canRead ? mParser.ReadFields() : null;
		if (fields == null) return null;
		BetterList<string> values = new BetterList<string>();
		values.AddRange(fields);
		return values;
	}
}
