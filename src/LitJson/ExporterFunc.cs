/*
 * Untyped callback that takes an object and a JsonWriter and returns nothing.
 */
namespace LitJson
{
	internal delegate void ExporterFunc(object obj, JsonWriter writer);
}
