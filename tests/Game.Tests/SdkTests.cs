/*
 * Checks two library pieces on their own. First, the CompressManager singleton must shrink a
 * highly repetitive byte array to under a third of its size and restore it byte for byte. Second,
 * a freshly initialized Client must refuse a request made without a login by sending an error down
 * its error path instead of a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalnoNor;
using TORVATRA.Unity.OlgId;
using UniRx;
using Xunit;

namespace Game.Tests
{
	public class SdkTests
	{
		[Fact]
		public void CompressManagerShrinksRepetitiveDataAndRoundTripsIt()
		{
			// The 200 records cycle through only three hero_id values, so nearly every record
			// repeats an earlier one.
			byte[] input = Encoding.ASCII.GetBytes("[" + string.Join(",", Enumerable.Range(0, 200).Select(i => "{\"hero_id\":" + (1000 + i % 3) + ",\"level\":50,\"exp\":0}")) + "]");
			CompressManager.INSTANCE.Compress(input, out byte[] packed);
			Assert.True(packed.Length < input.Length / 3, packed.Length + " of " + input.Length);
			CompressManager.INSTANCE.Decompress(packed, out byte[] unpacked);
			Assert.Equal(input, unpacked);
		}

		[Fact]
		public void SignInClientAnswersNotSignedInThroughItsErrorPath()
		{
			// as at a fresh start: a run of the start before this one initialized the client, and the
			// world's reset destroyed its plugin
			typeof(Client).GetField("initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			Client.Initialize(new Config { AppId = "app", ConsumerKey = "key", ConsumerSecret = "secret" });
			Exception error = null;
			bool answered = false;
			// CatchIgnore stores the InvalidOperationException and ends the stream without a
			// value, so answered staying false shows that no result arrived.
			Client.PostMakeRequest("http://127.0.0.1/auth_mobile/", new Dictionary<string, string>())
				.CatchIgnore((InvalidOperationException e) => error = e)
				.Subscribe(result => answered = true);
			Assert.False(answered);
			Assert.Equal("must be logged in", error.Message);
		}
	}
}
