// Stands in for SimpleJSON's JSON.Parse and JSONNode, with which the Adjust SDK
// (src/com/adjust/sdk) reads its answers: the LitJson package parses. Text that is not a JSON
// object or array (or is empty) gives null.
using LitJson;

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
			JsonData data;
			try
			{
				data = JsonMapper.ToObject(text);
			}
			catch (JsonException)
			{
				return null;
			}
			return data.GetJsonType() == JsonType.None ? null : new JSONNode(data);
		}
	}

	/// <summary>
	/// A parsed JSON value: a member by key (null when absent, JSON null or not an object), and
	/// the node itself when it is an object.
	/// </summary>
	public class JSONNode
	{
		internal readonly JsonData Data;

		internal JSONNode(JsonData data)
		{
			Data = data;
		}

		public JSONNode this[string key]
		{
			get
			{
				JsonData value = Data.IsObject && Data.ContainsKey(key) ? Data[key] : null;
				return value == null ? null : new JSONNode(value);
			}
		}

		public JSONNode AsObject
		{
			get { return Data.IsObject ? this : null; }
		}
	}
}
