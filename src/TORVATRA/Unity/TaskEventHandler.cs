/*
 * Event-style signature that takes a sender object and TaskEventArgs and returns nothing.
 */
namespace TORVATRA.Unity
{
	public delegate void TaskEventHandler(object sender, TaskEventArgs eventArgs);
}
