// Stands in for the game server's command handlers: it answers each command the client sends with
// a plain success built from the request and the account it stores, in the fields the client's
// handlers read (empty lists and zeros where nothing is stored); the billing check answers unpaid
// and the platform sign-in is refused, through the error answer the client reads. Accounts are kept in a file in the
// data folder, beside the player's saved preferences, so a later run finds them again.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace GameServer
{
	public class Commands
	{
		class Account
		{
			public long uid;
			public string exposeid;
			public string authkey;
			public int platform = (int)TGEnums.TGAccoutPlatform.GUEST;
			public string nick = string.Empty;
			public string session_key = string.Empty;
		}

		readonly string accountsFile;
		readonly List<Account> accounts = new List<Account>();
		readonly TGAES aes = new TGAES();
		readonly Random random = new Random();

		public int ChatPort;

		public Commands(string InDataFolder)
		{
			accountsFile = Path.Combine(InDataFolder, "server_accounts.json");
			if (File.Exists(accountsFile))
				accounts.AddRange(JsonMapper.ToObject<List<Account>>(File.ReadAllText(accountsFile)));
		}

		// The login server takes plain JSON.
		public string AnswerLogin(string InBody)
		{
			JsonData req = JsonMapper.ToObject(InBody);
			string cmd = (string)req["cmd"];
			JsonData ans = Answer(cmd, true);
			if (cmd == "check_server")
				ans["server_info"] = new JsonData { ["is_maintenance"] = 0 }.ToJson();
			else
				ans["ret"] = false;
			Console.WriteLine("[server] " + cmd + " answered: ret " + (bool)ans["ret"]);
			return ans.ToJson();
		}

		// The game server takes and gives the payload through the client's own TGAES.
		public string AnswerGame(string InBody)
		{
			JsonData req = JsonMapper.ToObject(aes.Decrypt(InBody));
			string cmd = (string)req["cmd"];
			JsonData ans;
			lock (accounts)
				ans = Handle(cmd, req);
			ans["servertime"] = Time(DateTime.UtcNow);
			Console.WriteLine("[server] " + cmd + " answered: ret " + (bool)ans["ret"] + (ans.ContainsKey("error_string") ? ", " + (string)ans["error_string"] : ""));
			return aes.Encrypt(ans.ToJson());
		}

		JsonData Handle(string cmd, JsonData req)
		{
			if (cmd == "create_guest_account")
			{
				Account account = new Account();
				account.uid = 1000 + accounts.Count + 1;
				account.exposeid = RandomText("ABCDEFGHJKLMNPQRSTUVWXYZ", 2) + RandomText("abcdefghjkmnpqrstuvwxyz23456789", 8);
				account.authkey = RandomText("0123456789abcdef", 16);
				accounts.Add(account);
				Save();
				return AccountAnswer(cmd, account, 0);
			}
			if (cmd == "validate_account")
			{
				Account account = accounts.Find(a => a.exposeid == (string)req["userid"] && a.authkey == (string)req["authkey"]);
				if (account == null)
					return Error(cmd, "UIMsgAccountNotExist");
				return AccountAnswer(cmd, account, 1);
			}
			// no platform sign-in service stands behind this server: its accounts are never found
			if (cmd.EndsWith("_torvatra_account"))
				return Error(cmd, "UIMsgAccountNotExist");

			Account user = accounts.Find(a => a.uid == (long)req["uid"]);
			if (user == null || user.session_key != (string)req["session_key"])
				return Error(cmd, "UIMsgAuthFail");

			if (cmd == "login")
				return Login(cmd, user);
			if (cmd == "create_user")
			{
				string nick = (string)req["nick"];
				if (accounts.Exists(a => a != user && a.nick == nick))
					return Error(cmd, "UIMsgDupNick");
				user.nick = nick;
				Save();
				return Answer(cmd, true);
			}
			// no store stands behind this server: a receipt never checks out, so nothing is paid
			if (cmd == "check_and_inapp_billing")
				return Error(cmd, "UIMsgInvalidArgument");
			JsonData ans = Answer(cmd, true);
			if (cmd == "get_event_dungeons")
				ans["eventdungeon"] = "[]";
			else if (cmd == "enter_channel")
				ans["target_channel"] = (int)req["channel_id"];
			return ans;
		}

		JsonData AccountAnswer(string cmd, Account account, int iscreated)
		{
			account.session_key = RandomText("0123456789abcdef", 32);
			Save();
			JsonData ans = Answer(cmd, true);
			ans["session_key"] = account.session_key;
			// nested records travel as JSON text inside a string field
			ans["account_data"] = new JsonData
			{
				["iscreated"] = iscreated,
				["platform"] = account.platform,
				["exposeid"] = account.exposeid,
				["authkey"] = account.authkey,
				["uid"] = account.uid,
			}.ToJson();
			return ans;
		}

		// What TGStart.ParseLoginData reads; a new account owns the default formation and nothing else.
		JsonData Login(string cmd, Account user)
		{
			string now = Time(DateTime.UtcNow);
			JsonData userinfo = new JsonData
			{
				["uid"] = user.uid,
				["nick"] = user.nick,
				["apoint"] = 0,
				["bpoint"] = 0,
				["apoint_update_time"] = now,
				["bpoint_update_time"] = now,
				["exp"] = 0,
				["gold"] = 0,
				["godstone"] = 0,
				["supergodstone"] = 0,
				["and_supergodstone"] = 0,
				["channel_info"] = 1,
			};
			JsonData location = new JsonData();
			foreach (string key in new[] { "field_index", "field_location", "rotation", "isdungeon", "dungeon_location", "istown", "town_location" })
				location[key] = 0;
			JsonData digest = new JsonData();
			foreach (string key in new[] { "tutorial_gacha", "tutorial_item_gacha", "hero_upgrade", "hero_promote", "hero4_count", "hero5_count",
				"party_upper_3", "party_upper_4", "party_upper_5", "hero_super_god_stone_gacha", "hero_god_stone_gacha", "item2_count", "item3_count",
				"item4_count", "item5_count", "item_super_god_stone_gacha", "item_god_stone_gacha", "item_upgrade_count", "hero_limit", "equip_limit", "mat_limit" })
				digest[key] = 0;

			JsonData formation = new JsonData { ["formation_id"] = 1L, ["formation_index"] = 1, ["exp"] = 0 };
			JsonData party = new JsonData { ["current_party"] = 1, ["current_raid_party"] = 1 };
			for (int p = 1; p <= 5; p++)
			{
				party["party" + p + "_formation"] = 1L;
				party["party" + p + "_leader"] = 0;
				for (int m = 0; m < 5; m++)
					party["party" + p + "_" + m] = 0L;
			}

			JsonData ans = Answer(cmd, true);
			ans["userinfo"] = userinfo.ToJson();
			ans["userlocation"] = location.ToJson();
			ans["user_digest_info"] = digest.ToJson();
			foreach (string key in new[] { "item", "equipitem", "heros", "boost", "dungeon_reward", "login_reward_table", "login_reward",
				"mission", "dailymission", "weeklymission", "stages" })
				ans[key] = "[]";
			ans["formation"] = "[" + formation.ToJson() + "]";
			ans["party"] = party.ToJson();
			if (ChatPort != 0)
				ans["channels"] = "[" + new JsonData
				{
					["channel_id"] = 1,
					["channel_capacity"] = 100,
					["channel_weight"] = 0,
					["channel_addr"] = "127.0.0.1",
					["channel_port"] = ChatPort,
				}.ToJson() + "]";
			return ans;
		}

		static JsonData Answer(string cmd, bool ret)
		{
			return new JsonData { ["ret"] = ret, ["cmd"] = cmd };
		}

		static JsonData Error(string cmd, string error)
		{
			JsonData ans = Answer(cmd, false);
			ans["error_string"] = error;
			return ans;
		}

		static string Time(DateTime time)
		{
			return time.ToString("yyyy-MM-dd HH:mm:ss");
		}

		string RandomText(string alphabet, int length)
		{
			char[] text = new char[length];
			for (int i = 0; i < length; i++)
				text[i] = alphabet[random.Next(alphabet.Length)];
			return new string(text);
		}

		void Save()
		{
			File.WriteAllText(accountsFile, JsonMapper.ToJson(accounts));
		}
	}
}
