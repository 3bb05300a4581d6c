/*
 * Generic form of the exporter callback that takes a T instead of an object.
 */
namespace LitJson
{
	public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
}
