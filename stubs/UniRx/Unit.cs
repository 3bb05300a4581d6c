// Stands in for UniRx's Unit: the value of an observable that only tells that something
// happened (src/UniRx's interfaces and Observable.Start name it).
namespace UniRx
{
	public struct Unit
	{
	}
}
