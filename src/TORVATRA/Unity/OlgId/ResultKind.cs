/*
 * Values start at 1, so default(ResultKind) is 0, which names no member.
 */
namespace TORVATRA.Unity.OlgId
{
	internal enum ResultKind
	{
		Succeeded = 1,
		Cancelled = 2,
		Error = 3
	}
}
