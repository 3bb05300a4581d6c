/*
 * Untyped conversion callback that maps one input object to a result object.
 */
namespace LitJson
{
	internal delegate object ImporterFunc(object input);
}
