/*
 * Holds the arena opponent: nickname, name, rating, characters keyed by spawn ID and party layout.
 * It is reached through a singleton that is found lazily.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGArenaManager : MonoBehaviour {
    public string EnemyNick     = string.Empty;
    public string EnemyName     = string.Empty;

    public int EnemyRating;
    public Dictionary<long, TGCharacterInfo>    CharInfos   = new Dictionary<long, TGCharacterInfo>();
    public TGMasterInfos.PartyInfo          PartyInfo   = new TGMasterInfos.PartyInfo();

    private static TGArenaManager s_Instance;

    public void  Reset()
    {
        CharInfos.Clear();
        // A Leader of -1 and zeroed member slots mark an empty party; the name and rating fields
        // are left unchanged.
        PartyInfo.Leader    = -1;
        for(int i = 0; i < PartyInfo.PartyMembers.Length; ++i)
            PartyInfo.PartyMembers[i]   = 0;
    }
    
	//--[ Static Methods ]-------------------------
	public static TGArenaManager Instance
    {
        get
        {
			if(s_Instance == null)
            {
				s_Instance = FindObjectOfType(typeof(TGArenaManager)) as TGArenaManager;
				if(s_Instance)
                    s_Instance.Init();
			}

            return s_Instance;
        }
    }

    private void Init()
    {
    }

    public TGCharacterInfo GetArenaCharacter(long InSpawnID)
    {
        // Throws KeyNotFoundException when the spawn ID has no entry.
        return CharInfos[InSpawnID];
    }
}
