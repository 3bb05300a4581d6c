using System;
using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Runs the start (stubs/Player) against the server stand-in on 127.0.0.1: splash, update check,
	// title, guest account and login. Needs a ProjectReference to stubs/Player.
	public class StartTests
	{
		static JsonData RunAndReadAccounts(string data)
		{
			Player.Program.Run(new Player.Options { DataFolder = data, Frames = 4000, Seconds = 90 });
			return JsonMapper.ToObject(File.ReadAllText(Path.Combine(data, "server_accounts.json")));
		}

		[Fact]
		public void GuestAccountIsCreatedAndLoggedInThenFoundAgainOnTheSecondRun()
		{
			string data = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));

			JsonData accounts = RunAndReadAccounts(data);
			Assert.Equal(1, accounts.Count);
			Assert.Equal((string)accounts[0]["exposeid"], PlayerPrefs.GetString("UserID"));
			Assert.Equal((long)accounts[0]["uid"], TGMasterInfos.Instance.UserUID);
			// the login answer was read: the new account's one formation
			Assert.True(TGFormation.Instance.HasFormation(1));

			accounts = RunAndReadAccounts(data);
			Assert.Equal(1, accounts.Count);
			Assert.Equal((string)accounts[0]["session_key"], TGMasterInfos.Instance.SessionKey);
			Assert.True(TGFormation.Instance.HasFormation(1));
		}
	}
}
