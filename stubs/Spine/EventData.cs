// Stands in for the Spine runtime's Spine.EventData: what an animation event is, by name.
namespace Spine
{
	public class EventData
	{
		public string name;
	}
}
