// Stands in for the Spine runtime's Spine.Event: one occurrence of a named event in an
// animation. Its string form is the event's name (src/ compares e.ToString() with names).
namespace Spine
{
	public class Event
	{
		public EventData Data;

		public override string ToString()
		{
			return Data.name;
		}
	}
}
