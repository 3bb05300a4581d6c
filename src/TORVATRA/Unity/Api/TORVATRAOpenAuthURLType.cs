/*
 * Three URL targets where Production is 0, so an unset value selects Production.
 */
namespace TORVATRA.Unity.Api
{
	public enum TORVATRAOpenAuthURLType
	{
		TORVATRAOpenAuthURLTypeProduction,
		TORVATRAOpenAuthURLTypeStaging,
		TORVATRAOpenAuthURLTypeDevelop
	}
}
