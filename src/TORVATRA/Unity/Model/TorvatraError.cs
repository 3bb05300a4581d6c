/*
 * Serializable error with user and system description strings, both null by default.
 */
using System;
namespace TORVATRA.Unity.Model
{
	[Serializable]
	public class TorvatraError
	{
		public string errorUserDescription = null;
		public string errorSystemDescription = null;
	}
}
