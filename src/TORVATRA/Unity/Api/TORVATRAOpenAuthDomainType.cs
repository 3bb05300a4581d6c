/*
 * Same two domains as the OlgId domain enum, General at 0 and Adult at 1.
 */
namespace TORVATRA.Unity.Api
{
	public enum TORVATRAOpenAuthDomainType
	{
		TORVATRAOpenAuthDomainTypeGeneral,
		TORVATRAOpenAuthDomainTypeAdult
	}
}
