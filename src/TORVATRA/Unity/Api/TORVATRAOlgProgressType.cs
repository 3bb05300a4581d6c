/*
 * Four progress stages numbered 0 to 3, with None as the zero default.
 */
namespace TORVATRA.Unity.Api
{
	public enum TORVATRAOlgProgressType
	{
		TORVATRAOlgIdProgressTypeNone,
		TORVATRAOlgIdProgressTypeCheckProfile,
		TORVATRAOlgIdProgressTypeRegisterProfile,
		TORVATRAOlgIdProgressTypeCheckValidity
	}
}
