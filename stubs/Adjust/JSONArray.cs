// Stands in for SimpleJSON's JSONArray: a parsed JSON array, its items in order.
using System.Collections;
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		readonly List<JSONNode> items = new List<JSONNode>();

		internal void Add(JSONNode item)
		{
			items.Add(item);
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
