/*
 * Keeps the mailbox contents as Post objects and fills them from server JSON. RequestGiftInfo asks
 * for the whole list, and OnRecvGetPostAll replaces PostList with the reply. AddPost inserts a
 * single post parsed from a JSON string. Both parsers map the same fields except the user ID,
 * which AddPost reads from "userid" and the list reply from "uid".
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using LitJson;


/// <summary>
/// Client copy of the mailbox, keyed by post ID; Instance is held weakly, like RalnoNorInterface.
/// </summary>
public class TGPostGift : MonoBehaviour
{
	public class Post
	{
		public string Title;
		public long PostID;
		public long UserID;
		public long SenderID;
		public string SenderNick;
		public int Type;
		public int Value;
		public int Quantity;
		public string Message;
		public int IsRead;
		public int IsNew;
		public int IsDel;
		public string RegistTime;
		public string ExpireTime;
	}

	public Dictionary<long, Post> PostList = new Dictionary<long, Post>();
	private static WeakReference	s_Instance = new WeakReference(null);
	void Awake()
	{
		s_Instance.Target = this;
	}

	public void Reset()
	{
		PostList.Clear ();
	}
	public void AddPost(string InPost)
	{
		JsonData jsonData = JsonMapper.ToObject (InPost);

		Post post = new Post ();
		post.Title			= jsonData ["title"].ToString ();
		post.PostID			= (long)jsonData ["post_id"];
		post.UserID			= (long)jsonData ["userid"];
		post.SenderID		= (long)jsonData ["sender_id"];
		post.SenderNick		= jsonData ["sender_nick"].ToString ();
		post.Type			= (int)jsonData ["type"];
		post.Value			= (int)jsonData ["value"];
		post.Quantity		= (int)jsonData ["quantity"];
		post.Message		= jsonData ["message"].ToString();
		post.IsRead			= (int)jsonData ["isread"];
		post.IsNew			= (int)jsonData ["isnew"];
		post.IsDel			= (int)jsonData ["isdel"];
		post.RegistTime		= jsonData ["regist_time"].ToString ();
		post.ExpireTime		= jsonData ["expire_time"].ToString ();

		// Dictionary.Add throws on a post ID that is already present, so adding the same post
		// twice without Reset fails.
		PostList.Add(post.PostID, post);
	}

	public void RequestGiftInfo()
	{
		// ★ 서버요구사항 : 패킷을 보낼때는 모두 RequestHttp함수를 사용해 패킷을 보낸다.
		TGWWW.Instance.RequestHttp( new TGPacketGetPostAll(),
		                           new TGWWW.OnResponseDelegate( OnRecvGetPostAll ),
		                           true );
	}

	/// <summary>
	/// Does nothing on failure or a false ret, leaving the previous list in place.
	/// </summary>
	public void OnRecvGetPostAll( bool Success, JsonData Recv )
	{
		if(Success && (bool)Recv["ret"])
		{
			
			// Clears first so the reply fully replaces the list; the same post ID appearing twice
			// in one reply would still throw on Add.
			TGPostGift.Instance.PostList.Clear ();
			
			// Re-parses the posts array from its text form before indexing into it.
			JsonData posts = JsonMapper.ToObject(Recv["posts"].ToString());
			for(int i=0;  i < posts.Count; i++)
			{
				Post post = new Post ();
				post.Title			= posts [i]["title"].ToString ();
				post.PostID			= (long)posts [i]["post_id"];
				post.UserID			= (long)posts [i]["uid"];
				post.SenderID		= (long)posts [i]["sender_id"];
				post.SenderNick		= posts [i]["sender_nick"].ToString ();
				post.Type			= (int)posts [i]["type"];
				post.Value			= (int)posts [i]["value"];
				post.Quantity		= (int)posts [i]["quantity"];
				post.Message		= posts [i]["message"].ToString();
				post.IsRead			= (int)posts [i]["isread"];
				post.IsNew			= (int)posts [i]["isnew"];
				post.IsDel			= (int)posts [i]["isdel"];
				post.RegistTime		= posts [i]["regist_time"].ToString ();
				post.ExpireTime		= posts [i]["expire_time"].ToString ();

				TGPostGift.Instance.PostList.Add(post.PostID, post);
			}
			if(TGUIHome.Instance)
			{
				// The home UI count is the number of posts in this reply.
				TGUIHome.Instance.GiftCntSet(posts.Count);
				TGUIHome.Instance.AchievementsCntSet(); //업적2차 추가
			}
		}
	}

	public static TGPostGift Instance { get { return (TGPostGift)s_Instance.Target;  } }
}
