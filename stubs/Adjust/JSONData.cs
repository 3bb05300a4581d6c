// Stands in for SimpleJSON's JSONData: a parsed plain JSON value (string, number, boolean or
// null), kept as its text; JSON null has no text.
namespace com.adjust.sdk
{
	public class JSONData : JSONNode
	{
		readonly string value;

		internal JSONData(string value)
		{
			this.value = value;
		}

		public override string Value
		{
			get { return value; }
		}
	}
}
