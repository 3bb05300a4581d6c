// Stands in for SimpleJSON's JSONNode, the parsed JSON value that the Adjust SDK
// (src/com/adjust/sdk) reads its answers with: a member by key (null when absent), the
// node as an object, and a plain value's text.
namespace com.adjust.sdk
{
	public abstract class JSONNode
	{
		public virtual JSONNode this[string key]
		{
			get { return null; }
		}

		public JSONClass AsObject
		{
			get { return this as JSONClass; }
		}

		/// <summary>
		/// The text of a string, number or boolean; null for JSON null, objects and arrays.
		/// </summary>
		public virtual string Value
		{
			get { return null; }
		}
	}
}
