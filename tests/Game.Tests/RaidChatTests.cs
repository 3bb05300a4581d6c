/*
 * Tests that drive the client's community and relay sockets and its HTTP requests against small
 * in-process servers on 127.0.0.1. Peer accepts one TCP connection and reads and writes the
 * client's framed packets. HttpPeer answers each HTTP request with a TGAES-encrypted reply. Both
 * wait through Pump, which advances EngineHost frames so the client's main-thread code runs while
 * the test waits. Add and Member reach Game's internal types by name and reflection. In each
 * socket exchange the test must Receive the client's request before it Sends an answer, because
 * the stream only exists once Receive has accepted the connection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RalnoNor;
using UnityEngine;
using Xunit;
using static TGEnums;

namespace Game.Tests
{
	// Raid rooms, relay, invites, chat and friends: the community and relay sockets (TGTCPCommunity,
	// TGTCPRelay on TGTCPBase and RalnoNor's TCPClientSocket) against a small server on 127.0.0.1 that
	// speaks the client's own framing through C2SPacketCoder, TGRaidManager and the chat window on
	// them, and TGUserManager's follow requests through TGWWW against an HTTP listener on 127.0.0.1.
	public class RaidChatTests
	{
		// The far end of one TCP connection: reads and writes 18-byte C2SPacketHeader + body frames.
		sealed class Peer : IDisposable
		{
			/// <summary>
			/// Port 0 makes the OS choose a free port, and Port reads the chosen port back once the
			/// listener has started.
			/// </summary>
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			/// <summary>
			/// Both stay null until the first Receive accepts the connection, so Send and
			/// ClosedForGood need at least one Receive before them.
			/// </summary>
			TcpClient client;
			NetworkStream stream;

			public Peer()
			{
				// Started in the constructor so Port is valid and the client's connect waits in
				// the listener's queue until Receive accepts it.
				listener.Start();
			}

			public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

			// Runs frames (the client's main thread) until a whole frame has arrived, then decodes it.
			public object Receive(out int code)
			{
				// The accept happens inside the pump condition because the client only connects
				// while frames run.
				Pump(() =>
				{
					if (client == null && listener.Pending())
					{
						client = listener.AcceptTcpClient();
						stream = client.GetStream();
						// A blocking Read that waits past 5000 ms throws IOException instead of
						// hanging the test.
						stream.ReadTimeout = 5000;
					}
					// 18 is the header size. Only the header must be present here, because Read
					// keeps blocking until the rest of the body arrives.
					return client != null && client.Available >= 18;
				});
				C2SPacketHeader head = C2SPacketDecoder.DecodeC2SPacketHeader(Read(18));
				// The header's mBodySize says how many body bytes follow.
				byte[] body = Read(head.mBodySize);
				// A body flagged as compressed in mOption is inflated before decoding.
				if (PacketConstant.IsCompress(head.mOption))
					CompressManager.INSTANCE.Decompress(body, out body);
				code = head.mCode;
				// The code selects the packet class, so the returned object's type follows the
				// header code.
				return C2SPacketCoder.Decode(code, body);
			}

			public T Receive<T>(C2SPacketEnum expected)
			{
				int code;
				object packet = Receive(out code);
				// A wrong code fails the test here before the cast below can throw
				// InvalidCastException.
				Assert.Equal(expected, (C2SPacketEnum)code);
				return (T)packet;
			}

			public void Send(C2SPacketEnum code, object packet)
			{
				byte[] body = C2SPacketCoder.Encode((int)code, packet);
				// The header goes out before the body in the same 18-byte layout Receive reads,
				// with PACKET_OPTION_NONE so the body is sent uncompressed.
				byte[] head = C2SPacketEncoder.EncodeC2SPacketHeader(new C2SPacketHeader((int)code, -1, body.Length, PacketConstant.PACKET_OPTION_NONE, 0));
				stream.Write(head, 0, head.Length);
				stream.Write(body, 0, body.Length);
			}

			/// <summary>
			/// NetworkStream.Read may return fewer bytes than asked, so this loops until count
			/// bytes have arrived. A return of 0 means the client closed the connection.
			/// </summary>
			byte[] Read(int count)
			{
				byte[] data = new byte[count];
				for (int read = 0; read < count; )
				{
					int n = stream.Read(data, read, count - read);
					if (n <= 0)
						throw new IOException("closed");
					read += n;
				}
				return data;
			}

			// The client closed its end and did not come back.
			public bool ClosedForGood()
			{
				// A read of 0 bytes is a closed connection. If the client stays connected and
				// silent, the read timeout throws instead of returning false.
				bool closed = stream.Read(new byte[1], 0, 1) == 0;
				// The pause gives any reconnect attempt time to reach the listener's queue before
				// Pending is checked.
				Thread.Sleep(100);
				return closed && !listener.Pending();
			}

			public void Dispose()
			{
				// The client is null when nothing was ever accepted.
				if (client != null)
					client.Close();
				listener.Stop();
			}
		}

		// The game server's HTTP side for one test: answers each request TGWWW sends, through TGAES as the
		// client encrypts both ways. QuestMailTests uses it too.
		internal sealed class HttpPeer : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			// the game server is reached directly: a proxy another test left set is put aside meanwhile
			readonly string[] proxies = { "http_proxy", "HTTP_PROXY" };
			/// <summary>
			/// The saved values, including nulls, are put back in Dispose.
			/// </summary>
			readonly string[] savedProxies = new string[2];

			public HttpPeer()
			{
				for (int i = 0; i < proxies.Length; i++)
				{
					savedProxies[i] = Environment.GetEnvironmentVariable(proxies[i]);
					// Setting the variable to null removes it for this process.
					Environment.SetEnvironmentVariable(proxies[i], null);
				}
				// A throwaway TcpListener on port 0 finds a free port. It is stopped so the
				// HttpListener can bind that port.
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				// The prefix must match the host and port that Http gives RalnoNorInterface.
				// HttpListener prefixes must end with a slash.
				listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
				listener.Start();
			}

			public int Port { get; private set; }

			// Runs frames until the next request arrives, answers it with reply and gives the request.
			public LitJson.JsonData Answer(string reply)
			{
				// The accept starts before pumping so a request sent during a frame completes it,
				// and Result then returns at once.
				var next = listener.GetContextAsync();
				Pump(() => next.IsCompleted);
				HttpListenerContext context = next.Result;
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				// The reply is encrypted, then written as UTF-8, mirroring how the request body is
				// decrypted below.
				byte[] answer = System.Text.Encoding.UTF8.GetBytes(new TGAES().Encrypt(reply));
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				// Closing the response sends it, and the client handles it on later frames.
				context.Response.Close();
				// The decrypted request is returned after the reply has gone out, so the test
				// checks fields such as cmd once the client already has its answer.
				return LitJson.JsonMapper.ToObject(new TGAES().Decrypt(body));
			}

			public void Dispose()
			{
				// The prefix is released first, then the proxy variables are restored.
				listener.Close();
				for (int i = 0; i < proxies.Length; i++)
					Environment.SetEnvironmentVariable(proxies[i], savedProxies[i]);
			}
		}

		// TGWWW with the wait ring it shows, sending to server (RalnoNorInterface names the game server).
		internal static void Http(HttpPeer server)
		{
			GameObject net = new GameObject("network");
			RalnoNorInterface address = net.AddComponent<RalnoNorInterface>();
			address._ServerIP = "127.0.0.1";
			// _ServerPort is non-public, so it is set by reflection.
			typeof(RalnoNorInterface).GetField("_ServerPort", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(address, server.Port);
			net.AddComponent<TGWWW>();
			GameObject ring = new GameObject("WaitRing");
			// The wait ring gets all four fields filled with child objects so that showing it
			// during a request finds them.
			object waitRing = Add(ring, "TGWaitRing");
			Member(waitRing, "RingPanel", Child(ring, "panel"), true);
			Member(waitRing, "RingImgRoot", Child(ring, "img"), true);
			Member(waitRing, "LabelRoot", Child(ring, "label"), true);
			Member(waitRing, "RingInfo", Child(ring, "info", typeof(UILabel)).GetComponent<UILabel>(), true);
			// One frame lets the new components run their start-up before any request is made.
			EngineHost.Frame(0.02f);
		}

		internal static void Pump(Func<bool> done)
		{
			// A ten-second deadline per wait turns a lost packet into a failed assertion instead
			// of a hung test.
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "timed out");
				EngineHost.Frame(0.02f);
				// The short sleep gives the sockets' own threads time to move data between frames.
				Thread.Sleep(2);
			}
		}

		// TGTCPCommunity, TGUIWndChat and TGWaitRing are internal to Game, so the tests reach them by name.
		static object Add(GameObject go, string type)
		{
			// The assembly-qualified name with throwOnError true makes a misspelled type name
			// throw instead of adding nothing.
			return go.AddComponent(Type.GetType(type + ", Game", true));
		}

		/// <summary>
		/// Member walks from the runtime type to its bases and, at each level, tries fields, then
		/// properties, then methods. Only a field can be set, and it is returned after setting. For
		/// a method, value is the argument array, so callers pass new object[0] for no arguments.
		/// </summary>
		static object Member(object target, string name, object value = null, bool set = false)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				var field = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
				if (field != null)
				{
					if (set)
						field.SetValue(target, value);
					return field.GetValue(target);
				}
				// Properties and methods are looked up with default binding, which finds only
				// public members.
				var property = t.GetProperty(name);
				if (property != null)
					return property.GetValue(target);
				var method = t.GetMethod(name);
				if (method != null)
					return method.Invoke(target, (object[])value);
			}
			throw new MissingMemberException(name);
		}

		static void Connect(object socket, Peer server)
		{
			// Address and port must be set before ConnectServer, which connects to them.
			Member(socket, "ServerIP", "127.0.0.1", true);
			Member(socket, "ServerPort", server.Port, true);
			Member(socket, "ConnectServer", new object[0]);
		}

		static TGMasterInfos World()
		{
			EngineHost.Reset();
			TGMasterInfos master = new GameObject("master").AddComponent<TGMasterInfos>();
			// UID 77 and nickname "Lena" are the values the login packets are checked against.
			master.UserUID = 77;
			master.NickName = "Lena";
			new GameObject("heroes").AddComponent<TGHeroes>();
			new GameObject("formation").AddComponent<TGFormation>();
			return master;
		}

		// Logs the community socket in and enters channel 3, as the game does after login.
		static object EnterChannel(Peer server)
		{
			object community = Add(new GameObject("community"), "TGTCPCommunity");
			// Channel 3 is set before connecting so that the enter-channel request carries it.
			Member(community, "commServerId", 3, true);
			Connect(community, server);

			TGPacketC2SReqLoginCommunity login = server.Receive<TGPacketC2SReqLoginCommunity>(C2SPacketEnum.CMD_TGPacketC2SReqLoginCommunity);
			Assert.Equal(77L, login.userUid);
			Assert.Equal("Lena", login.nickname);
			// The login answer goes out only after the login request has been read, which is the
			// order the client waits on.
			server.Send(C2SPacketEnum.CMD_TGPacketS2CResLoginCommunity, new TGPacketS2CResLoginCommunity(true, 0, false));
			Assert.Equal(3, server.Receive<TGPacketC2SReqEnterChannel>(C2SPacketEnum.CMD_TGPacketC2SReqEnterChannel).channelId);
			// The answer names this same peer's address and port as the channel server.
			server.Send(C2SPacketEnum.CMD_TGPacketS2CResEnterChannel, new TGPacketS2CResEnterChannel(true, 3, "127.0.0.1", server.Port));
			// The community object is returned so the caller can Disconnect it in its finally
			// block.
			Pump(() => (bool)Member(community, "IsChannelConnected"));
			return community;
		}

		[Fact]
		public void RaidRoomIsFoundThroughTheCommunityAndEnteredOnTheRelayItNames()
		{
			World();
			TGRaidManager raid = new GameObject("raid").AddComponent<TGRaidManager>();
			object community = null;
			using (Peer chat = new Peer())
			using (Peer relayServer = new Peer())
			{
				try
				{
					// community stays null if EnterChannel fails, so the finally block only
					// disconnects a socket that was set up.
					community = EnterChannel(chat);

					raid.ReqRaidRoomInfo(0, 9001, true, false);
					TGPacketC2SReqRaidRoomInfo ask = chat.Receive<TGPacketC2SReqRaidRoomInfo>(C2SPacketEnum.CMD_TGPacketC2SReqRaidRoomInfo);
					Assert.Equal(9001, ask.raidType);
					Assert.True(ask.isHide);
					// The answer names relayServer's port and room 5 with an OK code, which sends
					// the client on to that relay.
					chat.Send(C2SPacketEnum.CMD_TGPacketS2CResRaidRoomInfo, new TGPacketS2CResRaidRoomInfo("127.0.0.1", relayServer.Port, 5, (int)ERR_CODE.OK));

					// the relay named in the answer is connected and logged in with the channel
					TGPacketC2LReqLoginRelayServer login = relayServer.Receive<TGPacketC2LReqLoginRelayServer>(C2SPacketEnum.CMD_TGPacketC2LReqLoginRelayServer);
					Assert.Equal(77L, login.userUid);
					Assert.Equal("Lena", login.userNick);
					Assert.Equal(3, login.commServerId);
					// The state is checked while the relay login is still unanswered.
					Assert.Equal(TGRaidManager.RaidStateEnum.TRY_ENTER_RAID_ROOM, raid.RaidState);

					relayServer.Send(C2SPacketEnum.CMD_TGPacketL2CResLoginRelayServer, new TGPacketL2CResLoginRelayServer(0, 0));
					TGPacketC2LReqEnterRaidRoom enter = relayServer.Receive<TGPacketC2LReqEnterRaidRoom>(C2SPacketEnum.CMD_TGPacketC2LReqEnterRaidRoom);
					Assert.Equal(9001, enter.raidType);
					Assert.Equal(5, enter.roomIndex);

					// the relay keeps the link alive by answering the server's ping
					relayServer.Send(C2SPacketEnum.CMD_TGPacketS2CReqPing, new TGPacketS2CReqPing(41));
					// The client echoes the ping count it was sent, 41 here.
					Assert.Equal(41, relayServer.Receive<TGPacketC2SResPing>(C2SPacketEnum.CMD_TGPacketC2SResPing).pingCount);

					// battle messages between the raid's clients: this client's loading end goes out as code + JSON,
					// a partner's marks its slot ready (TGRaid's phase start fills IsReady)
					raid.ReqC2CSendRelayLoadingFinish(0, 120, 300);
					TGPacketC2CRelayPacket mine = relayServer.Receive<TGPacketC2CRelayPacket>(C2SPacketEnum.CMD_TGPacketC2CRelayPacket);
					// reservedValue carries the relay packet kind, and message carries the JSON
					// fields. MaxUltiGauge 300 is the third argument passed above.
					Assert.Equal((int)TGRaidRelayPacketEnum.CMD_LoadingFinish, mine.reservedValue);
					Assert.Equal(300, (int)LitJson.JsonMapper.ToObject(mine.message)["MaxUltiGauge"]);
					// The four slots are filled by hand here, so incoming index 2 has a slot to
					// mark.
					raid.IsReady.AddRange(new[] { false, false, false, false });
					relayServer.Send(C2SPacketEnum.CMD_TGPacketC2CRelayPacket, new TGPacketC2CRelayPacket((int)TGRaidRelayPacketEnum.CMD_LoadingFinish, "{\"SlotIndex\":2,\"FrameCount\":0,\"MaxUltiGauge\":250}"));
					Pump(() => raid.IsReady[2]);
					// The partner's gauge of 250 lands in slot 2, the SlotIndex from its JSON.
					Assert.Equal(250, raid.MaxUltiGauges[2]);
				}
				finally
				{
					// This runs inside both usings, so the client is disconnected before the
					// peers' listeners stop.
					raid.ResetRaidInfoAndDisconnect();
					if (community != null)
						Member(community, "Disconnect", new object[0]);
				}
			}
		}
		/// <summary>
		/// The windows and assertions find these children by name, so each name must match what the
		/// code looks up.
		/// </summary>
		static GameObject Child(GameObject parent, string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			foreach (Type type in components)
				go.AddComponent(type);
			return go;
		}

		// The chat window as its prefab holds it; shown opens its chat panel as Show does.
		static object ChatWindow(bool shown, out UILabel log, out UIInput input)
		{
			// The window is built inactive so its Awake runs only at SetActive(true), once all
			// children and fields exist.
			GameObject wnd = new GameObject("UIWnd_Chat");
			wnd.SetActive(false);
			object chat = Add(wnd, "TGUIWndChat");
			GameObject root = Child(wnd, "ChatRoot");
			Child(wnd, "Wnd_Chat");
			GameObject channels = Child(wnd, "ChannelInput");
			Child(Child(channels, "btn_ChannelList"), "lbl_Text", typeof(UILabel));
			foreach (string button in new[] { "btn_Back", "btnEnter", "btn_Channel", "btn_Chat", "btn_close" })
				Child(wnd, button, typeof(UIButton));
			Child(Child(wnd, "btn_Change_Channel", typeof(UIButton)), "lbl", typeof(UILabel));
			Child(Child(Child(wnd, "btn_RaidInvite", typeof(UIButton)), "notice"), "lbl", typeof(UILabel));
			Child(wnd, "UIWiz_RaidInvite_Slot");
			Child(wnd, "Wnd_RaidInvite");
			Child(wnd, "UIEmpty", typeof(UILabel));
			Child(wnd, "Grid", typeof(UIGrid));
			UITextList list = Child(root, "ChatList").AddComponent<UITextList>();
			// The UITextList writes into this label, and the label is returned so the test can
			// read the chat log.
			log = list.textLabel = Child(root, "log").AddComponent<UILabel>();
			input = Child(root, "Input").AddComponent<UIInput>();
			Member(chat, "ChatRoot", root, true);
			Member(chat, "ChannelInputRoot", channels, true);
			Member(chat, "ChatList", list, true);
			Member(chat, "InputText", input, true);
			TGListView invites = Child(wnd, "list").AddComponent<TGListView>();
			invites.m_scItemList = Child(wnd, "Scroll View", typeof(UIScrollView)).GetComponent<UIScrollView>();
			Member(chat, "m_ListView", invites, true);
			wnd.SetActive(true);
			// The room-invite test passes false, leaving the chat panel closed while invites still
			// arrive.
			root.SetActive(shown);
			return chat;
		}

		[Fact]
		public void ChatLinesGoOutOnTheChannelAndComeBackFilteredUntilTheFloodLimit()
		{
			World();
			// A unique temporary folder holds a Table/ngwords.txt for the chat filter to read.
			string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "raidchat-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(System.IO.Path.Combine(folder, "Table"));
			// Two banned words, one per CRLF-terminated line.
			File.WriteAllText(System.IO.Path.Combine(folder, "Table", "ngwords.txt"), "idiot\r\nfool\r\n");
			EngineHost.ResourcesFolder = folder;
			// The static NGWords field is nulled, so the words come from this folder and not from
			// a list already held.
			typeof(TGChatInspection).GetField("NGWords", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
			object community = null;
			using (Peer server = new Peer())
			{
				try
				{
					UILabel log;
					UIInput input;
					object chat = ChatWindow(true, out log, out input);
					community = EnterChannel(server);

					input.value = "hello";
					Member(chat, "OnSubmit", new object[0]);
					TGPacketC2SReqChatNormal said = server.Receive<TGPacketC2SReqChatNormal>(C2SPacketEnum.CMD_TGPacketC2SReqChatNormal);
					Assert.Equal("hello", said.InText);
					Assert.Equal((int)ChatType.Normal, said.type);
					// A sent line clears the input box.
					Assert.Equal(string.Empty, input.value);

					server.Send(C2SPacketEnum.CMD_TGPacketS2CResChatNormal, new TGPacketS2CResChatNormal((int)ChatType.Normal, 9, "Ben", "you IDIOT"));
					Pump(() => log.text.Contains("Ben"));
					// "you IDIOT" comes back as "you *****", so the match ignores case and masks
					// each of the five letters with a star.
					Assert.EndsWith("Ben : you *****", log.text);

					// five lines pass in five seconds, the sixth is held back with a warning
					for (int i = 2; i <= 6; i++)
					{
						// "hello" was the first line, so line2 to line5 make five lines and line6
						// is the sixth. Only four more packets arrive, and line6 stays in the
						// input.
						input.value = "line" + i;
						Member(chat, "OnSubmit", new object[0]);
					}
					for (int i = 2; i <= 5; i++)
						Assert.Equal("line" + i, server.Receive<TGPacketC2SReqChatNormal>(C2SPacketEnum.CMD_TGPacketC2SReqChatNormal).InText);
					Assert.Equal("line6", input.value);

					// leaving the scene destroys the socket object, which ends its thread without reconnecting
					UnityEngine.Object.Destroy(((Component)community).gameObject);
					// The reference is dropped so the finally block does not Disconnect a
					// destroyed object. The next frame completes the Destroy.
					community = null;
					EngineHost.Frame(0.02f);
					Assert.True(server.ClosedForGood());
				}
				finally
				{
					if (community != null)
						Member(community, "Disconnect", new object[0]);
					// The temporary resources folder is deleted even when an assertion failed.
					Directory.Delete(folder, true);
				}
			}
		}

		[Fact]
		public void RaidInviteGoesToTheFriendAndAReceivedInviteIsListedInTheChatWindow()
		{
			World();
			TGRaidManager raid = new GameObject("raid").AddComponent<TGRaidManager>();
			// The room and stage set here are the values the invite packet must carry.
			raid.CurRoomIndex = 5;
			raid.StageID = 9001;
			object community = null;
			using (Peer server = new Peer())
			{
				try
				{
					UILabel log;
					UIInput input;
					object chat = ChatWindow(false, out log, out input);
					community = EnterChannel(server);

					raid.ReqInviteFriend(88);
					TGPacketC2SReqRaidInviteFriend invite = server.Receive<TGPacketC2SReqRaidInviteFriend>(C2SPacketEnum.CMD_TGPacketC2SReqRaidInviteFriend);
					Assert.Equal(88L, invite.friendUid);
					Assert.Equal(5, invite.roomIndex);
					Assert.Equal(9001, invite.raidType);
					// The invited friend is recorded under the uid 88.
					Assert.True(raid.InvitedUserList.ContainsKey(88));

					// a friend's invitation, twice from the same sender: one row, the later room
					server.Send(C2SPacketEnum.CMD_TGPacketS2CNotiRaidInviteFriend, new TGPacketS2CNotiRaidInviteFriend(9, "Ben", 1001, 6, 9002));
					server.Send(C2SPacketEnum.CMD_TGPacketS2CNotiRaidInviteFriend, new TGPacketS2CNotiRaidInviteFriend(9, "Ben", 1001, 7, 9002));
					// The list is fetched once and then polled, which relies on the window
					// updating this same list instance.
					var invites = (System.Collections.Generic.List<TGPacketS2CNotiRaidInviteFriend>)Member(chat, "SlotList");
					Pump(() => invites.Count == 1 && invites[0].roomIndex == 7);
					// The invite notice turns on even though the chat panel is hidden.
					Assert.True(TGUtil.GetChild(((Component)chat).transform, "notice").activeSelf);
				}
				finally
				{
					if (community != null)
						Member(community, "Disconnect", new object[0]);
				}
			}
		}

		[Fact]
		public void FollowingAFollowerMakesAPairAndTheFollowerListAddsNewFollowers()
		{
			World();
			TGUserManager users = new GameObject("users").AddComponent<TGUserManager>();
			// Friend 9 starts as a Follower, so following back turns them into a Pair.
			users.AddFriend(new TGUserData { UserUID = 9, HelperType = TGHelperType.Follower });
			using (HttpPeer server = new HttpPeer())
			{
				Http(server);
				bool? answered = null;
				// answered stays null until the callback runs, which is what the pumps below wait
				// for.
				users.ReqOnFollow(9, (success, user) => answered = success);
				// Answer blocks until the request arrives, answers it, and returns the request for
				// checking.
				LitJson.JsonData request = server.Answer("{\"ret\":true}");
				Assert.Equal("add_follow", (string)request["cmd"]);
				Assert.Equal(9L, (long)request["friend_uid"]);
				Pump(() => answered != null);
				Assert.Equal(TGHelperType.Pair, users.GetFriend(9).HelperType);

				// a refused unfollow changes nothing
				answered = null;
				users.ReqOnUnFollow(9, (success, user) => answered = success);
				server.Answer("{\"ret\":false}");
				Pump(() => answered != null);
				Assert.Equal(TGHelperType.Pair, users.GetFriend(9).HelperType);

				answered = null;
				users.ReqOnGetFollowers(success => answered = success);
				// followers is a JSON array inside a string. Afterwards uid 9 is a Pair and uid 12
				// a Follower, giving follow 1 and follower 2, so a Pair counts on both sides.
				server.Answer("{\"ret\":true,\"followers\":\"[{\\\"uid\\\":9,\\\"nick\\\":\\\"Ben\\\",\\\"masterexp\\\":0}," +
					"{\\\"uid\\\":12,\\\"nick\\\":\\\"Ria\\\",\\\"masterexp\\\":40}]\"}");
				Pump(() => answered != null);
				Assert.Equal(TGHelperType.Follower, users.GetFriend(12).HelperType);
				Assert.Equal("Ria", users.GetFriend(12).nickName);
				int follow, follower;
				users.UpdateFollowFollowerCnt(out follow, out follower);
				Assert.Equal(1, follow);
				Assert.Equal(2, follower);
			}
		}

		[Fact]
		public void AChannelTheServerRefusedCanBeAskedForAgain()
		{
			World();
			using (HttpPeer server = new HttpPeer())
			{
				Http(server);
				object community = Add(new GameObject("community"), "TGTCPCommunity");
				// The channel id goes through Member's argument array.
				Member(community, "ReqConnectChannel", new object[] { 5 });
				Assert.Equal(5, (int)server.Answer("{\"ret\":false}")["channel_id"]);
				// the refusal puts the channel back, so asking for the same one sends again
				Pump(() => (int)Member(community, "commServerId") == -1);
				Member(community, "ReqConnectChannel", new object[] { 5 });
				Assert.Equal(5, (int)server.Answer("{\"ret\":false}")["channel_id"]);
			}
		}

		[Fact]
		public void RaidEndPutsASpecialRewardItemInTheBag()
		{
			World();
			TGItemsTable items = ScriptableObject.CreateInstance<TGItemsTable>();
			// Item 501 is a stackable Jewel, and ResetDictionary builds the table's lookup from
			// m_Items.
			items.m_Items.Add(new TGItemsTable.Item { Index = 501, Type = ItemTypes.Jewel, isStackable = true });
			items.ResetDictionary();
			TGBagage bag = new GameObject("bag").AddComponent<TGBagage>();
			// TGRewardInfo is internal to Game, so it is added by name.
			Add(new GameObject("reward"), "TGRewardInfo");
			TGWWWPacketHandler handler = new GameObject("handler").AddComponent<TGWWWPacketHandler>();

			// specialreward is itself a JSON string. Its count of 2 for item 501 is what ends up
			// in the bag.
			handler.OnResponseRaidEnd(true, LitJson.JsonMapper.ToObject("{\"ret\":true,\"levelup\":false,\"specialreward_index\":501," +
				"\"specialreward_count\":2,\"specialreward\":\"{\\\"item_id\\\":10,\\\"itemindex\\\":501,\\\"count\\\":2}\"}"));
			Assert.Equal(2, bag.GetItemCount(501));
		}

		static RalnoNor.RaidRoomUserInfoDigest RoomUser(long uid, string name, int mercenary = 0)
		{
			return new RalnoNor.RaidRoomUserInfoDigest { userUID = uid, userName = name, mercenaryIndex = mercenary };
		}

		static RalnoNor.RaidRoomDigestInfo Room(int index, long host, params RalnoNor.RaidRoomUserInfoDigest[] users)
		{
			// createdTime is set to an empty string.
			return new RalnoNor.RaidRoomDigestInfo { roomIndex = index, masterUid = host, roomUsers = users, createdTime = "" };
		}

		[Fact]
		public void RoomListShowsEachRoomsHostAndHeadcountAndARowJoinsItsRoom()
		{
			World();
			TGRaidManager raid = new GameObject("raid").AddComponent<TGRaidManager>();
			raid.StageID = 9001;
			object community = null;
			using (Peer server = new Peer())
			{
				try
				{
					community = EnterChannel(server);

					// the room list window as its prefab holds it, opened
					GameObject wnd = new GameObject("UIWnd_RaidRoomList");
					// The window is inactive while its children and list view are set, as in
					// ChatWindow.
					wnd.SetActive(false);
					TGWndRaidRoomList window = wnd.AddComponent<TGWndRaidRoomList>();
					GameObject root = Child(wnd, "root");
					foreach (string button in new[] { "btn_MakeRoom", "btn_MakePrivateRoom", "btn_Refresh" })
						Child(wnd, button, typeof(UIButton));
					Child(wnd, "lbl_Empty");
					GameObject slot = Child(wnd, "RoomSlot", typeof(UIButton));
					foreach (string label in new[] { "lblRoomNum", "lblMaster", "lblUserCount" })
						Child(slot, label, typeof(UILabel));
					window.m_ListView = Child(wnd, "list").AddComponent<TGListView>();
					// RoomSlot is the row template that the list view clones into the scroll view.
					window.m_ListView.m_pfItem = slot;
					window.m_ListView.m_scItemList = Child(wnd, "Scroll View", typeof(UIScrollView)).GetComponent<UIScrollView>();
					wnd.SetActive(true);
					root.SetActive(true);

					// Clicking Refresh sends a room-list request for StageID 9001.
					EventDelegate.Execute(TGUtil.GetChild(wnd.transform, "btn_Refresh").GetComponent<UIButton>().onClick);
					Assert.Equal(9001, server.Receive<TGPacketC2SReqRaidRoomList>(C2SPacketEnum.CMD_TGPacketC2SReqRaidRoomList).raidType);

					// a late list for another stage is ignored
					server.Send(C2SPacketEnum.CMD_TGPacketS2CResRaidRoomList, new TGPacketS2CResRaidRoomList(9002, 1, new[] { Room(4, 30, RoomUser(30, "Old")) }));
					// Room 5's host label is Ben, matched by masterUid 21 even though Kai comes
					// first. Its headcount is 3/4: Kai, Ben, and the uid-0 entry with mercenary 3.
					// The bare uid-0 entry is not counted. Room 6 has only Ria, giving 1/4.
					server.Send(C2SPacketEnum.CMD_TGPacketS2CResRaidRoomList, new TGPacketS2CResRaidRoomList(9001, 2, new[] {
						Room(5, 21, RoomUser(22, "Kai"), RoomUser(21, "Ben"), RoomUser(0, "", 3), RoomUser(0, "")),
						Room(6, 23, RoomUser(23, "Ria"), RoomUser(0, ""), RoomUser(0, ""), RoomUser(0, "")) }));
					Transform rows = window.m_ListView.m_scItemList.transform;
					// Exactly two rows means the 9002 list added none.
					Pump(() => rows.childCount == 2);
					GameObject first = rows.GetChild(0).gameObject;
					Assert.Equal("5", TGUtil.GetChild(first.transform, "lblRoomNum").GetComponent<UILabel>().text);
					Assert.Equal("Ben", TGUtil.GetChild(first.transform, "lblMaster").GetComponent<UILabel>().text);
					Assert.Equal("3/4", TGUtil.GetChild(first.transform, "lblUserCount").GetComponent<UILabel>().text);
					Assert.Equal("1/4", TGUtil.GetChild(rows.GetChild(1), "lblUserCount").GetComponent<UILabel>().text);
					Assert.False(TGUtil.GetChild(wnd.transform, "lbl_Empty").activeSelf);

					// Joining from the list sends roomIndex 5 with isHide false, unlike the hidden
					// request in the relay test.
					EventDelegate.Execute(first.GetComponentInChildren<UIButton>().onClick);
					TGPacketC2SReqRaidRoomInfo join = server.Receive<TGPacketC2SReqRaidRoomInfo>(C2SPacketEnum.CMD_TGPacketC2SReqRaidRoomInfo);
					Assert.Equal(5, join.roomIndex);
					Assert.Equal(9001, join.raidType);
					Assert.False(join.isHide);
				}
				finally
				{
					raid.ResetRaidInfoAndDisconnect();
					if (community != null)
						Member(community, "Disconnect", new object[0]);
				}
			}
		}
	}
}
