/*
 * Serializable pair of session identifier strings, both null until set.
 */
using System;
namespace TORVATRA.Unity.Model
{
	[Serializable]
	public class SessionInfo
	{
		public string uniqueId = null;
		public string secureId = null;
	}
}
