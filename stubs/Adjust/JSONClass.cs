// Stands in for SimpleJSON's JSONClass: a parsed JSON object, its members by key in the
// order they were read.
using System.Collections;
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		readonly List<KeyValuePair<string, JSONNode>> members = new List<KeyValuePair<string, JSONNode>>();

		public override JSONNode this[string key]
		{
			get
			{
				foreach (KeyValuePair<string, JSONNode> pair in members)
				{
					if (pair.Key == key)
					{
						return pair.Value;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// A key read twice keeps its last value, in the place it was first read.
		/// </summary>
		internal void Add(string key, JSONNode value)
		{
			for (int i = 0; i < members.Count; i++)
			{
				if (members[i].Key == key)
				{
					members[i] = new KeyValuePair<string, JSONNode>(key, value);
					return;
				}
			}
			members.Add(new KeyValuePair<string, JSONNode>(key, value));
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			return members.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
