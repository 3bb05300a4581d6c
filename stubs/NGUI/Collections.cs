// Stands in for NGUI (a Unity UI library no registry serves): BetterList, the growable list
// NGUI hands out, and ByteReader, which reads the CSV rows of a text asset.
using System.Text;
using UnityEngine;

public class BetterList<T>
{
	public T[] buffer;
	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add(T item)
	{
		if (buffer == null) buffer = new T[32];
		else if (size == buffer.Length) System.Array.Resize(ref buffer, size << 1);
		buffer[size++] = item;
	}
}

public class ByteReader
{
	byte[] mBuffer;
	int mOffset = 0;

	public ByteReader(TextAsset asset)
	{
		mBuffer = asset != null ? asset.bytes : null;
	}

	public bool canRead
	{
		get { return mBuffer != null && mOffset < mBuffer.Length; }
	}

	/// <summary>
	/// The next line without its line break (a UTF-8 byte order mark is skipped), or null at the
	/// end.
	/// </summary>
	string ReadLine()
	{
		if (!canRead) return null;
		if (mOffset == 0 && mBuffer.Length >= 3 && mBuffer[0] == 0xEF && mBuffer[1] == 0xBB && mBuffer[2] == 0xBF) mOffset = 3;
		int start = mOffset;
		while (mOffset < mBuffer.Length && mBuffer[mOffset] != (byte)'\n') mOffset++;
		int end = mOffset;
		if (mOffset < mBuffer.Length) mOffset++;
		if (end > start && mBuffer[end - 1] == (byte)'\r') end--;
		return Encoding.UTF8.GetString(mBuffer, start, end - start);
	}

	/// <summary>
	/// Reads one comma-separated row; blank lines are passed over. A quoted value may hold commas,
	/// line breaks and doubled quotes. Null once the text is used up. Every value comes back as a
	/// string (the project's readers pass false for that, the only way this reader reads).
	/// </summary>
	public BetterList<string> ReadCSV(bool hashed = true)
	{
		string line = ReadLine();
		while (line != null && line.Length == 0) line = ReadLine();
		if (line == null) return null;

		BetterList<string> values = new BetterList<string>();
		StringBuilder sb = new StringBuilder();
		bool quoted = false;
		for (;;)
		{
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (quoted)
				{
					if (c == '"')
					{
						if (i + 1 < line.Length && line[i + 1] == '"')
						{
							sb.Append('"');
							i++;
						}
						else quoted = false;
					}
					else sb.Append(c);
				}
				else if (c == '"') quoted = true;
				else if (c == ',')
				{
					values.Add(sb.ToString());
					sb.Length = 0;
				}
				else sb.Append(c);
			}
			if (!quoted) break;
			// A quoted value runs on into the next line.
			line = ReadLine();
			if (line == null) break;
			sb.Append('\n');
		}
		values.Add(sb.ToString());
		return values;
	}
}
