// Stands in for the game's TCP servers on 127.0.0.1: the community server (chat channels, the raid
// rooms' list and room info) and, on the same port, the relay server of the raid rooms (log-in,
// entering and leaving a room). It reads and writes the client's own packet framing (18-byte
// C2SPacketHeader, then the body, compressed when the header says so) through the client's own
// coders in src/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RalnoNor;
using common;

namespace GameServer
{
	public class ChatHost
	{
		class Member
		{
			public NetworkStream Stream;
			public long Uid;
			public string Nick = string.Empty;
			public int Channel = -1;
			public int MasterExp;
			public int DefaultHero;
			public int HeroExp;
		}

		class Room
		{
			public int Index;
			public int RaidType;
			public bool Hidden;
			public string Created;
			public List<Member> Members = new List<Member>();
		}

		TcpListener listener;
		readonly List<Member> members = new List<Member>();
		readonly List<Room> rooms = new List<Room>();
		int lastRoomIndex;

		public int Port { get; private set; }

		public int Start()
		{
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(Accept) { IsBackground = true }.Start();
			return Port;
		}

		public void Stop()
		{
			listener.Stop();
			lock (members)
				foreach (Member member in members)
					member.Stream.Close();
		}

		void Accept()
		{
			while (true)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (SocketException) { return; }
				catch (ObjectDisposedException) { return; }
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		void Serve(TcpClient client)
		{
			Member member = new Member { Stream = client.GetStream() };
			lock (members)
				members.Add(member);
			try
			{
				while (true)
				{
					C2SPacketHeader head = C2SPacketDecoder.DecodeC2SPacketHeader(ReadExactly(member.Stream, 18));
					byte[] body = ReadExactly(member.Stream, head.mBodySize);
					if (PacketConstant.IsCompress(head.mOption))
						CompressManager.INSTANCE.Decompress(body, out body);
					lock (members)
						Handle(member, head.mCode, C2SPacketCoder.Decode(head.mCode, body));
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			catch (Exception e)
			{
				Console.WriteLine("[chat] connection dropped: " + e.Message);
			}
			finally
			{
				lock (members)
				{
					members.Remove(member);
					Leave(member);
				}
				client.Close();
			}
		}

		void Handle(Member member, int code, object packet)
		{
			Console.WriteLine("[chat] " + (C2SPacketEnum)code);
			switch (code)
			{
				case TGProtocol.ProtocolID.C2S_REQ_LOGIN_COMMUNITY:
					TGPacketC2SReqLoginCommunity login = (TGPacketC2SReqLoginCommunity)packet;
					member.Uid = login.userUid;
					member.Nick = login.nickname;
					Send(member, TGProtocol.ProtocolID.S2C_RES_LOGIN_COMMUNITY, new TGPacketS2CResLoginCommunity(true, 0, false));
					break;
				case TGProtocol.ProtocolID.C2S_REQ_ENTER_CHANNEL:
					member.Channel = ((TGPacketC2SReqEnterChannel)packet).channelId;
					Send(member, TGProtocol.ProtocolID.S2C_RES_ENTER_CHANNEL, new TGPacketS2CResEnterChannel(true, member.Channel, "127.0.0.1", Port));
					break;
				case TGProtocol.ProtocolID.C2S_REQ_CHAT_NORMAL:
					TGPacketC2SReqChatNormal chat = (TGPacketC2SReqChatNormal)packet;
					foreach (Member other in members)
						if (other.Channel == member.Channel)
							Send(other, TGProtocol.ProtocolID.S2C_RES_CHAT_NORMAL, new TGPacketS2CResChatNormal(chat.type, member.Uid, member.Nick, chat.InText));
					break;
				case TGProtocol.ProtocolID.C2S_REQ_RAID_ROOM_LIST:
					int raidType = ((TGPacketC2SReqRaidRoomList)packet).raidType;
					List<Room> open = rooms.FindAll(r => r.RaidType == raidType && !r.Hidden && r.Members.Count > 0);
					RaidRoomDigestInfo[] digests = open.ConvertAll(r => new RaidRoomDigestInfo(r.Index, r.Members[0].Uid,
						r.Members.ConvertAll(m => new RaidRoomUserInfoDigest(m.Uid, m.Nick, m.MasterExp, m.DefaultHero, m.HeroExp, -1)).ToArray(), r.Created)).ToArray();
					Send(member, TGProtocol.ProtocolID.S2C_RES_RAID_ROOM_LIST, new TGPacketS2CResRaidRoomList(raidType, digests.Length, digests));
					break;
				case TGProtocol.ProtocolID.C2S_REQ_RAID_ROOM_INFO:
					// Room 0 asks for a new room; another index must name an open one.
					TGPacketC2SReqRaidRoomInfo info = (TGPacketC2SReqRaidRoomInfo)packet;
					Room room = info.roomIndex == 0
						? new Room { Index = ++lastRoomIndex, RaidType = info.raidType, Hidden = info.isHide, Created = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") }
						: rooms.Find(r => r.Index == info.roomIndex);
					Send(member, TGProtocol.ProtocolID.S2C_RES_RAID_ROOM_INFO, new TGPacketS2CResRaidRoomInfo("127.0.0.1", Port,
						room != null ? room.Index : info.roomIndex, (int)(room != null ? ERR_CODE.NONE : ERR_CODE.FALSE)));
					if (room != null && !rooms.Contains(room))
						rooms.Add(room);
					break;
				case TGProtocol.ProtocolID.C2L_REQ_LOGIN_RELAY_SERVER:
					TGPacketC2LReqLoginRelayServer relay = (TGPacketC2LReqLoginRelayServer)packet;
					member.Uid = relay.userUid;
					member.Nick = relay.userNick;
					Send(member, TGProtocol.ProtocolID.L2C_RES_LOGIN_RELAY_SERVER, new TGPacketL2CResLoginRelayServer((int)ERR_CODE.OK, -1));
					break;
				case TGProtocol.ProtocolID.C2L_REQ_ENTER_RAID_ROOM:
					TGPacketC2LReqEnterRaidRoom enter = (TGPacketC2LReqEnterRaidRoom)packet;
					Room target = rooms.Find(r => r.Index == enter.roomIndex);
					member.MasterExp = enter.masterExp;
					member.DefaultHero = enter.defaultCharacter;
					member.HeroExp = enter.defaultCharExp;
					if (target != null && !target.Members.Contains(member))
						target.Members.Add(member);
					Send(member, TGProtocol.ProtocolID.L2C_RES_ENTER_RAID_ROOM, target != null
						? new TGPacketL2CResEnterRaidRoom(true, target.Index, target.Members.IndexOf(member), 0)
						: new TGPacketL2CResEnterRaidRoom(false, enter.roomIndex, -1, -1));
					break;
				case TGProtocol.ProtocolID.C2L_REQ_LEAVE_RAID_ROOM:
					Leave(member);
					Send(member, TGProtocol.ProtocolID.L2C_RES_LEAVE_RAID_ROOM, new TGPacketL2CResLeaveRaidRoom(true));
					break;
			}
		}

		// A room closes when its last member leaves.
		void Leave(Member member)
		{
			foreach (Room room in rooms.ToArray())
				if (room.Members.Remove(member) && room.Members.Count == 0)
					rooms.Remove(room);
		}

		static void Send(Member member, int code, object packet)
		{
			byte[] body = C2SPacketCoder.Encode(code, packet);
			byte[] head = C2SPacketEncoder.EncodeC2SPacketHeader(new C2SPacketHeader(code, -1, body.Length, PacketConstant.PACKET_OPTION_NONE, 0));
			member.Stream.Write(head, 0, head.Length);
			member.Stream.Write(body, 0, body.Length);
		}

		static byte[] ReadExactly(Stream stream, int count)
		{
			byte[] data = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(data, read, count - read);
				if (n <= 0)
					throw new IOException("closed");
				read += n;
			}
			return data;
		}
	}
}
