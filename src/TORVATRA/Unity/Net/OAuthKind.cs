/*
 * Three OAuth modes, where None is 0 and so is the value when unset.
 */
namespace TORVATRA.Unity.Net
{
	public enum OAuthKind
	{
		None,
		TwoLegged,
		ThreeLegged
	}
}
