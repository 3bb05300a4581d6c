// Stands in for the sign-in SDK's TORVATRA.Unity.OlgId.LogoutResult, what
// src/TORVATRA/Unity/OlgId/Client.cs hands back for a logout: it carries nothing.
namespace TORVATRA.Unity.OlgId
{
	public struct LogoutResult
	{
	}
}
