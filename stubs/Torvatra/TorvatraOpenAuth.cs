// Stands in for the sign-in SDK's TORVATRA.Unity.Api.TorvatraOpenAuth, the OpenAuth API object
// that src/TORVATRA/Unity/Torvatra.cs creates when the SDK wakes. src/ calls no member of it.
namespace TORVATRA.Unity.Api
{
	public class TorvatraOpenAuth
	{
	}
}
