/*
 * Tree of plain structs for a configuration response: a code string plus a nested result. The
 * result holds title, webview, social_api, portalapp and mente groups and a site string. Every
 * member is a public field, and every level is a struct, so copying the outer value copies every
 * nested group.
 */
namespace TORVATRA.Unity.Net
{
	public struct ConfigGetResult
	{
		public struct Result
		{
			public struct Title
			{
				public string profile;

				public string setting;

				public string invite;

				public string inquiry;

				public string support;

				public string point;

				public string rule;
			}

			/// <summary>
			/// Uses the same first six field names as Title but has no rule field.
			/// </summary>
			public struct WebView
			{
				public string profile;

				public string setting;

				public string invite;

				public string inquiry;

				public string support;

				public string point;
			}

			public struct SocialApi
			{
				public string scheme;

				public string host;

				public string endpoint;
			}

			public struct PortalApp
			{
				public string rule;
			}

			public struct Mente
			{
				/// <summary>
				/// The only int in the tree; every other leaf field is a string.
				/// </summary>
				public int flag;

				public string message;
			}

			public ConfigGetResult.Result.Title title;

			public ConfigGetResult.Result.WebView webview;

			public ConfigGetResult.Result.SocialApi social_api;

			public ConfigGetResult.Result.PortalApp portalapp;

			public ConfigGetResult.Result.Mente mente;

			public string site;
		}

		public string code;

		public ConfigGetResult.Result result;
	}
}
