/*
 * FullScreen is 0 and Dialog is 1, so the zero default is FullScreen.
 */
namespace TORVATRA.Unity.Api
{
	public enum TORVATRAOpenAuthAuthorizationViewType
	{
		TORVATRAOpenAuthAuthorizationViewTypeFullScreen,
		TORVATRAOpenAuthAuthorizationViewTypeDialog
	}
}
