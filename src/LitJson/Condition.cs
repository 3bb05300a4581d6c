/*
 * Five internal states, numbered 0 to 4 in the order they are declared.
 */
namespace LitJson
{
	internal enum Condition
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}
}
