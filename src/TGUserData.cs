/*
 * Holds one user's profile state, including helper type, location, notification flags and
 * character data. RemainTime and UsableBattle derive the helper-summon cooldown from UseBattleTime
 * and a configured cooldown in minutes. CharacterInfo is built on first access and cached. It is
 * parsed from the StrHero JSON, or built from DefaultCharacter and CharacterExp when StrHero is
 * empty. Because of the cache, changes to StrHero or CharacterExp after that first read are not
 * reflected.
 */
using System;
using UnityEngine;
using LitJson;

public class TGUserData
{	
	public uint ClientID = 0;
    public long UserUID = -1;
	public bool IsOnline = false;
	public string nickName = string.Empty;

	// 조력자
	public TGEnums.TGHelperType HelperType = TGEnums.TGHelperType.None;
	public DateTime LastUpdateTime = DateTime.MinValue;
	
	public int CharacterExp = 0;
	public string CharacterItems = string.Empty;

	public string StrHero = string.Empty;
	/// <summary>
	/// -1 means unset; the getter then stores and returns TGGlobal.KailCharacterIndex.
	/// </summary>
	private int mDefaultCharacter = -1;

	public int DefaultCharacter
	{
		get
		{
			if (mDefaultCharacter == -1)
				mDefaultCharacter = TGGlobal.KailCharacterIndex;

			return mDefaultCharacter;
		}
		set
		{
			mDefaultCharacter = value;
		}
	}

	public bool isTown = false;
	public Int64 townLocation = 0;
	
	public bool isDungeon = false;
	public int dungeonLocation = 0;

    public int fieldIndex = 0;
    public int fieldlocation = 0;

	public int rotation = 0;

	public int MasterExp = 0;

    #region 알리미
    // 출전 여부
	public bool UseBattle = false;
    public DateTime UseBattleTime = DateTime.MinValue;
	public bool SendPoint = false;
	public bool getUserLocationData = false;
    public DateTime SendPointTime = DateTime.MinValue;

	public bool EventCharacter = false;
    #endregion

    // 유저 데이터 등록 시간
	public DateTime CreateTime = DateTime.MinValue;

	private TGCharacterInfo mCharacterInfo = null;
	
	public TimeSpan RemainTime
	{
		get
		{
			DateTime curTime = TGUtil.CurTime();
			TimeSpan span = curTime - UseBattleTime;

			// Example: with a 30-minute cooldown and a last use 10 minutes ago, this returns 20
			// minutes; 40 minutes ago gives -10 minutes.
			return TimeSpan.FromTicks(TGEconomyconstsTable.Instance.MainConsts.HelperSummon.Cooltime * TimeSpan.TicksPerMinute) - span;
		}
	}

	public bool UsableBattle
	{
		get
		{
			// A remaining time of exactly zero still counts as unusable while UseBattle is true.
			if (RemainTime.Ticks < 0 || UseBattle == false)
			{
				return true;
			}

			return false;
		}
	}

	public bool IsAvailableBattle(TGEnums.CharFormationTypes InType)
	{
		// Goes through the CharacterInfo property, so this can trigger the lazy build.
		return CharacterInfo.IsAvailableBattle(InType);
	}

	public TGCharacterInfo CharacterInfo
	{
		get
		{
			if (mCharacterInfo == null)
			{
                JsonData charData = JsonMapper.ToObject(StrHero);
                if (charData != null && !string.IsNullOrEmpty(StrHero))
                {
                    int[] talentPoints = new int[5];
                    for (int i = 0; i < 5; ++i)
                    {
                        // Talent points come from the five keys "tpoint0" to "tpoint4".
                        talentPoints[i] = (int)charData["tpoint" + i.ToString()];
                    }

                    mCharacterInfo = new TGCharacterInfo((int)charData["characterindex"], (int)charData["exp"],
                        (int)charData["friendship"], 0, 0, 0, (int)charData["upgrade"], (long)charData["texp"],
                        (int)charData["overlap"], talentPoints, true);
                }
                else
                {
                    // The fallback uses the default character and plain experience, with no talent
                    // points.
                    mCharacterInfo = new TGCharacterInfo(DefaultCharacter, CharacterExp, 0, 0, 0, 0, 0, 0, 0, null, true);
                }
			}

			return mCharacterInfo;
		}
	}
}
