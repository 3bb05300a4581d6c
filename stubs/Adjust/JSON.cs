// Stands in for SimpleJSON's JSON.Parse, the JSON reader that the Adjust SDK
// (src/com/adjust/sdk) parses its answers with. Parses for real; text that is not JSON
// (or is empty) gives null.
using System;
using System.Globalization;
using System.Text;

namespace com.adjust.sdk
{
	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			if (text == null)
			{
				return null;
			}
			int pos = 0;
			try
			{
				JSONNode node = ReadValue(text, ref pos);
				SkipSpace(text, ref pos);
				return pos == text.Length ? node : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		static JSONNode ReadValue(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length)
			{
				throw new FormatException("unexpected end of JSON");
			}
			char c = s[pos];
			if (c == '{')
			{
				JSONClass obj = new JSONClass();
				pos++;
				SkipSpace(s, ref pos);
				if (Peek(s, pos) == '}')
				{
					pos++;
					return obj;
				}
				while (true)
				{
					SkipSpace(s, ref pos);
					if (Peek(s, pos) != '"')
					{
						throw new FormatException("object key expected");
					}
					string key = ReadString(s, ref pos);
					SkipSpace(s, ref pos);
					Expect(s, ref pos, ':');
					obj.Add(key, ReadValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (Peek(s, pos) == ',')
					{
						pos++;
						continue;
					}
					Expect(s, ref pos, '}');
					return obj;
				}
			}
			if (c == '[')
			{
				JSONArray array = new JSONArray();
				pos++;
				SkipSpace(s, ref pos);
				if (Peek(s, pos) == ']')
				{
					pos++;
					return array;
				}
				while (true)
				{
					array.Add(ReadValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (Peek(s, pos) == ',')
					{
						pos++;
						continue;
					}
					Expect(s, ref pos, ']');
					return array;
				}
			}
			if (c == '"')
			{
				return new JSONData(ReadString(s, ref pos));
			}
			if (Word(s, ref pos, "true"))
			{
				return new JSONData("true");
			}
			if (Word(s, ref pos, "false"))
			{
				return new JSONData("false");
			}
			if (Word(s, ref pos, "null"))
			{
				return new JSONData(null);
			}
			int start = pos;
			while (pos < s.Length && "+-.0123456789eE".IndexOf(s[pos]) >= 0)
			{
				pos++;
			}
			string number = s.Substring(start, pos - start);
			double parsed;
			if (number.Length == 0 || !double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
			{
				throw new FormatException("JSON value expected");
			}
			return new JSONData(number);
		}

		static string ReadString(string s, ref int pos)
		{
			pos++;
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				if (pos >= s.Length)
				{
					throw new FormatException("unterminated JSON string");
				}
				char c = s[pos++];
				if (c == '"')
				{
					return sb.ToString();
				}
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (pos >= s.Length)
				{
					throw new FormatException("unterminated JSON string");
				}
				char e = s[pos++];
				switch (e)
				{
					case '"': sb.Append('"'); break;
					case '\\': sb.Append('\\'); break;
					case '/': sb.Append('/'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						if (pos + 4 > s.Length)
						{
							throw new FormatException("bad \\u escape");
						}
						sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
						pos += 4;
						break;
					default:
						throw new FormatException("bad escape in JSON string");
				}
			}
		}

		static bool Word(string s, ref int pos, string word)
		{
			if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
			{
				return false;
			}
			pos += word.Length;
			return true;
		}

		static char Peek(string s, int pos)
		{
			return pos < s.Length ? s[pos] : '\0';
		}

		static void Expect(string s, ref int pos, char c)
		{
			if (Peek(s, pos) != c)
			{
				throw new FormatException("'" + c + "' expected");
			}
			pos++;
		}

		static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
			{
				pos++;
			}
		}
	}
}
