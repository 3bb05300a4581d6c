// Stands in for JsonData.HasValue(key), which src/ calls on LitJson's JsonData and which the
// LitJson package (0.19.0) does not have: whether an object holds the key, by the package's
// own key lookup. In the global namespace, since some callers name LitJson.JsonData in full
// without importing LitJson.
using LitJson;

public static class JsonDataExtensions
{
	public static bool HasValue(this JsonData data, string key)
	{
		return data.ContainsKey(key);
	}
}
