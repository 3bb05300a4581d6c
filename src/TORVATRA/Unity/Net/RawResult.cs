/*
 * Status code with a byte-array body, where Body is null when unset.
 */
namespace TORVATRA.Unity.Net
{
	public struct RawResult
	{
		public int StatusCode;

		public byte[] Body;
	}
}
