/*
 * Service is 0 and Sandbox is 1, so an unset value selects Service.
 */
namespace TORVATRA.Unity.Api
{
	public enum TORVATRAOlgIdModeType
	{
		TORVATRAOlgIdModeTypeService,
		TORVATRAOlgIdModeTypeSandbox
	}
}
