using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// The player's friends: follows, followers and pairs (Friends, by user uid), the recommended
/// users, the last search result and the scripted event friends. It sends the follow packets and
/// keeps the lists in step with the server's answers. It sits with the game's other managers;
/// Instance is set when it wakes.
/// </summary>
public class TGUserManager : MonoBehaviour
{
	public delegate void FriendPacketCallback(bool Success);
	public delegate void FollowPacketCallback(bool Success, TGUserData InUserData);

	static TGUserManager s_Instance;

	public static TGUserManager Instance
	{
		get { return s_Instance; }
	}

	void Awake()
	{
		s_Instance = this;
	}

	void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	public Dictionary<long, TGUserData> Friends = new Dictionary<long, TGUserData>();
	public Dictionary<long, TGUserData> RecommendedFriends = new Dictionary<long, TGUserData>();
	public Dictionary<long, TGUserData> SearchList = new Dictionary<long, TGUserData>();
	public List<TGUserData> EventFriends = new List<TGUserData>();
	public TGUserData CurrentEventFriend;

	#region Lists
	public void AddFriend(TGUserData InUserData)
	{
		Friends[InUserData.UserUID] = InUserData;
	}

	public void RemoveFriend(TGUserData InUserData)
	{
		Friends.Remove(InUserData.UserUID);
	}

	public TGUserData GetFriend(long InUserUID)
	{
		TGUserData user;
		Friends.TryGetValue(InUserUID, out user);
		return user;
	}

	public TGUserData GetRecommendedUser(long InUserUID)
	{
		TGUserData user;
		RecommendedFriends.TryGetValue(InUserUID, out user);
		return user;
	}

	/// <summary>
	/// The users whose moves the world scenes show: the friends.
	/// </summary>
	public Dictionary<long, TGUserData> GetMoveSyncChars()
	{
		return Friends;
	}

	/// <summary>
	/// How many the player follows and how many follow the player; a pair counts in both.
	/// </summary>
	public void UpdateFollowFollowerCnt(out int OutFollow, out int OutFollower)
	{
		OutFollow = 0;
		OutFollower = 0;
		foreach (TGUserData user in Friends.Values)
		{
			if (user.HelperType == TGEnums.TGHelperType.Follow || user.HelperType == TGEnums.TGHelperType.Pair)
				OutFollow++;
			if (user.HelperType == TGEnums.TGHelperType.Follower || user.HelperType == TGEnums.TGHelperType.Pair)
				OutFollower++;
		}
	}

	/// <summary>
	/// A user as the server sends one: uid, nick, masterexp, and when present the shown hero
	/// (hero, hero JSON), its equipment (equipitem) and whether the user is online (is_online).
	/// </summary>
	public TGUserData decryptUserDataUserData(JsonData InUserInfo)
	{
		TGUserData user = new TGUserData();
		user.UserUID = (long)InUserInfo["uid"];
		user.nickName = (string)InUserInfo["nick"];
		user.MasterExp = (int)InUserInfo["masterexp"];

		if (InUserInfo.HasValue("hero"))
		{
			user.StrHero = (string)InUserInfo["hero"];
			JsonData hero = JsonMapper.ToObject(user.StrHero);
			user.DefaultCharacter = (int)hero["characterindex"];
			user.CharacterExp = (int)hero["exp"];
		}
		if (InUserInfo.HasValue("equipitem"))
			user.CharacterItems = (string)InUserInfo["equipitem"];
		if (InUserInfo.HasValue("is_online"))
			user.IsOnline = (int)InUserInfo["is_online"] == 1;

		user.LastUpdateTime = TGUtil.CurTime();
		return user;
	}

	/// <summary>
	/// The users of InRecv[InKey], a JSON list of users in a string.
	/// </summary>
	List<TGUserData> DecryptUsers(JsonData InRecv, string InKey)
	{
		List<TGUserData> users = new List<TGUserData>();
		if (!InRecv.HasValue(InKey))
			return users;

		JsonData list = JsonMapper.ToObject((string)InRecv[InKey]);
		for (int i = 0; i < list.Count; i++)
			users.Add(decryptUserDataUserData(list[i]));
		return users;
	}
	#endregion

	#region Requests
	TGUserData FindUser(long InUserUID)
	{
		TGUserData user;
		if (Friends.TryGetValue(InUserUID, out user)) return user;
		if (RecommendedFriends.TryGetValue(InUserUID, out user)) return user;
		if (SearchList.TryGetValue(InUserUID, out user)) return user;
		return null;
	}

	/// <summary>
	/// Follows a user: a follower becomes a pair, anyone else a follow.
	/// </summary>
	public void ReqOnFollow(long InUserUID, FollowPacketCallback InCallback)
	{
		TGWWW.Instance.RequestHttp(new TGPacketAddFollow(InUserUID), (bool Success, JsonData Recv) =>
		{
			TGUserData user = FindUser(InUserUID);
			if (Success && user != null)
			{
				user.HelperType = user.HelperType == TGEnums.TGHelperType.Follower ? TGEnums.TGHelperType.Pair : TGEnums.TGHelperType.Follow;
				user.CreateTime = TGUtil.CurTime();
				AddFriend(user);
			}
			if (InCallback != null)
				InCallback(Success, user);
		}, true);
	}

	/// <summary>
	/// Stops following a user: a pair stays a follower, a follow is dropped.
	/// </summary>
	public void ReqOnUnFollow(long InUserUID, FollowPacketCallback InCallback)
	{
		TGWWW.Instance.RequestHttp(new TGPacketRemoveFollow(InUserUID), (bool Success, JsonData Recv) =>
		{
			TGUserData user = GetFriend(InUserUID);
			if (Success && user != null)
			{
				if (user.HelperType == TGEnums.TGHelperType.Pair)
					user.HelperType = TGEnums.TGHelperType.Follower;
				else
					RemoveFriend(user);
			}
			if (InCallback != null)
				InCallback(Success, user);
		}, true);
	}

	/// <summary>
	/// Removes a follower: a pair stays a follow, a follower is dropped.
	/// </summary>
	public void ReqOnUnFollower(long InUserUID, FollowPacketCallback InCallback)
	{
		TGWWW.Instance.RequestHttp(new TGPacketRemoveFollower(InUserUID), (bool Success, JsonData Recv) =>
		{
			TGUserData user = GetFriend(InUserUID);
			if (Success && user != null)
			{
				if (user.HelperType == TGEnums.TGHelperType.Pair)
					user.HelperType = TGEnums.TGHelperType.Follow;
				else
					RemoveFriend(user);
			}
			if (InCallback != null)
				InCallback(Success, user);
		}, true);
	}

	/// <summary>
	/// Refreshes the followers (followers, a JSON list of users) in Friends.
	/// </summary>
	public void ReqOnGetFollowers(FriendPacketCallback InCallback = null)
	{
		TGWWW.Instance.RequestHttp(new TGPacketGetFollowers(), (bool Success, JsonData Recv) =>
		{
			if (Success)
			{
				foreach (TGUserData follower in DecryptUsers(Recv, "followers"))
				{
					TGUserData user = GetFriend(follower.UserUID);
					if (user != null && user.HelperType == TGEnums.TGHelperType.Follow)
						user.HelperType = TGEnums.TGHelperType.Pair;
					else if (user == null)
					{
						follower.HelperType = TGEnums.TGHelperType.Follower;
						AddFriend(follower);
					}
				}
			}
			if (InCallback != null)
				InCallback(Success);
		}, true);
	}

	/// <summary>
	/// Replaces the recommended users (recommended_follows, a JSON list of users).
	/// </summary>
	public void ReqOnGetRecommenedFollows(FriendPacketCallback InCallback = null)
	{
		TGWWW.Instance.RequestHttp(new TGPacketGetRecommenedFollows(), (bool Success, JsonData Recv) =>
		{
			if (Success)
			{
				RecommendedFriends.Clear();
				foreach (TGUserData user in DecryptUsers(Recv, "recommended_follows"))
					RecommendedFriends[user.UserUID] = user;
			}
			if (InCallback != null)
				InCallback(Success);
		}, true);
	}

	/// <summary>
	/// Replaces SearchList with the users whose nickname the server matched (friend_infos).
	/// </summary>
	public void ReqOnFindFriends(string InNickname, FriendPacketCallback InCallback)
	{
		TGWWW.Instance.RequestHttp(new TGPacketFindFriends(InNickname), (bool Success, JsonData Recv) =>
		{
			SearchList.Clear();
			if (Success)
			{
				foreach (TGUserData user in DecryptUsers(Recv, "friend_infos"))
				{
					TGUserData friend = GetFriend(user.UserUID);
					SearchList[user.UserUID] = friend != null ? friend : user;
				}
			}
			if (InCallback != null)
				InCallback(Success);
		}, true);
	}

	/// <summary>
	/// Visits a friend's holy town: its owner, buildings and heroes, then the holy town scene.
	/// </summary>
	public void ReqFriendTownInfo(long InUserUID)
	{
		TGWWW.Instance.RequestHttp(new TGPacketGetFriendTownInfo(InUserUID), (bool Success, JsonData Recv) =>
		{
			if (!Success)
				return;

			TGHolyTownManager.Instance.DecryptFriendBuildingDatas((string)Recv["friend_info"], (string)Recv["buildings"], (string)Recv["heroes"]);
			TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_HOLYTOWN));
		}, true);
	}
	#endregion

	#region Event friends
	/// <summary>
	/// Rebuilds the event friends from the event friend actors' events.
	/// </summary>
	public void RefreshEventFriends()
	{
		EventFriends.Clear();

		Dictionary<long, List<TGEventActor>> actors = TGEventManager.Instance.GetEventActors(TGEventActor.EventActorType.EventFriend);
		if (actors == null)
			return;

		foreach (List<TGEventActor> list in actors.Values)
		{
			for (int i = 0; i < list.Count; i++)
				list[i].ProcessEventImmediately();
		}
	}

	/// <summary>
	/// A scripted helper: character InCharIndex at level InLevel, keyed by its character index.
	/// </summary>
	public void AddEventFriends(int InCharIndex, int InLevel)
	{
		TGCharsTable.Character table = TGCharsTable.Instance.GetCharacter(InCharIndex);
		if (table == null || EventFriends.Exists(f => f.DefaultCharacter == InCharIndex))
			return;

		TGUserData user = new TGUserData();
		user.UserUID = InCharIndex;
		user.EventCharacter = true;
		user.nickName = table.NameSID;
		user.DefaultCharacter = InCharIndex;
		if (InLevel > 0)
			user.CharacterExp = TGCharexpsTable.Instance.ExpTables[table.GrowthType].Lvs[InLevel - 1].ExpMin;
		EventFriends.Add(user);
	}

	/// <summary>
	/// The event friend of character InCharIndex joins the party as its helper.
	/// </summary>
	public void AddFollowParty(int InCharIndex)
	{
		CurrentEventFriend = EventFriends.Find(f => f.DefaultCharacter == InCharIndex);
	}
	#endregion
}
