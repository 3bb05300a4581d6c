// Stands in for com.adjust.sdk.AdjustUtils, the Adjust SDK's helpers that
// src/com/adjust/sdk reads the SDK's JSON answers with: the answers' key names, a string
// value by key, a JSON object copied into a dictionary, and that dictionary written back as
// compact JSON by the LitJson package.
using System.Collections.Generic;
using LitJson;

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
			return value == null ? null : Text(value.Data);
		}

		/// <summary>
		/// Objects become nested dictionaries, arrays lists, and every other value its text.
		/// </summary>
		public static void WriteJsonResponseDictionary(JSONNode jsonObject, Dictionary<string, object> output)
		{
			foreach (string key in jsonObject.Data.Keys)
			{
				output[key] = ToObject(jsonObject.Data[key]);
			}
		}

		public static string GetJsonResponseCompact(Dictionary<string, object> dictionary)
		{
			return dictionary == null ? string.Empty : JsonMapper.ToJson(dictionary);
		}

		static object ToObject(JsonData data)
		{
			if (data == null)
			{
				return null;
			}
			if (data.IsObject)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				WriteJsonResponseDictionary(new JSONNode(data), dictionary);
				return dictionary;
			}
			if (data.IsArray)
			{
				List<object> list = new List<object>();
				for (int i = 0; i < data.Count; i++)
				{
					list.Add(ToObject(data[i]));
				}
				return list;
			}
			return Text(data);
		}

		/// <summary>
		/// A string as it is; a number or boolean as its JSON text.
		/// </summary>
		static string Text(JsonData data)
		{
			return data.IsString ? (string)data : data.ToJson();
		}
	}
}
