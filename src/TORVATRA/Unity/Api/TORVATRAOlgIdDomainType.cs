/*
 * Two domains, where General is 0, so an unset value means General.
 */
namespace TORVATRA.Unity.Api
{
	public enum TORVATRAOlgIdDomainType
	{
		TORVATRAOlgIdDomainTypeGeneral,
		TORVATRAOlgIdDomainTypeAdult
	}
}
