/*
 * Holds the player's account state as a scene component reachable through a weak static reference
 * that Awake sets: account identifiers, currencies, experience and level, the regenerating A and B
 * points, party line-ups, unlocked formations, instance dungeon progress, timed events and limited
 * shop entries. Server JSON enters through the Decrypt methods, UpdateUserGoods, SetCurrentEvent
 * and OnLimitInfo, which overwrite this state; game code then reads it through properties and
 * lookups that consult the static data tables. Currency and experience setters raise isDirty, and
 * LateUpdate turns that flag into one top bar refresh per frame. Update regenerates A and B points
 * from elapsed time and drops battle items that have left the bag. Party member slots map to
 * formation cells by skipping empty and friend cells in row order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TGMasterInfos : MonoBehaviour {
	public const int MasterCharacterIndex = 1;
	/// <summary>
	/// Starts out holding null, so Instance returns null until Awake runs; a WeakReference does not
	/// keep the component alive by itself.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);
	public static TGMasterInfos Instance
	{
		get { return (TGMasterInfos)s_Instance.Target; }
	}

	/// <summary>
	/// One party line-up: the formation it uses, which member slot leads, and the hero spawn IDs
	/// per slot, where 0 marks an empty slot.
	/// </summary>
	public class PartyInfo {
		/// <summary>
		/// Holds a formation table Index, not a server formation ID; DecryptParties converts IDs to
		/// Index before storing here.
		/// </summary>
		public int			PartyFormation;
		public int			Leader;
		public long[]		PartyMembers;

		public PartyInfo() {
			PartyFormation = TGGlobal.DefaultSingleFormation;
			Leader = 0;
			PartyMembers = new long[TGGlobal.MaxMember];
		}

		// 파티 초기화
		public void Clear() {
			// PartyFormation is left as it is; only the leader resets to slot 0 and every member
			// ID to 0.
			Leader = 0;
			for(int i =0; i< PartyMembers.Length; i++)
				PartyMembers[i] = 0;
		}
		
		// 리더 인덱스가 비어있지는 않은지?
		public bool	IsLeaderValid() {
			// A leader is valid only when it points inside the array at a non-empty slot, so a
			// fresh or cleared party fails here.
			if( Leader < 0 ||
			    Leader >= PartyMembers.Length )
				return false;
			if( PartyMembers[Leader] == 0 )
				return false;
			
			return true;
		}

		/// <summary>
		/// True when every slot holds 0, including a zero-length array.
		/// </summary>
		public bool IsEmpty() {
			for( int i =0; i<PartyMembers.Length; ++i ) {
				if( PartyMembers[i] != 0 )
					return false;
			}
			return true;
		}

		public int		GetFriendSlotIndex() {
			return TGFormationsTable.Instance.GetFriendSlot( PartyFormation );
		}

		/// <summary>
		/// Walks the formation grid row by row and counts only cells with a job that are not the
		/// friend cell, so member N is the Nth such cell. The slot number assumes three columns per
		/// row: for example, if row 0 has an empty cell and then two job cells, member 0 is slot 1
		/// and member 1 is slot 2. Returns -1 when the formation has fewer usable cells than the
		/// index.
		/// </summary>
		public int 		GetSlotIndex(int InMemberIndex) {
			TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(PartyFormation);
			int MemberCount = 0;
			for( int Row = 0; Row<formation.Rows.Count; ++Row ) {
				for( int Col = 0; Col<formation.Rows[Row].Cols.Count; ++Col ) {
					if( formation.Rows[Row].Cols[Col].Job == TGEnums.CharFormationTypes.None 
					   || formation.Rows[Row].Cols[Col].IsFriend )
						continue;

					if( InMemberIndex == MemberCount )
						return (Row*3)+Col;
					MemberCount++;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Inverse of GetSlotIndex, using the same cell-skipping walk and Row*3+Col numbering; an
		/// empty, friend or out-of-grid slot gives -1.
		/// </summary>
		public int 		GetMemberIndex(int InSlotIndex) {
			TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(PartyFormation);
			int MemberCount = 0;
			for( int Row = 0; Row<formation.Rows.Count; ++Row ) {
				for( int Col = 0; Col<formation.Rows[Row].Cols.Count; ++Col ) {
					if( formation.Rows[Row].Cols[Col].Job == TGEnums.CharFormationTypes.None 
					   || formation.Rows[Row].Cols[Col].IsFriend )
						continue;
					
					if( InSlotIndex == (Row*3)+Col )
						return MemberCount;
					MemberCount++;
				}
			}
			return -1;
		}

		/// <summary>
		/// Is the active formation effect.
		/// </summary>
		public bool IsActiveFormationEffect
		{
			// The effect is active only when each usable formation cell, in walk order, has a
			// member whose hero exists, has CharacterInfo and can fight in that cell's job. A
			// formation missing from the table counts as active.
			get	{
				TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(PartyFormation );
				if( formation != null ) {
					int MemberCount = 0;
					for( int Row = 0; Row<formation.Rows.Count; ++Row ) {
						for( int Col = 0; Col<formation.Rows[Row].Cols.Count; ++Col ) {
							if( formation.Rows[Row].Cols[Col].Job == TGEnums.CharFormationTypes.None
							   || formation.Rows[Row].Cols[Col].IsFriend )
								continue;

							// The post-increment moves to the next member slot, so the checks
							// below read that same member as MemberCount-1.
							if( PartyMembers[MemberCount++] == 0 )
								return false;
							if( TGHeroes.Instance.GetHero(PartyMembers[MemberCount-1]) == null 
							   || TGHeroes.Instance.GetHero(PartyMembers[MemberCount-1]).CharacterInfo == null
							   || !TGHeroes.Instance.GetHero(PartyMembers[MemberCount-1]).CharacterInfo.IsAvailableBattle(formation.Rows[Row].Cols[Col].Job) ) {
								return false;
							}
						}
					}
				}
				return true;
			}
		}
	}
	/// <summary>
	/// Raid version of IsActiveFormationEffect: it checks character indices from the given corps
	/// party against the character table instead of the player's own heroes. A null formation
	/// returns true.
	/// </summary>
	public static bool IsActiveForfmationEffectRaid(TGFormationsTable.Formation formation, RalnoNor.PartyInfo CorpsPartyMember )
	{
		if( formation != null ) {
			int MemberCount = 0;
			for( int Row = 0; Row<formation.Rows.Count; ++Row ) {
				for( int Col = 0; Col<formation.Rows[Row].Cols.Count; ++Col ) {
					if( formation.Rows[Row].Cols[Col].Job == TGEnums.CharFormationTypes.None
					   || formation.Rows[Row].Cols[Col].IsFriend )
						continue;

					// A character index of 0 or below marks an empty raid slot and fails the check
					// at once.
					int characterIndex	= CorpsPartyMember.heros[MemberCount].characterindex;
					if( characterIndex <= 0 )
						return false;

					var	master		= TGCharsTable.Instance.GetCharacter( characterIndex );
					if( master == null || !TGUtil.IsAvailableBattle(master.Job, formation.Rows[Row].Cols[Col].Job) ) {
						return false;
					}
					MemberCount++;
				}
			}
		}
		return true;
	}

	public long DefaultcharacterIndex
	{
		get { 
			// Returns the spawn ID in the current normal party's leader slot, or -1 only when
			// Leader is exactly -1.
			if (GetCurrentPartyInfo(false).Leader != -1) {
				return GetCurrentPartyInfo (false).PartyMembers [GetCurrentPartyInfo (false).Leader];
			} else {
				return -1;
			}
		}
	}
	public long DefaultRaidcharacterIndex
	{
		get { 

			if (GetCurrentPartyInfo(true).Leader != -1) {
				// Same lookup as DefaultcharacterIndex, but on the party chosen by
				// CurrentRaidParty.
				return GetCurrentPartyInfo (true).PartyMembers [GetCurrentPartyInfo (true).Leader];
			} else {
				return -1;

			}
		}
	}

	[System.NonSerialized][HideInInspector] public TGEnums.TGAccoutPlatform AccountPlatform;
	[System.NonSerialized][HideInInspector] public string	Identifier = string.Empty;
	[System.NonSerialized][HideInInspector] public long		UserUID = -1;
	[System.NonSerialized][HideInInspector] public string	UserID = string.Empty;
	[System.NonSerialized][HideInInspector] public string	AuthKey = string.Empty;
	[System.NonSerialized][HideInInspector] public long	OlgID = -1;
	[System.NonSerialized][HideInInspector] public string	SessionKey = string.Empty;
	[System.NonSerialized][HideInInspector] public string	NickName = string.Empty;
	[System.NonSerialized][HideInInspector] public int		_MasterGold;
	[System.NonSerialized][HideInInspector] public int		_MasterFreeSuperGodStone;
	[System.NonSerialized][HideInInspector] public int		_MasterTORVATRASuperGodStone;
	[System.NonSerialized][HideInInspector] public int		_MasterIOSSuperGodStone;
	[System.NonSerialized][HideInInspector] public int		_MasterAndroidSuperGodStone;
	[System.NonSerialized][HideInInspector] public int		_MasterSeal;
	[System.NonSerialized][HideInInspector] public int		_MasterDT;	//어둠토큰
	[System.NonSerialized][HideInInspector] public int		_MasterLT;	//빛토큰
	[System.NonSerialized][HideInInspector] public int		_MasterET;	//땅 토큰
	[System.NonSerialized][HideInInspector] public int		_MasterAT;	//물 토큰
	[System.NonSerialized][HideInInspector] public int		_MasterFT;	//불 토큰
	/// <summary>
	/// Two equipped battle item IDs; Update resets either one to 0 once the bag no longer holds
	/// that item.
	/// </summary>
	[System.NonSerialized][HideInInspector] public long[]		BattleItems = new long[ 2 ];
	[System.NonSerialized][HideInInspector] public bool		IsHeroGacha = true;
	[System.NonSerialized][HideInInspector] public bool		IsMercenaryCampGacha = false;
	[System.NonSerialized][HideInInspector] public bool		IsShowEventPopup = false;
	[System.NonSerialized][HideInInspector] public List<int> 	LastGachaInfos = new List<int>();
	[System.NonSerialized][HideInInspector] public int		MaxAPoint;
	[System.NonSerialized][HideInInspector] public int		MaxBPoint;
	/// <summary>
	/// A and B points regenerate in Update toward MaxAPoint and MaxBPoint, counted from
	/// APointUpdateTime and BPointUpdateTime.
	/// </summary>
	[System.NonSerialized][HideInInspector] public int		APoint;	
	[System.NonSerialized][HideInInspector] public int		BPoint;	
	[System.NonSerialized][HideInInspector] public System.DateTime		APointUpdateTime = System.DateTime.Now;
	[System.NonSerialized][HideInInspector] public System.DateTime		BPointUpdateTime = System.DateTime.Now;
	[System.NonSerialized][HideInInspector] public int		MasterTier;
	[System.NonSerialized][HideInInspector] public int		MaxCost;
	
	/// <summary>
	/// Filled with PartyInfo objects in Awake; CurrentParty and CurrentRaidParty index into this
	/// array.
	/// </summary>
	private PartyInfo[]	PartyInfos = new PartyInfo[TGGlobal.MaxParty];
	[System.NonSerialized][HideInInspector] public int		CurrentParty;
	[System.NonSerialized][HideInInspector] public int		CurrentRaidParty;

	[System.NonSerialized][HideInInspector] public int		MasterPrevExp;
	[System.NonSerialized][HideInInspector] public int		_MasterTotalExp;
	[System.NonSerialized][HideInInspector] public int		_MasterExp;
	[System.NonSerialized][HideInInspector] public int		_MasterLevel;
	
	/// <summary>
	/// Set by every currency and experience setter; LateUpdate reads it and clears it.
	/// </summary>
	[System.NonSerialized][HideInInspector] public bool		isDirty = false;
	[System.NonSerialized][HideInInspector] public bool		isTutorialGacha = false;
	[System.NonSerialized][HideInInspector] public bool		isTutorialGachaItem = false;

	[System.NonSerialized][HideInInspector] public int		InsDungeonID = -1;
	public Dictionary<int, cLimitShopInfo> LimitShopInfo = new Dictionary<int, cLimitShopInfo>();
	Dictionary<int, InsDungeon>	InsDungeonInfos = new Dictionary<int, InsDungeon>(); //field 타일단위로 설정함
	
	[System.NonSerialized][HideInInspector] public int		_HeroStorageExceed;
	[System.NonSerialized][HideInInspector] public int		_EquipStorageExceed;
	[System.NonSerialized][HideInInspector] public int		_MaterialStorageExceed;
	/// <summary>
	/// One usable flag per formation index, 32 in all, filled by DecryptFormationInfos and read by
	/// GetFormationUsable.
	/// </summary>
	BitArray	FormationInfo = new BitArray(32);
	public List<CurrentEvent> CurrentEvents = new List<CurrentEvent>();
	/// <summary>
	/// Bit flags stored in a long so values past bit 31 fit; an event's AreaType can combine
	/// several, and HasEventAreaType tests them with a bitwise AND.
	/// </summary>
	public enum TimeEventAreaType : long
	{
		None		= 0,
		Field1		= 1,
		Field2		= 2,
		Instance1	= 1024,
		Instance2	= 2048,

		FieldEvent	= 1 << 30,
		Weekly		= ((long)1) << 31,


		Hero		= ((long)1) << 32,
		Formation	= ((long)1) << 33,
		Equip		= ((long)1) << 34,
		Gold		= ((long)1) << 35,


		Raid		= ((long)1) << 50,
		Subjugate	= ((long)1) << 51,
		Infinite	= ((long)1) << 52,
	}

	public void Reset() {
	}

	void Awake()
	{
		// Registers this component as Instance before any party exists, then creates every
		// PartyInfo on the default formation and marks no formation as usable.
		s_Instance.Target = this;
		for(int i = 0; i < PartyInfos.Length; i++)
		{
			PartyInfos[i] = new PartyInfo();
			PartyInfos[i].PartyFormation = TGGlobal.DefaultSingleFormation;
		}
		FormationInfo.SetAll(false);
	}

	public void SetTotalExceed(int heroExceed, int equipExceed, int materialExceed)
	{
		_HeroStorageExceed = heroExceed;
		_EquipStorageExceed = equipExceed;
		_MaterialStorageExceed = materialExceed;
	}


	public long[] GetCurrentMembers(bool isRaid = false)
	{ 
		// The flag picks which party index to use; both indices come from DecryptParties.
		return GetMembers ( isRaid ? CurrentRaidParty : CurrentParty );
	}

	public PartyInfo GetCurrentPartyInfo(bool isRaid = false)
	{
		return GetPartyInfo ( isRaid ? CurrentRaidParty : CurrentParty );}

	public long[] GetMembers(int InParty)
	{ return PartyInfos[InParty].PartyMembers; }

	public PartyInfo GetPartyInfo(int InParty)
	{
		// A negative index yields null instead of an exception; an index at or past MaxParty still
		// throws from the array access.
		if (InParty < 0)
			return null;

		else
			return PartyInfos[InParty]; }
	
	public bool		IsPartyMember(int InParty, long InHeroID) {
		for(int i = 0; i < PartyInfos[InParty].PartyMembers.Length; i++) {
			if(PartyInfos[InParty].PartyMembers[i] == InHeroID)
				return true;
		}
		return false;
	}

	public bool		IsOverlapping(int InParty, int InHeroIndex) {
		for(int Index = 0;Index < PartyInfos[InParty].PartyMembers.Length; Index++) {
			// Heroes count as overlapping when their table indices match after integer division by
			// 10, so 1234 and 1238 both give 123 and collide. Empty slots are skipped.
			if(PartyInfos[InParty].PartyMembers[Index] != 0 
			   && TGHeroes.Instance.GetHero(PartyInfos[InParty].PartyMembers[Index]).CharacterInfo.Table.Index/10 == InHeroIndex/10)
				return true;
		}
		return false;
	}

	//SpawnID를 인자로 가진 Hero가 포함된 파티를 반환 한다
	public int GetParty(long InSpawnID) {
		
		// Returns the first party, in array order, whose slots hold this spawn ID. Passing 0
		// matches the first empty slot found.
		for(int i=0;i<PartyInfos.Length;i++) {
			for(int ii=0;ii<PartyInfos[i].PartyMembers.Length;ii++) {
				
				if(InSpawnID == PartyInfos[i].PartyMembers[ii])
					return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Serialises a party as "formationID|leader|m0,m1,...". For example, formation ID 3, leader 0
	/// and members 12, 0, 7 give "3|0|12,0,7". Returns an empty string when the formation lookup
	/// fails.
	/// </summary>
	public string EncryptMembers(int InParty) {
		string szResult = string.Empty;

		TGFormation.Formation formation = TGFormation.Instance.GetFormation(PartyInfos[InParty].PartyFormation);
		if(formation == null)
			return string.Empty;

		szResult += formation.ID + "|" +  PartyInfos[InParty].Leader + "|";

		for (int Index = 0; Index < PartyInfos[InParty].PartyMembers.Length; Index++) {
			szResult += PartyInfos[InParty].PartyMembers[Index];
			
			if(Index != (PartyInfos[InParty].PartyMembers.Length-1))
				szResult += ",";
		}

		return szResult;
	}

	/// <summary>
	/// Reads the current party indices, then each party's formation, leader and member spawn IDs
	/// from keys named party1_... up to partyMaxParty_..., as in the sample above. A missing key or
	/// a value that cannot be cast throws, leaving earlier parties already updated.
	/// </summary>
	public void DecryptParties(LitJson.JsonData InRecv) {
		//{"current_party":"1","current_raid_party" : 1, 
		//"party1_formation":"1", "party1_leader":"1","party1_0":"1", ... "party1_8":"22","party2_0":"-1", ... "party2_8":"-1",
		//"party3_0":"-1", ... "party3_8":"-1","party4_0":"-1", ... "party4_8":"-1","party5_0":"-1", ... "party5_8":"-1",
		//"party6_0":"-1", ... "party6_8":"-1","party7_0":"-1", ... "party7_8":"-1","party8_0":"-1", ... "party8_8":"22"}
		
		LitJson.JsonData data = LitJson.JsonMapper.ToObject(InRecv.ToString());
		CurrentParty = (int)data[ "current_party" ];
		CurrentRaidParty = (int)data [ "current_raid_party"];
	
		for(int Index = 0; Index < TGGlobal.MaxParty; Index++) {
			
			long formationID = (long)data["party" + (Index+1).ToString() + "_formation"];
			// A formation ID of 0 from the server means the default single formation.
			if(formationID == 0)
				formationID = TGGlobal.DefaultSingleFormation;

			var formation =  TGFormation.Instance.GetFormationByID(formationID);
			// An ID that is not in the formation table falls back to the first entry the
			// Formations enumerator yields.
			if (formation == null) {
				var it = TGFormation.Instance.Formations.GetEnumerator ();
				it.MoveNext ();
				PartyInfos [Index].PartyFormation = it.Current.Value.Index;
;			} else {
				PartyInfos[Index].PartyFormation = TGFormation.Instance.GetFormationByID(formationID).Index;
			}
			PartyInfos[Index].Leader = (int)data["party" + (Index+1).ToString() + "_leader"];

			// Fills slots 0 through MaxMember-2 from keys such as party2_4.
			for (int UnitIndex = 0; UnitIndex < TGGlobal.MaxMember-1; UnitIndex++) {
				long SpawnID = (long)data["party" + (Index+1).ToString() + "_" + UnitIndex.ToString()];
				
				// Spawn IDs that do not resolve to a known hero, such as -1, are stored as 0 so
				// the slot reads as empty.
				if(TGHeroes.Instance.GetHero(SpawnID) != null)
					PartyInfos[Index].PartyMembers[UnitIndex] = SpawnID;
				else
					PartyInfos[Index].PartyMembers[UnitIndex] = 0;
			}
		}
	}

	public void DecryptFormationInfos(string InformationInfo)
	{
		// Expects comma-separated flags where only "1" sets a bit; "1,0,1" marks formations 0 and
		// 2 usable. A list longer than 32 entries makes BitArray.Set throw.
		string[] states = InformationInfo.Split(',');
		for(int Index = 0; Index < states.Length; Index++)
			FormationInfo.Set(Index, states[Index].Equals("1"));
	}

	/// <summary>
	/// Rebuilds the per-tile instance dungeon progress. The dungeon comes either from the server's
	/// user_dungeon_info or from the dungeon at the current field node. Any false return leaves
	/// InsDungeonInfos empty, because it is cleared first.
	/// </summary>
	public bool DecryptInsDungeonInfo(LitJson.JsonData InRecvData, bool checkUserDUngeonInfo)
	{
		TGMassivedungeonfieldsTable.MassiveDungeonField MassiveDungeonField = null;
		InsDungeonInfos.Clear();

		// With the check on, a missing user_dungeon_info fails before InsDungeonID changes.
		if(checkUserDUngeonInfo)
		{
			if(!InRecvData.HasValue("user_dungeon_info"))
				return false;

			LitJson.JsonData	userDungeonInfo = LitJson.JsonMapper.ToObject((string)InRecvData["user_dungeon_info"]);
			InsDungeonID = (int)userDungeonInfo["dungeon_index"];

			MassiveDungeonField = TGMassivedungeonfieldsTable.Instance.GetMassiveDungeonField(InsDungeonID);
		}
		else
		{
			TGDungeonsTable.Dungeon CurDungeon = TGDungeonsTable.Instance.GetDungeon( TGMasterLocationInfo.Instance.CurFieldNodeIndex );
			MassiveDungeonField = TGMassivedungeonfieldsTable.Instance.GetMassiveDungeonField(CurDungeon.MassiveIndex);
			InsDungeonID = CurDungeon.MassiveIndex;
		}
		
		
		// This check runs before the null-field check, so a missing data key keeps whatever
		// InsDungeonID was set above.
		if(!InRecvData.HasValue("instance_dungeon_datas"))
			return false;
		// An unknown dungeon resets InsDungeonID to -1 so later lookups see no active instance
		// dungeon.
		if(MassiveDungeonField == null)
		{
			InsDungeonID = -1;
			return false;
		}
		
		LitJson.JsonData instanceDungeonDatasInfos = LitJson.JsonMapper.ToObject((string)InRecvData["instance_dungeon_datas"]);
		for(int i = 0; i < instanceDungeonDatasInfos.Count; i++)
		{
			LitJson.JsonData	instanceDungeonDataInfo = instanceDungeonDatasInfos[i];
			int tileIndex = (int)instanceDungeonDataInfo["tile_index"];
			InsDungeon			insDungeon = new InsDungeon();
			insDungeon.DungeonID = InsDungeonID;
			insDungeon.TileID = tileIndex;

			TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile sDungeonTile = null;
			// Tiles the server sends that the table does not list are skipped entirely.
			for(int j = 0; j < MassiveDungeonField.DungeonTiles.Count; j++)
			{
				if(MassiveDungeonField.DungeonTiles[j].TileIndex == tileIndex)
				{
					sDungeonTile = MassiveDungeonField.DungeonTiles[j];
					break;
				}
			}
			if(sDungeonTile == null)
				continue;

			// Reads keys st1 to stN, where N is InsDungeonNodeMax; a value of 0 means no node in
			// that slot and adds nothing.
			for(int j = 0; j < TGGlobal.InsDungeonNodeMax; j++)
			{
				string key = "st" + (j+1).ToString();
				int nodeIndex = (int)instanceDungeonDataInfo[key];
				if(nodeIndex == 0)		continue;

				InsDungeon.NodeInfo nodeInfo = new InsDungeon.NodeInfo();
				nodeInfo.NodeIndex = nodeIndex;
				// Clear state comes from the matching key with a "_clear" suffix, for example
				// st2_clear, and only 1 counts as cleared.
				nodeInfo.IsCleared = (int)instanceDungeonDataInfo[key + "_clear"] == 1;
				// The table node is matched on the slot number j+1, not on the nodeIndex value
				// from the server; if none matches, TableNodeData stays null.
				for(int k = 0; k < sDungeonTile.Nodes.Nodes.Count; k++)
				{
					if(sDungeonTile.Nodes.Nodes[k].NodeIndex == j+1)
					{
						nodeInfo.TableNodeData = sDungeonTile.Nodes.Nodes[k];
						break;
					}
				}

				insDungeon.NodeInfos.Add(nodeInfo);
			}
			// Dictionary.Add throws if the server sends the same tile index twice.
			InsDungeonInfos.Add(insDungeon.TileID, insDungeon);
		}
		return true;
	}
	public class InsDungeon
	{
		public int DungeonID;
		public int TileID;
		public List<NodeInfo> NodeInfos = new List<NodeInfo>();

		public class NodeInfo
		{
			public bool IsCleared = false;
			public int NodeIndex = -1;
			public TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile.sNodes.sNode 	TableNodeData = null;
		}

		public NodeInfo GetNodeInfo(int nodeIndex)
		{
			// Takes a 1-based position in NodeInfos. Because empty st slots are skipped when
			// filling, position 1 is the first non-empty slot: with st1 = 0 and st2 = 5,
			// GetNodeInfo(1) returns st2's node.
			if(nodeIndex > 0 && nodeIndex <= NodeInfos.Count)
				return NodeInfos[nodeIndex-1];

			return null;
		}
	}
	public InsDungeon GetInsDungeonInfo(int TileIndex)
	{
		InsDungeon ret = null;
		InsDungeonInfos.TryGetValue(TileIndex, out ret);
		return ret;
	}

	public void ClearInsDungeonInfo()
	{
		InsDungeonID = -1;
		InsDungeonInfos.Clear();
	}
	// 해당 진형이 있는지 체크 한다
	public bool GetFormationUsable(int InIndex) {
		// Indices at or past 32 return false instead of throwing.
		if(FormationInfo.Length > InIndex)
		{
			return FormationInfo[InIndex];
		}
		return false;
	}

	public int GetCurrentCost()	{ return GetCost(CurrentParty); }
	/// <summary>
	/// Sums the character table Cost of every non-empty slot; each hero must resolve, since its
	/// CharacterInfo is dereferenced directly.
	/// </summary>
	public int GetCost(int InParty) {
		int cost = 0;
		for(int Index = 0; Index < PartyInfos[InParty].PartyMembers.Length; Index++) {
			if(PartyInfos[InParty].PartyMembers[Index] != 0)
				cost += TGCharsTable.Instance.GetCharacter( TGHeroes.Instance.GetHero(PartyInfos[InParty].PartyMembers[Index]).CharacterInfo.CharacterID ).Cost;
		}
		return cost;
	}

	public int MasterTotalExp
	{
		get { return _MasterTotalExp;}
		// Keeps the old total in MasterPrevExp, then derives level, in-level exp, tier, cost cap
		// and point caps from the master table row for the new level.
		set { MasterPrevExp = _MasterTotalExp;
			  _MasterTotalExp = value;
			  _MasterLevel = GetLevelFromExp(MasterTotalExp);
			  // In-level exp is the total minus that level's ExpMin: a level whose ExpMin is 200
			  // with a total of 250 gives MasterExp 50.
			  _MasterExp = _MasterTotalExp - TGMasterTable.Instance.Masters[MasterLevel].ExpMin;
			  MasterTier = TGMasterTable.Instance.GetMaster(MasterLevel).Tier.Value;
			  MaxCost = TGMasterTable.Instance.GetMaster(MasterLevel).MaxCost;
			  MaxAPoint = TGMasterTable.Instance.GetMaster(MasterLevel).MaxAPoint;
			  MaxBPoint = TGMasterTable.Instance.GetMaster(MasterLevel).MaxBPoint;
			  isDirty = true;}
	}
	public int MasterExp
	{
		get { return _MasterExp; }
	}
	public int MasterLevel
	{
		get { return _MasterLevel; }
	}
	public int MasterGold
	{
		get { return _MasterGold;}
		set { _MasterGold = value; isDirty = true; }
	}

	/// <summary>
	/// Free stones are always counted; paid stones are counted only for the running platform's
	/// store, and any platform other than Android or iOS uses the TORVATRA balance.
	/// </summary>
	public int MasterSuperGodStone
	{
		get 
		{
			TGEnums.TGDevicePlatform platform = TGUtil.GetDevicePlatform();

			if(platform == TGEnums.TGDevicePlatform.Android)
				return _MasterFreeSuperGodStone + this._MasterAndroidSuperGodStone;
			else if(platform == TGEnums.TGDevicePlatform.iOS)
				return _MasterFreeSuperGodStone + this._MasterIOSSuperGodStone;

			return _MasterFreeSuperGodStone + this._MasterTORVATRASuperGodStone;
		}
	}
	public int MasterFreeSuperGodStone
	{
		get { return _MasterFreeSuperGodStone;}
		set { _MasterFreeSuperGodStone = value; isDirty = true;}
	}
	public int MasterTORVATRASuperGodStone
	{
		get { return _MasterTORVATRASuperGodStone;}
		set { _MasterTORVATRASuperGodStone = value; isDirty = true;}
	}
	public int MasterIOSSuperGodStone
	{
		get { return _MasterIOSSuperGodStone;}
		set { _MasterIOSSuperGodStone = value; isDirty = true;}
	}
	public int MasterAndroidSuperGodStone
	{
		get { return _MasterAndroidSuperGodStone;}
		set { _MasterAndroidSuperGodStone = value; isDirty = true;}
	}

	public int MasterDT
	{
		get { return _MasterDT; }
		set { _MasterDT = value; isDirty = true; }
	}

	public int MasterLT
	{
		get { return _MasterLT; }
		set { _MasterLT = value; isDirty = true; }
	}

	public int MasterFT
	{
		get { return _MasterFT; }
		set { _MasterFT = value; isDirty = true; }
	}
	
	public int MasterAT
	{
		get { return _MasterAT; }
		set { _MasterAT = value; isDirty = true; }
	}

	public int MasterET
	{
		get { return _MasterET; }
		set { _MasterET = value; isDirty = true; }
	}
	
	public void UpdateUserGoods(LitJson.JsonData userInfo)
	{
		// Only keys present in the JSON are applied; each goes through its setter, so any update
		// marks isDirty.
		if(userInfo.HasValue("gold")) MasterGold = (int)userInfo["gold"];
		if(userInfo.HasValue("dark_token")) MasterDT = (int)userInfo["dark_token"];
		if(userInfo.HasValue("light_token")) MasterLT = (int)userInfo["light_token"];
		if(userInfo.HasValue("fire_token")) MasterFT = (int)userInfo["fire_token"];
		if(userInfo.HasValue("aqua_token")) MasterAT = (int)userInfo["aqua_token"]; 
		if(userInfo.HasValue("earth_token")) MasterET = (int)userInfo["earth_token"]; 
		if(userInfo.HasValue("godstone")) MasterGodStone = (int)userInfo["godstone"];
		if(userInfo.HasValue("supergodstone")) MasterFreeSuperGodStone = (int)userInfo["supergodstone"];
		if(userInfo.HasValue("torvatra_supergodstone")) MasterTORVATRASuperGodStone = (int)userInfo["torvatra_supergodstone"];
		if(userInfo.HasValue("ios_supergodstone")) MasterIOSSuperGodStone = (int)userInfo["ios_supergodstone"];
		if(userInfo.HasValue("and_supergodstone")) MasterAndroidSuperGodStone = (int)userInfo["and_supergodstone"];
	}


	// 이후 제작 스톤이 마스터 구룹으로 변경됨
	public int MasterGodStone
	{
		get { return _MasterSeal;}
		set { _MasterSeal = value; isDirty = true; }
	}

	public int MaterialStorageExceed
	{
		get { return _MaterialStorageExceed; }
	}
	
	public int EquipStorageExceed
	{
		get { return _EquipStorageExceed; }
	}
	
	public int MaxUltiGuage
	{
		get { return TGHolyTownManager.Instance.UltiBonus + TGBattleconstsTable.Instance.MainConsts.UltimateSkill.GaugeMax; } // +구혼소 개조 보너스 합산
	}

	public int GetLevelFromExp(int Exp)
	{
		Dictionary<int, TGMasterTable.Master>.Enumerator it = TGMasterTable.Instance.Masters.GetEnumerator();

		// Returns the Index of the first table row, in dictionary order, whose inclusive ExpMin to
		// ExpMax range holds Exp.
		while(it.MoveNext()) {
			if(it.Current.Value.ExpMin <= Exp) {
				if(Exp <= it.Current.Value.ExpMax) {
					return it.Current.Value.Index;
				}
			}
		}
		// 0 when no row's range covers Exp, for example a negative value or one above the last
		// ExpMax.
		return 0;
	}


	public int MaxFollowCount		// 최대 친구(팔로우) 한도
	{
		get{ return TGEconomyconstsTable.Instance.MainConsts.FriendMaxCount.follow + TGHolyTownManager.Instance.FriendStorage; } // +구혼소 개조 보너스 합산
	}
	public int MaxFollowerCount		// 최대 팔로워 한도
	{
		get{ return TGEconomyconstsTable.Instance.MainConsts.FriendMaxCount.follower + TGHolyTownManager.Instance.FriendStorage; } // +구혼소 개조 보너스 합산
	}
	
	public void			Update() {
		if(APoint < MaxAPoint) {
			// A TimeSpan tick is 100 ns, so 600,000,000 ticks is one minute and the interval is
			// Stamina.Min minutes per regeneration step.
			var ticksPerUpdate = System.TimeSpan.FromTicks(TGEconomyconstsTable.Instance.MainConsts.Stamina.Min * 600000000L);
			System.DateTime nowTick = TGUtil.CurTime();
			System.TimeSpan APointTimer = nowTick - APointUpdateTime;

			// 업데이트 시간 동안 생성 된 포인트 개수
			var updatedPoint = (int)(APointTimer.Ticks / ticksPerUpdate.Ticks);

			// With a 5-minute interval and 17 minutes elapsed, updatedPoint is 3: APoint gains 3 ×
			// Quantity and the update time moves forward 15 minutes, so the leftover 2 minutes
			// carry into the next step.
			if (0 < updatedPoint)
			{
				APoint += updatedPoint * TGEconomyconstsTable.Instance.MainConsts.Stamina.Quantity;
				APointUpdateTime += System.TimeSpan.FromTicks(ticksPerUpdate.Ticks * updatedPoint);
			}
			// Caps the gain at the maximum; the update time is not moved to now, so the next frame
			// still measures from the last whole step.
			APoint = Mathf.Min (APoint, MaxAPoint);
		}

		if(BPoint < MaxBPoint) {
			var ticksPerUpdate = System.TimeSpan.FromTicks(TGEconomyconstsTable.Instance.MainConsts.Stamina.Min * 600000000L);
			System.DateTime nowTick = TGUtil.CurTime();
			System.TimeSpan BPointTimer = nowTick - BPointUpdateTime;

			// 업데이트 시간 동안 생성 된 포인트 개수
			var updatedPoint = (int)(BPointTimer.Ticks / ticksPerUpdate.Ticks);

			if (0 < updatedPoint)
			{
				BPoint += updatedPoint * TGEconomyconstsTable.Instance.MainConsts.Stamina.Quantity;
				BPointUpdateTime += System.TimeSpan.FromTicks(ticksPerUpdate.Ticks * updatedPoint);
			}
			BPoint = Mathf.Min (BPoint, MaxBPoint);
		}

		// Drops an equipped battle item once the bag no longer has it, so later code never uses a
		// stale item ID.
		if( BattleItems[0] != 0 && TGBagage.Instance.GetItem(BattleItems[0]) == null )
		    BattleItems[0] = 0;
		if( BattleItems[1] != 0 && TGBagage.Instance.GetItem(BattleItems[1]) == null )
		    BattleItems[1] = 0;
	}
	
	public void LateUpdate() {
		// Batches any number of setter calls within a frame into one top bar refresh; the flag
		// clears even when no top bar exists.
		if(isDirty == true) {
			if(TGUITopBar.Instance) TGUITopBar.Instance.UpdateTopBarResources();
			isDirty = false;
		}
	}
	
	public static bool CanUseDifficulty(int FieldIndex = -1)
	{
		// -1 means the field the player is on now.
		if(FieldIndex == -1)
			FieldIndex = TGMasterLocationInfo.Instance.CurFieldIndex;

		TGFieldsTable.Field field = TGFieldsTable.Instance.GetField(FieldIndex);
		if(field == null)
			return false;

		// A field whose unlocking quest is not found is treated as already unlocked.
		var quest = TGEventManager.Instance.GetQuest(field.OpenDiff.QuestIndex);
		if(quest == null)
			return true;

		// Unlocked when the quest is finished or its progress reaches the field's required value.
		if( quest.IsFinished() || quest.CurProgress >= field.OpenDiff.Progress )
			return true;

		return false;
	}
	public static bool CanUseHardDifficulty(int fieldindex) {
		// Hard mode requires every Stage node in every dungeon attached to this field to be
		// cleared on Normal; a field with no attached dungeons returns true.
		for (int i = 0; i < TGDungeonsTable.Instance.m_Dungeons.Count; i++) {
			var infos = TGDungeonsTable.Instance.m_Dungeons[i];
			if (infos.AttachField == fieldindex) {
				TGMassivedungeonfieldsTable.MassiveDungeonField dungeonField;
				dungeonField = TGMassivedungeonfieldsTable.Instance.GetMassiveDungeonField(infos.MassiveIndex);
				for (int j = 0; j < dungeonField.DungeonTiles.Count; j++) {
					for (int k = 0; k < dungeonField.DungeonTiles[j].Nodes.Nodes.Count; k++) {
						if (dungeonField.DungeonTiles [j].Nodes.Nodes [k].Type == TGEnums.NodeType.Stage) {
							var StageIndex = dungeonField.DungeonTiles [j].Nodes.Nodes [k].Value;
							var Stage = TGStagesTable.Instance.GetDiffStage (StageIndex, TGEnums.DungeonDifficulty.Normal);
							// Stage nodes that have no Normal stage are skipped instead of
							// blocking.
							if (Stage != null && !TGStageInfos.Instance.IsClearStage (Stage.Index))
								return false;
						}
					}
				}
			}
		}

		return true;
	}

	public static TGEnums.DungeonDifficulty GetCurrentDifficulty(int FieldIndex = -1)
	{
		if(FieldIndex == -1)
			FieldIndex = TGMasterLocationInfo.Instance.CurFieldIndex;

		// A locked field always reports Easy, whatever is saved.
		if(!CanUseDifficulty(FieldIndex))
			return TGEnums.DungeonDifficulty.Easy;

		int diff = PlayerPrefs.GetInt("FieldDiff_" + FieldIndex, 0);
		// The saved value is stored under a key like "FieldDiff_12"; values outside Easy to Hard
		// fall back to Easy.
		if(diff < 0 || diff > (int)TGEnums.DungeonDifficulty.Hard) return TGEnums.DungeonDifficulty.Easy;
		return (TGEnums.DungeonDifficulty)diff;
	}

	public static void SetDifficulty(int FieldIndex, TGEnums.DungeonDifficulty InDifficulty)
	{
		// Saves immediately, then notifies only the first active field manager of the three.
		PlayerPrefs.SetInt("FieldDiff_" + FieldIndex, (int)InDifficulty);
		PlayerPrefs.Save();
		if(TGField.Instance) {
			TGField.Instance.OnDiffiCultyChanged( InDifficulty );
		}
		else if(TGDungeonField.Instance) {
			TGDungeonField.Instance.OnDiffiCultyChanged( InDifficulty );
		}
		else if(TGMDungeonField.Instance) {
			TGMDungeonField.Instance.OnDiffiCultyChanged( InDifficulty );
		}
	}

	public class CurrentEvent
	{
		public TGEnums.TimeEventType Type;
		public long AreaType;
		public System.DateTime StartTime;
		public System.DateTime EndTime;
		public string Desc;
		public int Value = 100;
	}
	/// <summary>
	/// Replaces the whole event list with the parsed array. Value keeps its default of 100 because
	/// the JSON does not supply it, and a badly formatted date makes DateTime.Parse throw.
	/// </summary>
	public void SetCurrentEvent(string InJson)
	{
		LitJson.JsonData json = LitJson.JsonMapper.ToObject(InJson);
		
		CurrentEvents.Clear();
		
		for(int i = 0; i < json.Count; i++)
		{
			CurrentEvent newEvent = new CurrentEvent();
			
			newEvent.Type = (TGEnums.TimeEventType)(int)json[i]["type"];
			newEvent.AreaType = (long)json[i]["areatype"];
			newEvent.StartTime = System.DateTime.Parse((string)json[i]["starttime"]);
			newEvent.EndTime = System.DateTime.Parse((string)json[i]["endtime"]);
			newEvent.Desc = (string)json[i]["title"];
			
			CurrentEvents.Add(newEvent);
		}
	}

	// 타입이 있는 이닛트만
	public bool HasEventAreaType(TimeEventAreaType eventAreaType, TGEnums.TimeEventType eventType)
	{
		for(int i = 0; i < CurrentEvents.Count; i++)
		{
			if(CurrentEvents[i].StartTime < TGUtil.CurTime() && CurrentEvents[i].EndTime > TGUtil.CurTime())
			{
				// An event matches when any of its area bits overlaps the query: an AreaType of
				// Field1 | Hero matches a query for Hero.
				long b = CurrentEvents [i].AreaType;
				if ((b & (long)eventAreaType) > 0 && CurrentEvents[i].Type == eventType) {
					return true;
				}
			}
		}
		
		return false;
	}

	public TimeEventAreaType GetTimeEventAreaType(int index)
	{
		// Index ranges 7100–7799 and 10400–10999 are weekly; the fixed IDs below map to Hero,
		// Formation, Equip or Gold, and any other index is checked against the stage table.
		if(index >= 7100 && index < 7800) return TimeEventAreaType.Weekly;
		if(index >= 10400 && index <= 10999) return TimeEventAreaType.Weekly;

		switch (index) {
		case 1000:
		case 1001:
		case 1002:
		case 1003:
		case 1004:
			
			return TimeEventAreaType.Hero;
		case 2000:
		case 2001:
		case 2002:
		case 2003:
		case 2004:
			
			return TimeEventAreaType.Formation;
		case 3000:
		case 3001:
		case 3002:
		case 3003:
		case 3004:
			
			return TimeEventAreaType.Equip;
		case 4000:
		case 4001:
		case 4002:
		case 4003:
		case 4004:
			
			return TimeEventAreaType.Gold;
		default:

			// Only roaming stages count as field events; every other index gives None.
			TGStagesTable.Stage stage = TGStagesTable.Instance.GetStage(index);
			
			if(stage != null && stage.Type == TGEnums.DungeonTypes.Roaming)
				return TimeEventAreaType.FieldEvent;
			break;
		
		}

		return TimeEventAreaType.None;
	}
	// 타입이 있는 이닛트만
	public bool HasEventType(TGEnums.TimeEventType eventType)
	{
		for(int i = 0; i < CurrentEvents.Count; i++)
		{
			// An event counts as active only strictly between its start and end times, so neither
			// boundary moment counts.
			if(CurrentEvents[i].StartTime < TGUtil.CurTime() && CurrentEvents[i].EndTime > TGUtil.CurTime())
			{
				if(CurrentEvents[i].Type == eventType)
					return true;
			}
		}
		
		return false;
	}

	public List<CurrentEvent> GetActiveEvents()
	{
		List<CurrentEvent> retEvents = new List<CurrentEvent>();

		for(int i = 0; i < CurrentEvents.Count; i++)
		{
			// Uses the same strict window as HasEventType and returns a new list, so callers can
			// change it without touching CurrentEvents.
			if(CurrentEvents [i].StartTime < TGUtil.CurTime() && CurrentEvents[i].EndTime > TGUtil.CurTime())
			{
				retEvents.Add(CurrentEvents [i]);
			}
		}

		return retEvents;
	}

/// <summary>
/// Coroutine that fills LimitShopInfo, either from JSON text passed in or by requesting it from the
/// server and waiting. It writes to Instance rather than to this component.
/// </summary>
public IEnumerator		OnLimitInfo( LitJson.JsonData RecvJsonData = null )
	{
		bool isOK = false;
		LitJson.JsonData shopDatas = null;
		if( RecvJsonData == null )
		{
			// The callback sets isOK even when "ret" is false, so the wait below always ends once
			// a response arrives and leaves shopDatas null.
			TGWWW.Instance.RequestHttp(new TGPacketGetLimitedShop(), 
				delegate(bool r, LitJson.JsonData j) {
					if((bool)j["ret"]) {
						if(j.HasValue("shopDatas"))
							shopDatas = LitJson.JsonMapper.ToObject((string)j["shopDatas"]);
					}
					isOK = true;
				}, true); 
		}
		else
		{
			shopDatas = LitJson.JsonMapper.ToObject( (string)RecvJsonData );
			isOK = true;
		}

		// Yields one frame at a time until the data is ready; on the passed-in path this loop
		// never runs.
		while(!isOK)
			yield return null;
		
		// The old entries are cleared even when no new data arrived, so a failed request empties
		// the shop list.
		Instance.LimitShopInfo.Clear();
		
		if( shopDatas != null )
		{
			for(int i = 0; i < shopDatas.Count; i++)
			{
				// Entries are keyed by their index field; a repeated index makes Dictionary.Add
				// throw. isdel becomes true for any non-zero value.
				Instance.LimitShopInfo.Add((int)shopDatas[i]["index"],
				                           new TGMasterInfos.cLimitShopInfo((int)shopDatas[i]["id"],(int)shopDatas[i]["index"],(int)shopDatas[i]["type"],(string)shopDatas[i]["title"],(int)shopDatas[i]["max_count"],(int)shopDatas[i]["count"], 
				                                                            System.DateTime.Parse((string)shopDatas[i]["start_time"]), System.DateTime.Parse((string)shopDatas[i]["end_time"]),  System.Convert.ToBoolean((int)shopDatas[i]["isdel"])));
			}
		}
		yield return null;
	}
	public class cLimitShopInfo
	{
		public int id;
		public int index;
		public int type;
		public string title;
		public int MaxCount;
		public int count;
		public System.DateTime StartTime;
		public System.DateTime EndTime;
		public bool isDel;
		
		/// <summary>
		/// Plain holder for one limited shop entry; the constructor copies each argument into its
		/// field and does no checking.
		/// </summary>
		public cLimitShopInfo(int _id, int _index, int _type, string _title, int _MaxCount, int _count, System.DateTime _StartTime, System.DateTime _EndTime, bool _isDel)
		{
			this.id = _id;
			this.index = _index;
			this.type = _type;
			this.title = _title;
			this.MaxCount = _MaxCount;
			this.count = _count;
			this.StartTime = _StartTime;
			this.EndTime = _EndTime;
			this.isDel = _isDel;
		}
	}
	
	/// <summary>
	/// Static, so it is shared by all instances and Awake does not reset it.
	/// </summary>
	public static string	TORVATRANick = string.Empty;
}
