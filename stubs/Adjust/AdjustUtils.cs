// Stands in for com.adjust.sdk.AdjustUtils, the Adjust SDK's helpers that
// src/com/adjust/sdk reads the SDK's JSON answers with: the answers' key names, a string
// value by key, a JSON object copied into a dictionary, and that dictionary written back as
// compact JSON.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace com.adjust.sdk
{
	public static class AdjustUtils
	{
		public static string KeyAdid = "adid";
		public static string KeyMessage = "message";
		public static string KeyTimestamp = "timestamp";
		public static string KeyEventToken = "eventToken";
		public static string KeyWillRetry = "willRetry";
		public static string KeyJsonResponse = "jsonResponse";

		/// <summary>
		/// Null when the key is absent or holds JSON null.
		/// </summary>
		public static string GetJsonString(JSONNode node, string key)
		{
			JSONNode value = node[key];
			return value == null ? null : value.Value;
		}

		/// <summary>
		/// Objects become nested dictionaries, arrays lists, and every other value its text.
		/// </summary>
		public static void WriteJsonResponseDictionary(JSONClass jsonObject, Dictionary<string, object> output)
		{
			foreach (KeyValuePair<string, JSONNode> pair in jsonObject)
			{
				output[pair.Key] = ToObject(pair.Value);
			}
		}

		public static string GetJsonResponseCompact(Dictionary<string, object> dictionary)
		{
			if (dictionary == null)
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder();
			Write(sb, dictionary);
			return sb.ToString();
		}

		static object ToObject(JSONNode node)
		{
			JSONClass obj = node.AsObject;
			if (obj != null)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				WriteJsonResponseDictionary(obj, dictionary);
				return dictionary;
			}
			JSONArray array = node as JSONArray;
			if (array != null)
			{
				List<object> list = new List<object>();
				foreach (JSONNode item in array)
				{
					list.Add(ToObject(item));
				}
				return list;
			}
			return node.Value;
		}

		static void Write(StringBuilder sb, object value)
		{
			Dictionary<string, object> dictionary = value as Dictionary<string, object>;
			List<object> list = value as List<object>;
			if (dictionary != null)
			{
				sb.Append('{');
				bool first = true;
				foreach (KeyValuePair<string, object> pair in dictionary)
				{
					if (!first)
					{
						sb.Append(',');
					}
					first = false;
					WriteString(sb, pair.Key);
					sb.Append(':');
					Write(sb, pair.Value);
				}
				sb.Append('}');
			}
			else if (list != null)
			{
				sb.Append('[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0)
					{
						sb.Append(',');
					}
					Write(sb, list[i]);
				}
				sb.Append(']');
			}
			else if (value == null)
			{
				sb.Append("null");
			}
			else
			{
				WriteString(sb, value.ToString());
			}
		}

		static void WriteString(StringBuilder sb, string text)
		{
			sb.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						}
						else
						{
							sb.Append(c);
						}
						break;
				}
			}
			sb.Append('"');
		}
	}
}
