/*
 * Drives missions, sub-quests and the gift mailbox through the game's own managers and windows.
 * Missions and SubQuests build the tables and managers from canned login-answer JSON, while
 * MessageBox, MissionWindow and the inline gift window rebuild the object trees those windows look
 * up by child name. Tests that talk to the server open a RaidChatTests.HttpPeer, read each request
 * with Answer (which also sends the reply) and then Pump until the reply has been applied.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Xunit;
using static TGEnums;

namespace Game.Tests
{
	// Sub-quests (TGEventManager loading their script and the server's progress, TGQuest reporting a
	// cleared step), missions and achievements (TGAchievement fed from the login answer, as TGStart
	// does) and the gift mailbox (TGPostGift filled from the get_post_all answer, drawn by
	// TGWndGiftList). HTTP goes through TGWWW to RaidChatTests.HttpPeer on 127.0.0.1.
	public class QuestMailTests
	{
		/// <summary>
		/// The trailing values become the row's Values; for StageComplete the tests treat the first
		/// as the target count, so row 20 wants 2 and row 10 wants 3.
		/// </summary>
		static TGAchievementsTable.Achievement Row(int index, Missiontypes type, AchievementType condition, params int[] values)
		{
			TGAchievementsTable.Achievement row = new TGAchievementsTable.Achievement { Index = index, Type = type, Condition = condition };
			row.Values.AddRange(values);
			return row;
		}

		// The mission table and the manager with the login answer's lists, as TGStart.OnResponseLogin hands them on.
		static TGAchievement Missions()
		{
			EngineHost.Reset();
			TGAchievementsTable table = ScriptableObject.CreateInstance<TGAchievementsTable>();
			table.m_Achievements.Add(Row(10, Missiontypes.Achievement, AchievementType.StageComplete, 3));
			table.m_Achievements.Add(Row(11, Missiontypes.Achievement, AchievementType.HeroPromote, 1));
			table.m_Achievements.Add(Row(20, Missiontypes.Daily, AchievementType.StageComplete, 2));
			table.m_Achievements.Add(Row(21, Missiontypes.Daily, AchievementType.DailyMissionClear));
			// Rows added to m_Achievements are only found by GetAchievement after this rebuild,
			// which is why the event test calls it again after adding row 30.
			table.ResetDictionary();

			TGAchievement missions = new GameObject("achievement").AddComponent<TGAchievement>();
			// Mission 11 arrives as already completed, so it starts done.
			missions.SetCompleteMissions("[{\"mission_id\":11}]");
			// Daily 20 starts at 1 of its 2, so a single stage clear reaches its target; ids 100
			// and 101 are what a later daily answer is compared against.
			missions.SetDailyMissions("[{\"id\":100,\"uid\":77,\"mission_id\":20,\"value\":1,\"complete\":0}," +
				"{\"id\":101,\"uid\":77,\"mission_id\":21,\"value\":0,\"complete\":0}]");
			return missions;
		}

		[Fact]
		public void LoginListsAndAStageClearCountTowardTheMissionsItsConditionNames()
		{
			TGAchievement missions = Missions();
			TGAchievementsTable table = TGAchievementsTable.Instance;

			Assert.True(missions.IsComplete(11));
			Assert.False(missions.IsComplete(10));
			Assert.False(TGAchievement.isClearCheck(table.GetAchievement(20)));

			// what TGWWWPacketHandler does when a stage is won
			missions.IncreaseValue(AchievementType.StageComplete, 1);

			// One StageComplete of 1 goes to every row with that condition: achievement 10 goes
			// from 0 to 1 and daily 20 from 1 to 2.
			Assert.Equal(1, missions.Achievements[10].Value);
			Assert.Equal(2, missions.DailyMissions[20].Value);
			// Mission 11 counts HeroPromote, so a stage clear leaves it untouched.
			Assert.Equal(0, missions.Achievements[11].Value);
			Assert.False(TGAchievement.isClearCheck(table.GetAchievement(10)));
			// Daily 20 has 2 of 2 and is clear; achievement 10 has 1 of 3 and is not.
			Assert.True(TGAchievement.isClearCheck(table.GetAchievement(20)));
		}

		[Fact]
		public void AnEventMissionIsClearedByItsOwnCounter()
		{
			TGAchievement missions = Missions();
			TGAchievementsTable table = TGAchievementsTable.Instance;
			// Event row 30 is added after Missions has run, and needs 2 stage clears.
			table.m_Achievements.Add(Row(30, Missiontypes.Event, AchievementType.StageComplete, 2));
			table.ResetDictionary();
			missions.SetCompleteMissions("[]");

			missions.IncreaseValue(AchievementType.StageComplete, 2);

			// One call with 2 reaches row 30's target of 2 on its own, through the event counter.
			Assert.Equal(2, missions.EventMissions[30].Value);
			Assert.True(TGAchievement.isClearCheck(table.GetAchievement(30)));
		}

		[Fact]
		public void DailyListIsKeptWhileItsIdsAreKnownAndTheDailyClearWaitsForEveryOtherDaily()
		{
			TGAchievement missions = Missions();
			TGAchievementsTable.Achievement dailyClear = TGAchievementsTable.Instance.GetAchievement(21);
			missions.IncreaseValue(AchievementType.StageComplete, 1);

			// a later login answer with a known id keeps today's progress
			missions.SetDailyMissions("[{\"id\":100,\"uid\":77,\"mission_id\":20,\"value\":0,\"complete\":0}]");
			// Id 100 is already known, so the shorter answer neither drops daily 21 nor resets
			// daily 20 to the answer's 0.
			Assert.Equal(2, missions.DailyMissions.Count);
			Assert.Equal(2, missions.DailyMissions[20].Value);

			// mission 20 is cleared but not yet claimed
			Assert.False(TGAchievement.isClearCheck(dailyClear));
			// Daily-clear 21 needs every other daily to be claimed, not just cleared; setting
			// Complete on 20 is the claim.
			missions.DailyMissions[20].Complete = true;
			Assert.True(TGAchievement.isClearCheck(dailyClear));

			// a new day's ids replace the list
			missions.SetDailyMissions("[{\"id\":200,\"uid\":77,\"mission_id\":20,\"value\":0,\"complete\":0}]");
			// Id 200 is new, so the list is rebuilt from this answer alone, with the answer's
			// value of 0.
			Assert.Single(missions.DailyMissions);
			Assert.Equal(0, missions.DailyMissions[20].Value);
		}

		// The event manager as the scene holds it, with the sub-quest script, after the login answer's
		// quest rows: 5001 at its second step (step 1 done), 5002 done, 5003 not begun.
		static TGEventManager SubQuests()
		{
			EngineHost.Reset();
			GameObject go = new GameObject("EventManager");
			// Kept inactive while its fields are filled, so the manager's startup code sees them
			// once it is activated.
			go.SetActive(false);
			TGEventManager events = go.AddComponent<TGEventManager>();
			events.MainUICamera = new GameObject("UICamera").AddComponent<UICamera>();
			events.QuestMarkerPrefab = new GameObject("marker");
			// Each QuestIndex line opens a quest and the Element lines after it are its steps,
			// numbered by Progress; 5001 has steps 0, 1 and 2, so its last step is 2.
			events.QuestAssets.Add(new TGEventManager.EventAsset
			{
				questType = TGQuest.QuestType.SubQuest,
				TextAsset = new TextAsset(
					"QuestIndex,5001,Name,SQ_A,TownIndex,7\n" +
					"Element,Condition,Progress,0,Type,StageEnd,StageIndex,101\n" +
					"Element,Condition,Progress,1,Type,StageEnd,StageIndex,102\n" +
					"Element,Condition,Progress,2,Type,StageEnd,StageIndex,105\n" +
					"QuestIndex,5002,Name,SQ_B,TownIndex,7\n" +
					"Element,Condition,Progress,0,Type,StageEnd,StageIndex,103\n" +
					"QuestIndex,5003,Name,SQ_C,TownIndex,8\n" +
					"Element,Condition,Progress,0,Type,StageEnd,StageIndex,104\n"),
			});
			go.SetActive(true);
			// One frame lets the activated manager load the script before the server rows arrive.
			EngineHost.Frame(0.02f);

			// The server rows: 5001 reports progress 1 and 5002 reports complete; 5003 has no row,
			// so it stays not begun.
			events.StartCoroutine(events.DecryptQuestInfos("[{\"questindex\":5001,\"progress\":1,\"complete\":0}," +
				"{\"questindex\":5002,\"progress\":0,\"complete\":1}]"));
			EngineHost.Frame(0.02f);
			return events;
		}

		[Fact]
		public void SubQuestsLoadFromTheirScriptAndTakeTheServersProgressForTheTownCount()
		{
			TGEventManager events = SubQuests();

			// Town 7 holds 5001 and 5002; 5003 belongs to town 8.
			Assert.Equal(2, events.SubQuestsTownKey[7].Count);
			TGQuest first = events.GetSubQuest(5001);
			Assert.Equal(2, first.GetLastProgress());
			Assert.Equal(TGQuest.QuestState.Processs, first.State);
			// step 1 is done on the server, so the quest waits on step 2's condition
			Assert.Equal(1, first.ServerProgress);
			Assert.Equal(2, first.CurProgress);
			Assert.True(events.GetSubQuest(5002).IsFinished());
			Assert.Equal(TGQuest.QuestState.None, events.GetSubQuest(5003).State);
			// One of town 7's two quests (5002) is finished, giving "1/2".
			Assert.Equal("1/2", events.GetTownQuestCount(7));
		}

		[Fact]
		public void ClearingTheStageAQuestWaitsForReportsItsStepAndFinishesIt()
		{
			TGEventManager events = SubQuests();
			TGQuest quest = events.GetSubQuest(5001);
			using (RaidChatTests.HttpPeer server = new RaidChatTests.HttpPeer())
			{
				RaidChatTests.Http(server);

				// another stage's clear does not move it
				events.StartCoroutine(events.PropagateConditionChanged(TGEventConditionStageEnd.Create(104)));
				EngineHost.Frame(0.02f);
				Assert.Equal(TGQuest.QuestResponseEnum.NOT_YET, quest.QuestResponse);

				events.StartCoroutine(events.PropagateConditionChanged(TGEventConditionStageEnd.Create(105)));
				// Answer hands back the request the game sent and replies to it; stage 105 is step
				// 2, so progress 2 goes up.
				JsonData update = server.Answer("{\"ret\":true}");
				Assert.Equal("quest_update", (string)update["cmd"]);
				Assert.Equal(5001, (int)update["questid"]);
				Assert.Equal(2, (int)update["progress"]);
				// Step 2 was 5001's last step, so a quest_end request follows the update.
				JsonData end = server.Answer("{\"ret\":true}");
				Assert.Equal("quest_end", (string)end["cmd"]);
				// Pump keeps frames running until the quest_end reply has been applied, and only
				// then does the town count become "2/2".
				RaidChatTests.Pump(() => quest.IsFinished());
				Assert.Equal("2/2", events.GetTownQuestCount(7));
			}
		}

		static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			// Children are parented by transform because the windows look them up by name under
			// their root.
			go.transform.parent = parent.transform;
			return go;
		}

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			return Child(parent, name).AddComponent<T>();
		}

		// The common message box, as the scene holds it.
		static TGUIMsg MessageBox()
		{
			GameObject go = new GameObject("UIMsg");
			go.SetActive(false);
			// The box is built while inactive so its startup code finds every root in place.
			TGUIMsg msg = go.AddComponent<TGUIMsg>();
			msg.MsgRoot = Child(go, "MsgRoot");
			msg.MsgBoxRoot = Child(msg.MsgRoot, "MsgBoxRoot");
			msg.LabelMsg = Child<UILabel>(msg.MsgRoot, "LabelMsg");
			Child<UILabel>(msg.MsgRoot, "lbl_text (4)");
			foreach (string root in new[] { "OkRoot", "OkCancelRoot", "YesNoRoot", "AlterRoot", "HeroExceed", "OtherExceed", "MoneyView" })
				typeof(TGUIMsg).GetField(root).SetValue(msg, Child(msg.MsgRoot, root));
			// The box starts hidden; the test later checks that OnReceiveAll shows YesNoRoot.
			msg.MsgRoot.SetActive(false);
			go.SetActive(true);
			return msg;
		}

		// The mission window as its prefab holds it: four tab pages with their lists and the slot template.
		static TGWndAchievements MissionWindow()
		{
			GameObject wnd = new GameObject("UIWnd_Achievements");
			wnd.SetActive(false);
			TGWndAchievements window = wnd.AddComponent<TGWndAchievements>();
			Child(wnd, "root");
			Child<UILabel>(wnd, "lbl_noti");
			GameObject slot = Child(wnd, "DefaultSlot");
			slot.AddComponent<UIButton>();
			Child<UITexture>(slot, "TexIcon");
			Child<UISprite>(slot, "spr_ProgressImg");
			foreach (string label in new[] { "lbl_Name", "lbl_Desc", "lbl_ProgressText", "lbl_Count" })
				Child<UILabel>(slot, label);
			GameObject clear = Child(slot, "ClearMark");
			Child<UISprite>(clear, "sprClearImg");
			Child<UISprite>(clear, "sprClearBg");
			string[] pages = { "Daily", "Weekly", "Achievement", "Event" };
			foreach (string page in pages)
			{
				// Each page follows the path Wnd<page>/grp_ScrollList/list, and its view goes into
				// the field m_ListView<page>.
				GameObject list = Child(Child(wnd, "Wnd" + page), "grp_ScrollList");
				TGListView view = Child<TGListView>(list, "list");
				view.m_scItemList = list.AddComponent<UIScrollView>();
				typeof(TGWndAchievements).GetField("m_ListView" + page).SetValue(window, view);
			}
			// Tabs are named Tab_01 to Tab_04, one for each page.
			for (int i = 1; i <= pages.Length; i++)
			{
				GameObject tab = Child(wnd, "Tab_0" + i);
				Child<UISprite>(tab, "ItemBox_Tab");
				Child<UIButton>(tab, "Btn_Tab_01");
			}
			wnd.SetActive(true);
			return window;
		}

		[Fact]
		public void ReceiveAllClaimsOnlyTheClearedUnclaimedDailiesAfterTheYesAndMarksThemClaimed()
		{
			TGAchievement missions = Missions();
			missions.IncreaseValue(AchievementType.StageComplete, 1);
			// After the stage clear only daily 20 is cleared and unclaimed, so one daily is
			// claimable; achievement 10 is at 1 of 3 and 11 is already claimed.
			missions.DailyCnt = 1;
			TGAchievementsTable.Achievement dailyClear = TGAchievementsTable.Instance.GetAchievement(21);
			TGUIMsg box = MessageBox();
			TGWndAchievements window = MissionWindow();
			using (RaidChatTests.HttpPeer server = new RaidChatTests.HttpPeer())
			{
				RaidChatTests.Http(server);
				window.OnReceiveAll();
				Assert.True(box.YesNoRoot.activeSelf);
				// Nothing is sent until the yes, which is what produces the claim request below.
				box.OnYes();

				JsonData claim = server.Answer("{\"ret\":true}");
				Assert.Equal("mission_complete_all", (string)claim["cmd"]);
				// No achievement qualifies, so missionids is empty and only daily 20 is claimed.
				Assert.Equal(0, claim["missionids"].Count);
				Assert.Equal(1, claim["daily_missionids"].Count);
				Assert.Equal(20, (int)claim["daily_missionids"][0]);
				RaidChatTests.Pump(() => missions.DailyMissions[20].Complete);
				// The claim reply marks daily 20 claimed and brings the claimable-daily count back
				// to 0.
				Assert.Equal(0, missions.DailyCnt);
				// with every other daily claimed, the daily-clear mission is now clear
				Assert.True(TGAchievement.isClearCheck(dailyClear));
			}
		}

		static string Post(long id, int type, string registTime)
		{
			// Only the id, the mail type and regist_time vary; every post is for uid 77 with value
			// 501 and quantity 2.
			return "{\"title\":\"T" + id + "\",\"post_id\":" + id + ",\"uid\":77,\"sender_id\":0,\"sender_nick\":\"GM\",\"type\":" + type +
				",\"value\":501,\"quantity\":2,\"message\":\"m\",\"isread\":0,\"isnew\":1,\"isdel\":0,\"regist_time\":\"" + registTime +
				"\",\"expire_time\":\"2026-12-31 00:00:00\"}";
		}

		[Fact]
		public void MailboxAnswerFillsThePostsAndTheGiftWindowListsThemNewestFirst()
		{
			EngineHost.Reset();
			TGPostGift gifts = new GameObject("post").AddComponent<TGPostGift>();
			// Post 9 is there beforehand to show that a refused answer leaves the mailbox as it
			// was.
			gifts.PostList.Add(9, new TGPostGift.Post { PostID = 9 });

			// the gift window as its prefab holds it
			GameObject wnd = new GameObject("UIWnd_GiftList");
			wnd.SetActive(false);
			Child(wnd, "root");
			Child(wnd, "UIWiz_GiftList_Slot");
			Child(wnd, "grp_Gift_List").AddComponent<UIScrollView>();
			Child(wnd, "ArrowRootLeftUp");
			Child(wnd, "ArrowRootRightDown");
			Child(wnd, "lbl_Empty").AddComponent<UILabel>();
			UILabel count = Child(Child(wnd, "grp_Count_Num"), "lbl").AddComponent<UILabel>();
			Child(Child(wnd, "POPUP_Record"), "Btn_Close").AddComponent<UIButton>();
			Child(wnd, "btn_ReceiveAll").AddComponent<UIButton>();
			Child(wnd, "btn_RecordOpen").AddComponent<UIButton>();
			TGWndGiftList list = wnd.AddComponent<TGWndGiftList>();
			list.m_ListView = Child(wnd, "list").AddComponent<TGListView>();
			wnd.SetActive(true);

			JsonData refused = JsonMapper.ToObject("{\"ret\":false}");
			// With ret false the answer is ignored and post 9 stays.
			gifts.OnRecvGetPostAll(true, refused);
			Assert.True(gifts.PostList.ContainsKey(9));

			JsonData answer = JsonMapper.ToObject("{\"ret\":true}");
			// The posts list goes in as a JSON string holding the array.
			answer["posts"] = "[" + Post(1, (int)MailType.Item, "2026-12-01 10:00:00") + "," + Post(2, (int)MailType.Gold, "2026-12-03 10:00:00") + "," +
				Post(3, (int)MailType.Hero, "2026-12-02 10:00:00") + "]";
			gifts.OnRecvGetPostAll(true, answer);

			// A successful answer rebuilds the mailbox in the answer's order, so post 9 is gone.
			Assert.Equal(new long[] { 1, 2, 3 }, new List<long>(gifts.PostList.Keys));
			Assert.Equal(77L, gifts.PostList[1].UserID);
			Assert.Equal(2, gifts.PostList[1].Quantity);

			list.Initialize();
			// Sorted by regist_time, latest first: post 2 is the latest, then 3, then 1; the count
			// label shows all three.
			Assert.Equal(new long[] { 2, 3, 1 }, list.SlotList.ConvertAll(p => p.PostID));
			Assert.Equal("3", count.text);
			Assert.True(TGUtil.GetChild(wnd.transform, "btn_ReceiveAll").activeSelf);
			Assert.False(TGUtil.GetChild(wnd.transform, "lbl_Empty").activeSelf);

			// reading a mail: the server's yes takes it out of the mailbox and the list
			using (RaidChatTests.HttpPeer server = new RaidChatTests.HttpPeer())
			{
				RaidChatTests.Http(server);
				// ReadPost sends read_post with the id in postids; the slot stays until the reply
				// arrives.
				list.ReadPost(3);
				JsonData request = server.Answer("{\"ret\":true}");
				Assert.Equal("read_post", (string)request["cmd"]);
				Assert.Equal(3L, (long)request["postids"][0]);
				RaidChatTests.Pump(() => !gifts.PostList.ContainsKey(3));
				// Removing post 3 leaves the other two in their newest-first order.
				Assert.Equal(new long[] { 2, 1 }, list.SlotList.ConvertAll(p => p.PostID));
				Assert.False(gifts.PostList.ContainsKey(3));
			}
		}
	}
}
