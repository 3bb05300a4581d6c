/*
 * Holds the game-server endpoint for the running build and answers the related URL queries, all
 * chosen by TGGlobal.ServerType. Awake registers the component as the weakly held Instance and
 * then overwrites the address and port fields using GetGameServerAddr. The static helpers read the
 * server type again on each call, so they work without an instance. For non-AWS types the login
 * address is built from the game-server address, so changing one type's game address changes both.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class RalnoNorInterface : MonoBehaviour
{
	[System.NonSerialized][HideInInspector] public string		_ServerDomain			= "game-server.example";
	/// <summary>
	/// Kept only when ServerType matches no branch in Awake; every listed type replaces this and
	/// the port.
	/// </summary>
	[System.NonSerialized][HideInInspector] public string		_ServerIP				= "203.0.113.10";
	[System.NonSerialized][HideInInspector] private int			_ServerPort				= 10000;

	/// <summary>
	/// Held weakly, so Instance gives null before any Awake has run, and this reference alone does
	/// not keep the component from being collected.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	public string ServerDomain
	{
		get { return _ServerDomain; }
	}

	public string ServerIP
	{
		get { return _ServerIP; }
	}

	public int ServerPort
	{
		get { return _ServerPort; }
	}

	public void PacketLog(string Message)
	{
		TGLogHandler.DebugLog(Message);
	}

	public static RalnoNorInterface Instance
	{
		get
		{
			return (RalnoNorInterface)s_Instance.Target;
		}
	}
		
	void Awake()
	{
		// Registers before choosing the endpoint, so Instance is set from here on; a later Awake
		// on another copy replaces it.
		s_Instance.Target = this; 

		#region Server Url 설정
		if(TGGlobal.ServerType == TGGlobal.TGServerType.AWS)
		{
			_ServerIP 				= GetGameServerAddr();
			// AWS is the only type using 10001; every other listed type uses 10100.
			_ServerPort 			= 10001;
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.MINONO_TEST)
		{
			_ServerIP 				= GetGameServerAddr();
			_ServerPort 			= 10100;
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.MINONO_STAGING)
		{
			_ServerIP 				= GetGameServerAddr();
			_ServerPort 			= 10100;
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.AMAZON)
		{
			_ServerIP 				= GetGameServerAddr();
			_ServerPort 			= 10100;
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.NARO_SERVER)
		{
			_ServerIP				= GetGameServerAddr();
			_ServerPort 			= 10100;
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.MRH_SERVER)
		{
			_ServerIP				= GetGameServerAddr();
			_ServerPort 			= 10100;
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.LOCAL_SERVER)
		{
			_ServerIP				= GetGameServerAddr();
			_ServerPort 			= 10100;
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.TOG_SERVER)
		{
			_ServerIP				= GetGameServerAddr();
			_ServerPort 			= 10100;
		}
		#endregion
	}
		
		

	public static string GetGameServerAddr()
	{
		if(TGGlobal.ServerType == TGGlobal.TGServerType.AWS)
		{
			return "game-lb.example";
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.MINONO_TEST)
		{
			return "203.0.113.11";
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.MINONO_STAGING)
		{
			return "203.0.113.12";
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.AMAZON)
		{
			return "203.0.113.13";
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.NARO_SERVER)
		{
			return "192.168.112.18";
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.MRH_SERVER)
		{
			return "192.168.112.34";
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.LOCAL_SERVER)
		{
			return "127.0.0.1";
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.TOG_SERVER)
		{
			return "192.168.112.112";
		}
		// Unlisted server types get an empty address.
		return string.Empty;
	}
		

	public static string GetLoginServerAddr()
	{
		if(TGGlobal.ServerType == TGGlobal.TGServerType.AWS)
		{
			return "http://login-lb.example";
		}
		return "http://" + GetGameServerAddr() + ":19000";
	}

	public static string GetCautionUrl()
	{
		if(TGGlobal.ServerType == TGGlobal.TGServerType.AWS)
		{
			return "http://notice-cdn.example/notice/";
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.MINONO_TEST)
		{
			return "http://notice-cdn.example/notice_test/";
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.MINONO_STAGING)
		{
			return "http://notice-cdn.example/notice_staging/";
		}
		// Every type other than AWS, MINONO_TEST and MINONO_STAGING falls back to the test notice
		// path.
		return "http://notice-cdn.example/notice_test/";
	}

	public static List<string> GetDownloadUrl()
	{
		// Each branch adds exactly one entry, so the list always holds one element; all unlisted
		// types share the final branch.
		List<string> urlList = new List<string>();

		if(TGGlobal.ServerType == TGGlobal.TGServerType.AWS)
		{
			urlList.Add("http://files-live.example/game_files");
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.MINONO_TEST)
		{
			urlList.Add("http://files-test.example/game_files");
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.MINONO_STAGING)
		{
			urlList.Add("http://files.example/cdn_staging/gamefiles/");
		}
		else if(TGGlobal.ServerType == TGGlobal.TGServerType.AMAZON)
		{
			urlList.Add("http://files.example/cdn_amazon/gamefiles");
		}
		else
		{
			urlList.Add("http://files.example/cdn_amazon_dev/gamefiles");
		}


		return urlList;
	}
	
}
