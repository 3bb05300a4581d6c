/*
 * Static helpers for a Unity/NGUI game client, built around a few pieces of shared state: two
 * scratch StringBuilders used by the rarity and text-substitution methods, a server-synced clock
 * that CurTime advances from the moment InitServerTime was called, and caches of wait objects and
 * analytics tokens. Most methods are lookups that turn enum values, rarities or table rows into
 * sprite names, localization keys or colour-tagged NGUI strings, and most of them return an empty
 * string for an input they do not list. The coroutine helpers run on TGLoader or TGSceneManager
 * and wait for asset loads or tweens before touching their targets. The push-notification methods
 * read CurTime together with master and town state, work out how long remains until a resource
 * refills or a timer ends, and schedule local notifications at device time plus that gap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TGUtil
{
	/// <summary>
	/// Scratch buffer for GetRarityString, GetRarity and ParseString. Each of them sets Length to 0
	/// before writing and returns ToString(), so the string a caller gets does not change when the
	/// buffer is reused. ParseString keeps its text in sb1 while it runs, and none of the methods
	/// it calls write to sb1.
	/// </summary>
	public static StringBuilder sb1 = new StringBuilder();
	/// <summary>
	/// Scratch buffer used only by the nickname substitution methods to build the replacement text.
	/// It is kept apart from sb1 because those methods run while ParseString is holding its text in
	/// sb1.
	/// </summary>
	public static StringBuilder sb2 = new StringBuilder();
	
    /// <summary>
    /// Searches parent and all its descendants, including inactive ones because of the true
    /// argument, and returns the first Transform whose name matches exactly, in the order
    /// GetComponentsInChildren yields them. The parent itself is part of that list, so it can be
    /// returned when its own name matches. Returns null when nothing matches.
    /// </summary>
    public static GameObject GetChild(Transform parent, string name)
    {
        foreach (Transform child in parent.GetComponentsInChildren<Transform>(true))
        {
            if (child.name.Equals(name))
            {
                return child.gameObject;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Two-stage lookup: it first finds the first node named parentName anywhere under own,
    /// including own and inactive nodes, and then searches only under that node for name. When
    /// several nodes share parentName, only the first one found is searched, so a match under a
    /// later one is missed. A missing parentName gives null without a second search.
    /// </summary>
    public static GameObject GetChild(Transform own, string parentName, string name)
    {
        Transform parent = null;
        
        Transform[] all = own.GetComponentsInChildren<Transform>(true);
        
        for (int i=0; i<all.Length; i++)
        {
            if (all[i].name.Equals(parentName))
            {
                parent = all[i];
                break;
            }
        }
        
        if (parent == null)
        {
            return null;
        }
        
        return GetChild(parent, name);
    }
    
    /// <summary>
    /// Collects every GameObject under parent, parent and inactive objects included, whose name
    /// equals name exactly. Returns an empty list, not null, when nothing matches.
    /// </summary>
    public static List<GameObject> GetChildren(Transform parent, string name)
    {
        List<GameObject> objectList = new List<GameObject>();
        foreach (Transform child in parent.GetComponentsInChildren<Transform>(true))
        {
            if (child.name.Equals(name))
            {
                objectList.Add(child.gameObject);
            }
        }

        return objectList;
    }

    /// <summary>
    /// Walks every Transform under parent through the non-generic overload, then keeps each object
    /// that also carries a component of the given type. The if relies on Unity's bool conversion,
    /// so a missing or destroyed component counts as absent. Each object has exactly one Transform,
    /// so it appears at most once in the list.
    /// </summary>
    public static List<GameObject> GetChildrenByComponentType(Transform parent, System.Type type)
    {
        List<GameObject> list = new List<GameObject>();
        foreach (Component child in parent.GetComponentsInChildren(typeof(Transform), true))
        {
            Component component = child.gameObject.GetComponent(type);
            if (component)
            {
                list.Add(child.gameObject);
            }
        }
        return list;
    }
    
    /// <summary>
    /// Returns every object in the subtree, parent and inactive objects included, whose layer
    /// equals layer exactly. An empty list means no match.
    /// </summary>
    public static List<GameObject> GetChildrenByLayer(Transform parent, int layer)
    {
        List<GameObject> objectList = new List<GameObject>();
        foreach (Transform child in parent.GetComponentsInChildren<Transform>(true))
        {
            if (child.gameObject.layer == layer)
            {
                objectList.Add(child.gameObject);
            }
        }

        return objectList;
    }
    
    /// <summary>
    /// Sets the layer on obj and then recurses, because enumerating a Transform yields only its
    /// direct children. The whole hierarchy below obj, inactive objects included, ends up on
    /// newLayer. A null obj returns without doing anything.
    /// </summary>
    public static void SetLayerRecursively(GameObject obj, int newLayer)
    {
		if( null == obj )
		{
			return;
		}
		
        obj.layer = newLayer;
        
        foreach (Transform child in obj.transform)
        {
			if( null == child )
			{
				continue;
			}
			
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }
    
    /// <summary>
    /// Projects a world position through Camera.main and gives two results: ScreenPos, in UI units
    /// centred on the middle of the screen, and a pixel Rect the size of bound placed around the
    /// projected point. When there is no main camera, ScreenPos stays zero and the returned Rect is
    /// the default empty one.
    /// </summary>
    public static Rect GetRectInScreenAndPosInScreen(Bounds bound, Vector3 position, out Vector3 ScreenPos)
    {
        ScreenPos = Vector3.zero;
        
        Vector3 screenPos = Vector3.zero;
        Rect buttonRect = new Rect();
        
        if (Camera.main)
        {
            screenPos = Camera.main.WorldToViewportPoint(position);

            // A negative z means the point is behind the camera. Negating the whole vector also
            // mirrors x and y about the origin, not just z.
            if (screenPos.z < 0f)
                screenPos = screenPos*-1.0f;
            
            Vector2 screenSize = NGUITools.screenSize;
            float aspect = screenSize.x / screenSize.y;
            float fAspect = 1.7777778f;

            // 1.7777778 is 16/9, so this branch handles screens narrower than 16:9. Here f2 * num
            // * 0.0013889 works out to about 1280 / screenSize.x, because 0.0013889 is close to
            // 1/720. Trace for 1024x768: aspect 1.333, num = 960, f2 = 1.25 * 0.75 = 0.9375, so x
            // = 1280 * (vx - 0.5) and y = 960 * (vy - 0.5). The width is pinned at 1280 units and
            // the height follows the aspect.
            if (fAspect > aspect)
            {
                int num = (fAspect < aspect) ?
                    720 : Mathf.RoundToInt(1280f / aspect);
                float f2 = 1280f / screenSize.x * (720f / num);
                ScreenPos.x = Screen.width * (screenPos.x - 0.5f) * f2 * num * 0.0013889f;
                ScreenPos.y = Screen.height * (screenPos.y - 0.5f) * f2 * num * 0.0013889f;
                ScreenPos.z = 0;

                // The Rect is in raw pixels, not UI units. Its left edge is the projected pixel x
                // minus half the bound's width, and its bottom is the projected pixel y minus a
                // fifth of its height. Both branches build the same Rect; only ScreenPos differs
                // between them.
                buttonRect = new Rect
                    (Screen.width * (screenPos.x) - (bound.size.x * 0.5f),
                                    Screen.height * (screenPos.y) - (bound.size.y * 0.2f),
                                    bound.size.x,
                                    bound.size.y
                );
            }
            else
            {
                // At 16:9 or wider, both axes are scaled by DefaultScreenHeight / Screen.height.
                // The full screen height then spans DefaultScreenHeight UI units centred on zero,
                // and the width grows with the aspect.
                ScreenPos.x = Screen.width * (screenPos.x - 0.5f) * (TGGlobal.DefaultScreenHeight / Screen.height);
                ScreenPos.y = Screen.height * (screenPos.y - 0.5f) * (TGGlobal.DefaultScreenHeight / Screen.height); 
                ScreenPos.z = 0;
                
                buttonRect = new Rect
                    (Screen.width * (screenPos.x) - (bound.size.x * 0.5f),
                                    Screen.height * (screenPos.y) - (bound.size.y * 0.2f),
                                    bound.size.x,
                                    bound.size.y
                );
            }
        }
        
        return buttonRect;
    }
    
    /// <summary>
    /// Uses the same projection and aspect branches as GetRectInScreenAndPosInScreen but builds no
    /// Rect, and rounds the result to whole UI units. Without a main camera it returns
    /// Vector3.zero.
    /// </summary>
    public static Vector3 GetPosInScreen(Vector3 position)
    {
        Vector3 ScreenPos = Vector3.zero;
        
        Vector3 screenPos = Vector3.zero;
        
        if (Camera.main)
        {
            screenPos = Camera.main.WorldToViewportPoint(position);

            if (screenPos.z < 0f)
                screenPos = screenPos*-1.0f;
            
            Vector2 screenSize = NGUITools.screenSize;
            float aspect = screenSize.x / screenSize.y;
            float fAspect = 1.7777778f;

            if (fAspect > aspect)
            {
                int num = (fAspect < aspect) ?
                    720 : Mathf.RoundToInt(1280f / aspect);
                float f2 = 1280f / screenSize.x * (720f / num);
                ScreenPos.x = Screen.width * (screenPos.x - 0.5f) * f2 * num * 0.0013889f;
                ScreenPos.y = Screen.height * (screenPos.y - 0.5f) * f2 * num * 0.0013889f;
                ScreenPos.z = 0;
            }
            else
            {
                ScreenPos.x = Screen.width * (screenPos.x - 0.5f) * (TGGlobal.DefaultScreenHeight / Screen.height);
                ScreenPos.y = Screen.height * (screenPos.y - 0.5f) * (TGGlobal.DefaultScreenHeight / Screen.height); 
                ScreenPos.z = 0;
            }
            
            // Rounding snaps the position to whole units, so 12.6 becomes 13 and -0.4 becomes 0. z
            // stays 0.
            ScreenPos.x = Mathf.Round(ScreenPos.x);
            ScreenPos.y = Mathf.Round(ScreenPos.y);
        }
        
        return ScreenPos;
    }
    
    /// <summary>
    /// Tap bounce of 0.2 seconds in total: over 0.1 s the object grows to 1.1 times OriScale and
    /// rises 0.5 local units with ease-out, then over the next 0.1 s it eases back to OriScale and
    /// OriPos. A null transform is logged and the routine ends.
    /// </summary>
    public static IEnumerator ObjectTapAni(Transform InTransform, Vector3 OriScale, Vector3 OriPos)
    {
        if(InTransform == null)
        {
            ExceptionLog.Log( ExceptionLog.LogType.NullRef );
            yield break;
        }

        // Resetting the scale first means a second tap that arrives mid-bounce starts from
        // OriScale instead of compounding on the 1.1x value.
        InTransform.localScale = OriScale;
        UITweener tweener = TweenScale.Begin(InTransform.gameObject, 0.1f, OriScale * 1.1f);
        tweener.method = UITweener.Method.EaseOut;
        tweener = TweenPosition.Begin(InTransform.gameObject, 0.1f, OriPos + new Vector3(0,0.5f,0));
        tweener.method = UITweener.Method.EaseOut;
        
        yield return GetWaitForSeconds(0.1f);
        // The object can be destroyed during the wait. Unity's overloaded == reports a destroyed
        // object as null, so the second half is skipped instead of tweening a dead object.
        if(InTransform == null)
        {
            ExceptionLog.Log( ExceptionLog.LogType.NullRef );
            yield break;
        }

        tweener = TweenScale.Begin(InTransform.gameObject, 0.1f, OriScale * 1f);
        tweener.method = UITweener.Method.EaseOut;
        tweener = TweenPosition.Begin(InTransform.gameObject, 0.1f, OriPos);
        tweener.method = UITweener.Method.EaseOut;
        
        yield return GetWaitForSeconds(0.1f);
    }
    
    /// <summary>
    /// Fire-and-forget wrapper. The coroutine runs on TGLoader.Instance rather than on the caller,
    /// so it keeps going if the caller's object is disabled, but stops with the loader's object.
    /// </summary>
    public static void SetTexToUITexture(UITexture texture, string filepath){
        TGLoader.Instance.StartCoroutine(SetTexToUITextureRoutine(texture,filepath));
    }
    
    /// <summary>
    /// Clearing mainTexture first stops the previous image from showing while the new one loads.
    /// After LoadAsync finishes, the synchronous Load call is expected to return the loaded
    /// texture. The UITexture is checked again because it may have been destroyed during the wait.
    /// A result that is not a Texture becomes null through the as cast.
    /// </summary>
    public static IEnumerator SetTexToUITextureRoutine(UITexture texture, string filepath){
        texture.mainTexture = null;

        yield return TGLoader.LoadAsync(filepath, "tex");
		
        if(texture){
            texture.mainTexture = TGLoader.Load(filepath, "tex") as Texture;            
        }
    }
    
    /// <summary>
    /// Starts SetIllustImageRoutine on TGLoader. By default it uses the Normal expression, the
    /// VOLITILE asset type and loads the asset bundle first.
    /// </summary>
    public static void SetIllustImage(TGUICharIllust charIllust, TGCharprefabsTable.CharPrefab charPrefab, TGADV.Facial Facial = TGADV.Facial.Normal, TGLoader.AssetType assetType = TGLoader.AssetType.VOLITILE, bool LoadAssetBundle = true)
    {
        TGLoader.Instance.StartCoroutine(SetIllustImageRoutine(charIllust, charPrefab, Facial, assetType, LoadAssetBundle));
    }
    
    /// <summary>
    /// Maps a helper relationship type to a support icon sprite name. The four listed types use the
    /// four sprites in the order shown, and any other value gives an empty string.
    /// </summary>
    public static string SetHelperType(TGEnums.TGHelperType helpertype){
        string support_icon_01 = "UI_Suppo_follow_02";
        string support_icon_02 = "UI_Suppo_follow_03";
        string support_icon_03 = "UI_Suppo_follow_04";
        string support_icon_04 = "UI_Suppo_follow_05";

        switch(helpertype){
            case TGEnums.TGHelperType.Follow:
                return support_icon_02;
            case TGEnums.TGHelperType.Follower:
                return support_icon_03;
            case TGEnums.TGHelperType.None:
                return support_icon_01;
            case TGEnums.TGHelperType.Pair:
                return support_icon_04;
            default:
                return string.Empty;
        }

    }
    
    /// <summary>
    /// Shows a character illustration with a given expression. A null charIllust ends the routine
    /// at once, and a null charPrefab only clears the current texture. Otherwise the textures are
    /// loaded (unless LoadAssetBundle is false) and then handed to SetIllustImg.
    /// </summary>
    public static IEnumerator SetIllustImageRoutine(TGUICharIllust charIllust, TGCharprefabsTable.CharPrefab charPrefab, TGADV.Facial Facial, TGLoader.AssetType assetType = TGLoader.AssetType.VOLITILE, bool LoadAssetBundle = true)
    {
        if(charIllust == null)
            yield break;
        
        if(charPrefab == null)
        {
            charIllust.mainTexture = null;
            yield break;
        }
        
        // When the character changes, the old texture and every emoticon child are cleared before
        // the load starts, so the previous character is not shown while loading. When the prefab
        // is the same as SaveCharPrefab, the current image stays until SetIllustImg replaces it.
        if(charPrefab != charIllust.SaveCharPrefab)
        {
            charIllust.mainTexture = null;

            if(charIllust.Emoticonparent)
                NGUITools.DestroyChildren(charIllust.Emoticonparent.transform);
        }

        TGCharprefabsTable.CharPrefab.sADV ADVTable = charPrefab.ADV;
		
		// Passing false skips loading entirely. SetIllustImg then runs on whatever textures are
		// already loaded.
		if( LoadAssetBundle ) 
		{
        	yield return LoadCharIllust(ADVTable, Facial, assetType);
		}
        
        // Checked again because the illustration widget may have been destroyed while the textures
        // were loading.
        if(charIllust)
            charIllust.SetIllustImg(Facial, charPrefab);
        
    }

    /// <summary>
    /// Loads the base illustration from "ADV/Characters/" + Path, then, only when FacialPath is not
    /// empty, the expression texture named after the Facial enum inside that folder. Example:
    /// FacialPath "A" with Facial.Normal loads "ADV/Characters/A/Normal". The two loads run one
    /// after the other.
    /// </summary>
    public static IEnumerator LoadCharIllust(TGCharprefabsTable.CharPrefab.sADV ADVTable, TGADV.Facial Facial, TGLoader.AssetType assetType = TGLoader.AssetType.VOLITILE)
    {
        yield return TGLoader.LoadAsync("ADV/Characters/" + ADVTable.Path, "tex", assetType);
        
        if (ADVTable.FacialPath != string.Empty)
        {
            yield return TGLoader.LoadAsync("ADV/Characters/" + ADVTable.FacialPath + "/" + Facial.ToString(), "tex", assetType);
        }
    }

    /// <summary>
    /// LeaderSkillTypes.All matches every attribute. Each of the five attribute types matches only
    /// its own attribute. Any other pairing, including an attribute condition against Default or
    /// Neutral, returns false.
    /// </summary>
    private static bool ConditionCheck(TGEnums.LeaderSkillTypes InType, TGEnums.AttrTypes InAttr)
    {
        if (InType == TGEnums.LeaderSkillTypes.All)
        {
            return true;
        }

        if ((InType == TGEnums.LeaderSkillTypes.AttrFire && InAttr == TGEnums.AttrTypes.Fire) ||
            (InType == TGEnums.LeaderSkillTypes.AttrAqua && InAttr == TGEnums.AttrTypes.Aqua) ||
            (InType == TGEnums.LeaderSkillTypes.AttrEarth && InAttr == TGEnums.AttrTypes.Earth) ||
            (InType == TGEnums.LeaderSkillTypes.AttrLight && InAttr == TGEnums.AttrTypes.Light) ||
            (InType == TGEnums.LeaderSkillTypes.AttrDark && InAttr == TGEnums.AttrTypes.Dark)
            )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds up the Value of every effect whose Stat equals InStat, but only when the skill is not
    /// null and its condition accepts InAttr; otherwise the result is 0. Example: effects ATK+10,
    /// ATK+5 and HP+20, asked for ATK, give 15.
    /// </summary>
    public static float LeaderEffect(TGLeaderskillsTable.LeaderSkill InLeaderSkill, TGEnums.AttrTypes InAttr, TGEnums.StatTypes InStat)
    {
        float fValue = 0.0f;

        //리더 스킬의 조건에 충족하는지 판별
        if (InLeaderSkill != null && ConditionCheck(InLeaderSkill.Condition, InAttr))
        {
            for (int i = 0; i < InLeaderSkill.Effects.Count; i++)
            {
                if (InStat == InLeaderSkill.Effects[i].Stat)
                {
                    fValue += InLeaderSkill.Effects[i].Value;
                }
            }
        }
        return fValue;
    }

    // isRaid : 영웅합주일경우 체크
    public static float FormationEffect(int InFormationIndex, TGEnums.StatTypes InStat, int InPositionIndex, bool isRaid)
    {
        float fValue = 0.0f;

        TGFormationsTable.Formation table = TGFormationsTable.Instance.GetFormation(InFormationIndex);

        //진형에 효과 발동되고 있는지
        if(TGMasterInfos.Instance.GetCurrentPartyInfo(isRaid).IsActiveFormationEffect)
        {
            //진형의 레벨에 따라서 효과값이 달라짐.
            for (int i = 0; i < table.Effects.Count; i++)
            {
                if (InStat == table.Effects[i].EffectType)
                {
                    TGFormation.Formation info = TGFormation.Instance.GetFormation(InFormationIndex);
                    // The Lerp t is Level / MaxLevel and is clamped to 0..1. Example: MinValue 5,
                    // MaxValue 15, Level 3 of MaxLevel 5 gives t = 0.6 and adds 11.
                    fValue += Mathf.Lerp(info.FormationTable.Effects[i].MinValue, info.FormationTable.Effects[i].MaxValue, (float)info.Level / (float)info.MaxLevel);
                }
            }
            
            // Positions are flattened into three columns, so the row is InPositionIndex / 3 and
            // the column is InPositionIndex % 3. Index 5 reads row 1, column 2. The cell's effect
            // counts only when its EffectType equals InStat.
            if (InStat == table.Rows[InPositionIndex / 3].Cols[InPositionIndex % 3].EffectType)
            {
                TGFormation.Formation info = TGFormation.Instance.GetFormation(InFormationIndex);
                fValue += Mathf.Lerp((float)table.Rows[InPositionIndex / 3].Cols[InPositionIndex % 3].MinValue, (float)table.Rows[InPositionIndex / 3].Cols[InPositionIndex % 3].MaxValue, (float)info.Level / (float)info.MaxLevel);
            }
        }
        
        return fValue;
    }
    /// <summary>
    /// Returns the localized display name for each listed stat. Stats not listed give an empty
    /// string.
    /// </summary>
    public static string GetStatText(TGEnums.StatTypes InStat)
    {
        switch (InStat)
        {
            case TGEnums.StatTypes.ACT:
                return Localization.Get("StatAct");
            case TGEnums.StatTypes.ATK:
                return Localization.Get("StatAtk");
            case TGEnums.StatTypes.CRIT:
                return Localization.Get("StatCrit");
            case TGEnums.StatTypes.CRITBonus:
                return Localization.Get("StatCritBonus");
            case TGEnums.StatTypes.DAA:
                return Localization.Get("StatDaa");
            case TGEnums.StatTypes.DAR:
                return Localization.Get("StatDar");
            case TGEnums.StatTypes.DEF:
                return Localization.Get("StatDef");
            case TGEnums.StatTypes.DPEN:
                return Localization.Get("StatDpen");
            case TGEnums.StatTypes.HP:
                return Localization.Get("StatHP");
            
            case TGEnums.StatTypes.Gold:
                return Localization.Get("StatGold");
            case TGEnums.StatTypes.Drop:
                return Localization.Get("StatDrop");
        }

        return string.Empty;
    }

    /// <summary>
    /// Each listed stat is formatted as the plain integer. Stats not listed give an empty string,
    /// so callers show nothing for an unknown stat. This switch is the single place to change how a
    /// given stat's value is displayed.
    /// </summary>
    public static string GetStatValueText(TGEnums.StatTypes InStat, int value)
    {
        switch (InStat)
        {
            case TGEnums.StatTypes.ACT:
                return value.ToString();
            case TGEnums.StatTypes.ATK:
                return value.ToString();
            case TGEnums.StatTypes.CRIT:
                return value.ToString();
            case TGEnums.StatTypes.CRITBonus:
                return value.ToString();
            case TGEnums.StatTypes.DAA:
                return value.ToString();
            case TGEnums.StatTypes.DAR:
                return value.ToString();
            case TGEnums.StatTypes.DEF:
                return value.ToString();
            case TGEnums.StatTypes.DPEN:
                return value.ToString();
            case TGEnums.StatTypes.HP:
                return value.ToString();
            
            case TGEnums.StatTypes.Gold:
                return value.ToString();
            case TGEnums.StatTypes.Drop:
                return value.ToString();
            
            default:
                return string.Empty;
        }
    }
    
    /// <summary>
    /// Covers the five elemental attributes plus Default and Neutral, using the UIAttr keys.
    /// GetAttrString covers only the five elements, with different keys.
    /// </summary>
    public static string GetAttributeText(TGEnums.AttrTypes InAttr)
    {
        switch (InAttr)
        {
            case TGEnums.AttrTypes.Fire:
                return Localization.Get("UIAttrFire");
            case TGEnums.AttrTypes.Aqua:
                return Localization.Get("UIAttrAqua");
            case TGEnums.AttrTypes.Dark:
                return Localization.Get("UIAttrDark");
            case TGEnums.AttrTypes.Earth:
                return Localization.Get("UIAttrEarth");
            case TGEnums.AttrTypes.Light:
                return Localization.Get("UIAttrLight");
            case TGEnums.AttrTypes.Default:
                return Localization.Get("UIAttrDefault");
            case TGEnums.AttrTypes.Neutral:
                return Localization.Get("UIAttrNeutral");
        }

        return string.Empty;
    }

    /// <summary>
    /// Only the five elements have their own asset. Every other attribute, including Default and
    /// Neutral, falls back to the Earth asset rather than an empty string.
    /// </summary>
    public static string GetSDAsset(TGEnums.AttrTypes InAttr)
    {
        switch (InAttr)
        {
            case TGEnums.AttrTypes.Fire:
                return "SD_Fire_01";
            case TGEnums.AttrTypes.Aqua:
                return "SD_Aqua_01";
            case TGEnums.AttrTypes.Dark:
                return "SD_Dark_01";
            case TGEnums.AttrTypes.Earth:
                return "SD_Earth_01";
            case TGEnums.AttrTypes.Light:
                return "SD_Light_01";
        }

        return "SD_Earth_01";
    }

    /// <summary>
    /// The 00 format pads to at least two digits: 7 gives "Race_Name_07", and 123 gives
    /// "Race_Name_123".
    /// </summary>
    public static string GetRaceText(int Race)
    {
        return string.Format("Race_Name_{0:00}", Race);
    }

    /// <summary>
    /// Rarity arrives as an int and is compared with each RarityTypes value. An unlisted value
    /// gives an empty string. The next three methods follow the same pattern with other sprite
    /// families.
    /// </summary>
    public static string GetRarityFrame(int InRarity)
    {
        if (InRarity == (int)TGEnums.RarityTypes.Normal)
        {
            return "Wiz_CharSlot_Frame_Normal";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Mid)
        {
            return "Wiz_CharSlot_Frame_Mid";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Superior)
        {
            return "Wiz_CharSlot_Frame_Superior";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Heroic)
        {
            return "Wiz_CharSlot_Frame_Heroic";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Legendary)
        {
            return "Wiz_CharSlot_Frame_Legendary";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Epic)
        {
            return "Wiz_CharSlot_Frame_Epic";
        }

        return string.Empty;
    }

    public static string GetRarityLevelBG(int InRarity)
    {
        if (InRarity == (int)TGEnums.RarityTypes.Normal)
        {
            return "Wiz_CharSlot_Lv_Normal";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Mid)
        {
            return "Wiz_CharSlot_Lv_Mid";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Superior)
        {
            return "Wiz_CharSlot_Lv_Superior";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Heroic)
        {
            return "Wiz_CharSlot_Lv_Heroic";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Legendary)
        {
            return "Wiz_CharSlot_Lv_Legendary";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Epic)
        {
            return "Wiz_CharSlot_Lv_Epic";
        }

        return string.Empty;
    }

    public static string GetRarityBattleIcon(int InRarity)
    {
        if (InRarity == (int)TGEnums.RarityTypes.Normal)
        {
            return "UI_Icon_RarityBall_Normal";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Mid)
        {
            return "UI_Icon_RarityBall_Mid";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Superior)
        {
            return "UI_Icon_RarityBall_Superior";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Heroic)
        {
            return "UI_Icon_RarityBall_Heroic";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Legendary)
        {
            return "UI_Icon_RarityBall_Legendary";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Epic)
        {
            return "UI_Icon_RarityBall_Epic";
        }

        return string.Empty;
    }

    public static string GetRarityIcon(int InRarity)
    {
        if (InRarity == (int)TGEnums.RarityTypes.Normal)
        {
            return "UI_Icon_Rarity_Normal";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Mid)
        {
            return "UI_Icon_Rarity_Mid";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Superior)
        {
            return "UI_Icon_Rarity_Superior";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Heroic)
        {
            return "UI_Icon_Rarity_Heroic";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Legendary)
        {
            return "UI_Icon_Rarity_Legendary";
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Epic)
        {
            return "UI_Icon_Rarity_Epic";
        }

        return string.Empty;
    }

    /// <summary>
    /// Scans the level rows of the character's growth table in order. Each row covers ExpMin to
    /// ExpMax with both ends included, and the first row containing InExp wins. Experience outside
    /// every row yields level 1, not the top level.
    /// </summary>
    public static int GetCharLevelFromExp(TGCharsTable.Character table, int InExp)
    {
        TGCharexpsTable.ExpTable expTable = TGCharexpsTable.Instance.ExpTables[table.GrowthType];

        for (int i = 0; i < expTable.Lvs.Count; i++)
        {
            TGCharexpsTable.ExpTable.sLv lvTable = expTable.Lvs[i];
            if (lvTable.ExpMin <= InExp && InExp <= lvTable.ExpMax)
            {
                return lvTable.Lvl;
            }
        }

        return 1;
    }

    /// <summary>
    /// Same scan as GetCharLevelFromExp, over the transcendence tables and with long experience. An
    /// unmatched value gives level 1.
    /// </summary>
    public static int GetCharTranscendLevelFromTExp(TGCharsTable.Character table, long InTExp)
    {
        TGTranscendexpsTable.ExpTable expTable = TGTranscendexpsTable.Instance.ExpTables[table.GrowthType];
        
        for (int i = 0; i < expTable.Lvs.Count; i++)
        {
            TGTranscendexpsTable.ExpTable.sLv lvTable = expTable.Lvs[i];
            if (lvTable.ExpMin <= InTExp && InTExp <= lvTable.ExpMax)
            {
                return lvTable.Lvl;
            }
        }
        
        return 1;
    }

    /// <summary>
    /// Returns ExpMax of the row whose level equals the character's MaxLv. When the growth table or
    /// that row is missing, it returns int.MaxValue, so a cap compared against it is never reached.
    /// </summary>
    public static int GetCharMaxExpFromLevel(TGCharsTable.Character table)
    {
        TGCharexpsTable.ExpTable expTable = TGCharexpsTable.Instance.GetExpTable(table.GrowthType);
        if (expTable != null)
        {
            var lvlTable = expTable.Lvs.Find(i => i.Lvl == table.MaxLv);
            if (lvlTable != null)
            {
                return lvlTable.ExpMax;
            }
        }

        return int.MaxValue;
    }

    /// <summary>
    /// Finds the level the same way as GetCharLevelFromExp, then formats it. With InMaxLevel -1 it
    /// shows the plain level. With a cap and withMax it shows "level(MAX)" at or above the cap, or
    /// "level/cap" below it (for example level 30 with cap 50). With a cap and no withMax it shows
    /// just "MAX" at the cap. Unmatched experience shows level 1.
    /// </summary>
    public static string GetCharLevelString(TGCharsTable.Character table, int InExp, int InMaxLevel = -1, bool withMax = false)
    {
        TGCharexpsTable.ExpTable expTable = TGCharexpsTable.Instance.ExpTables[table.GrowthType];

        for (int i = 0; i < expTable.Lvs.Count; i++)
        {
            TGCharexpsTable.ExpTable.sLv lvTable = expTable.Lvs[i];
            if (lvTable.ExpMin <= InExp && InExp <= lvTable.ExpMax)
            {
                if (InMaxLevel != -1)
                {
                    if (withMax)
                    {
                        if (lvTable.Lvl >= InMaxLevel)
                            return GetLevelString(lvTable.Lvl) + "(MAX)";
                        return GetLevelString(lvTable.Lvl) + "/" + InMaxLevel.ToString();
                    }
                    
                    if (lvTable.Lvl >= InMaxLevel)
                        return "MAX";
                    return GetLevelString(lvTable.Lvl);
                }
                    
                return GetLevelString(lvTable.Lvl);
            }
        }

        return GetLevelString(1);
    }

    /// <summary>
    /// Returns an empty string for a null info or zero upgrades, otherwise a plus sign followed by
    /// the count, so 3 gives "+3".
    /// </summary>
    public static string GetCharUpgradeString(TGCharacterInfo info)
    {
        if (info == null || info.Upgrade == 0)
        {
            return string.Empty;
        }

        return "+" + info.Upgrade;
    }

    /// <summary>
    /// Uses the experience table chosen by the item's rarity, with both range ends included. The
    /// first row that matches wins, and no match gives level 1.
    /// </summary>
    public static int GetItemLevelFromExp(TGItemsTable.Item itemTable, int InExp)
    {
        TGItemexpsTable.ItemExpTable expTable = TGItemexpsTable.Instance.GetItemExpTable(itemTable.Rarity);
        for (int i = 0; i < expTable.Lvs.Count; i++)
        {
            if (expTable.Lvs[i].ExpMin <= InExp && InExp <= expTable.Lvs[i].ExpMax)
            {
                return expTable.Lvs[i].Lvl;
            }
        }

        return 1;
    }

    /// <summary>
    /// Shows "MAX" when the matched level is at or above InMaxLevel and InMaxLevel is not -1, and
    /// the level string otherwise. Experience outside every row shows level 1.
    /// </summary>
    public static string GetItemLevelString(TGItemsTable.Item itemTable, int InExp, int InMaxLevel = -1)
    {
        TGItemexpsTable.ItemExpTable expTable = TGItemexpsTable.Instance.GetItemExpTable(itemTable.Rarity);
        for (int i = 0; i < expTable.Lvs.Count; i++)
        {
            if (expTable.Lvs[i].ExpMin <= InExp && InExp <= expTable.Lvs[i].ExpMax)
            {
                if (InMaxLevel <= expTable.Lvs[i].Lvl && InMaxLevel != -1)
                {
                    return "MAX";
                }
                return GetLevelString(expTable.Lvs[i].Lvl);
            }
        }

        return GetLevelString(1);
    }

    /// <summary>
    /// Level 10 with max 10 gives "MAX". Passing -1 as max always shows the level string.
    /// </summary>
    public static string GetFormationLevelString(int InLevel, int InMaxLevel = -1)
    {
        if (InLevel >= InMaxLevel && InMaxLevel != -1)
        {
            return "MAX";
        }

        return GetLevelString(InLevel);
    }

    /// <summary>
    /// The localized prefix is joined directly to the number with no separator.
    /// </summary>
    public static string GetLevelString(int InLevel)
    {
        return Localization.Get("UIHEROLevel") + InLevel.ToString();
    }

    /// <summary>
    /// Scales x and y by 360 and leaves z unchanged. Example: (0.5, -1, 2) becomes (180, -360, 2).
    /// </summary>
    public static Vector3 GetUIPosition(Vector3 InPos)
    {
        Vector3 uiPos;
        uiPos.x = (InPos.x * 360f);
        uiPos.y = (InPos.y * 360f);
        uiPos.z = InPos.z;
        return uiPos;
    }

    /// <summary>
    /// 동쪽 기준으로 방향 반환 값이 0번이 동쪽, 1번이 북쪽, 2번이 서쪽, 3번이 남쪽
    /// </summary>
    public static int GetByteDir(Vector3 eastDir, Vector3 objDir)
    {
        // Vector3.Angle is unsigned (0 to 180). The y sign of the cross product tells which side
        // of eastDir the object faces, and mirroring that side gives a full 0 to 360 angle.
        float fAngle = Vector3.Angle(objDir, eastDir);

        if (Vector3.Cross(objDir, eastDir).y > 0)
        {
            fAngle = 360 - fAngle;
        }

        // Adding 30 moves the sector boundaries to 60, 150, 240 and 330 degrees. Example: 70 gives
        // 100/90 = 1; 50 gives 0; 340 gives 370/90 = 4, and % 4 wraps it to 0.
        return ((int)((fAngle + 30) / 90)) % 4;

    }

    /// <summary>
    /// 북쪽 기준으로 방향 설정하여 반환
    /// </summary>
    public static Vector3 GetForward(Vector3 northDir, int byteDir)
    {
        // Rotates northDir about the world Y axis by byteDir * 90 + 30 degrees, so byteDir 2
        // rotates it by 210 degrees.
        return Quaternion.Euler(0, (byteDir * 90) + 30, 0) * northDir;
    }

    /// <summary>
    /// Matches the skill tendency key exactly, case included. Any other string gives an empty
    /// string.
    /// </summary>
    public static string GetSkillTypeIcon(string InSkillType)
    {
        switch (InSkillType)
        {
            case "Skill_Tend_PlainAttack":
                return "UI_Icon_Skill_Type_NormalHit01";
            case "Skill_Tend_Atack":
                return "UI_Icon_Skill_Type_Attack02";
            case "Skill_Tend_Support":
                return "UI_Icon_Skill_Type_Support04";
            case "Skill_Tend_Heal":
                return "UI_Icon_Skill_Type_Heal03";
            case "Skill_Tend_Special":
                return "UI_Icon_Skill_Type_Special05";
            case "Skill_Tend_Summon":
                return "UI_Icon_Skill_Type_Summon06";
            case "Skill_Tend_Stance":
                return "UI_Icon_Skill_Type_Attitude07";
        }

        return string.Empty;
    }

    /// <summary>
    /// Ranks 1 to 5 map to the D to S icons. Every other value gives an empty string.
    /// </summary>
    public static string GetSkillRankIcon(int InRank)
    {
        switch (InRank)
        {
            case 1:
                return "UI_Icon_Skill_Rank_D";
            case 2:
                return "UI_Icon_Skill_Rank_C";
            case 3:
                return "UI_Icon_Skill_Rank_B";
            case 4:
                return "UI_Icon_Skill_Rank_A";
            case 5:
                return "UI_Icon_Skill_Rank_S";
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns an NGUI colour tag built from the TGColors entry for each of the five elements.
    /// Default, Neutral and others give an empty string, so text that uses it keeps its current
    /// colour.
    /// </summary>
    public static string GetAttrColor(TGEnums.AttrTypes InType)
    {
        switch (InType)
        {
            case TGEnums.AttrTypes.Fire:
                return BBCodeFromColor(TGColors.Instance.AttrFire);
            case TGEnums.AttrTypes.Aqua:
                return BBCodeFromColor(TGColors.Instance.AttrAqua);
            case TGEnums.AttrTypes.Earth:
                return BBCodeFromColor(TGColors.Instance.AttrEarth);
            case TGEnums.AttrTypes.Dark:
                return BBCodeFromColor(TGColors.Instance.AttrDark);
            case TGEnums.AttrTypes.Light:
                return BBCodeFromColor(TGColors.Instance.AttrLight);
        }

        return string.Empty;
    }

    /// <summary>
    /// Each channel is multiplied by 255 and truncated, and alpha is ignored. Example: Color(1,
    /// 0.5, 0) gives 255, 127, 0, which becomes "[FF7F00]".
    /// </summary>
    public static string BBCodeFromColor(Color InColor)
    {
        string hex = string.Format("{0:X2}{1:X2}{2:X2}", (int)(InColor.r * 255), (int)(InColor.g * 255), (int)(InColor.b * 255));

        return "[" + hex + "]";
    }

    /// <summary>
    /// Builds colour tag + text + "[ffffff]". The closing tag switches back to white rather than
    /// popping the colour. An unknown rarity gets no opening tag but still gets the white suffix.
    /// </summary>
    public static string GetRarityString(int InRarity, string InStr)
    {
        sb1.Length = 0;
        if (InRarity == (int)TGEnums.RarityTypes.Normal)
        {
            sb1.Append("[bfbfbf]");
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Mid)
        {
            sb1.Append("[91bf02]");
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Superior)
        {
            sb1.Append("[047bbf]");
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Heroic)
        {
            sb1.Append("[ad04bf]");
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Legendary)
        {
            sb1.Append("[bf4704]");
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Epic)
        {
            sb1.Append("[c60009]");
        }

        sb1.Append(InStr);
        sb1.Append("[ffffff]");

        return sb1.ToString();
    }
    
    /// <summary>
    /// Six colours in rarity order, read by GetRarityColor at rarity minus one.
    /// </summary>
    private static Color[] RarityColors = 
    {
        new Color(0.75f, 0.75f, 0.75f, 1),
        new Color(145f / 256f, 192f / 256f, 2f / 256f, 1),
        new Color(4f / 256f, 123f / 256f, 192f / 256f, 1),
        new Color(174f / 256f, 4f / 256f, 192f / 256f, 1),
        new Color(192f / 256f, 71f / 256f, 4f / 256f, 1),
        new Color(198f / 256f, 0f / 256f, 9f / 256f, 1),
    };
    
    /// <summary>
    /// Values below Normal or above the table length give white. Otherwise rarity 3, for example,
    /// reads index 2.
    /// </summary>
    public static Color GetRarityColor(int InRarity)
    {
        if (InRarity < (int)TGEnums.RarityTypes.Normal || InRarity > RarityColors.Length)
        {
            return Color.white;
        }
        
        return RarityColors[InRarity - 1];
    }
    
    /// <summary>
    /// Like GetRarityString, but the text is the localized rarity name. An unknown rarity shows the
    /// Rarity_Unknown text without a colour tag, still followed by "[ffffff]".
    /// </summary>
    public static string GetRarity(int InRarity)
    {
        sb1.Length = 0;
        if (InRarity == (int)TGEnums.RarityTypes.Normal)
        {
            sb1.Append("[bfbfbf]");
            sb1.Append(Localization.Get("Rarity_1_Name"));
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Mid)
        {
            sb1.Append("[91bf02]");
            sb1.Append(Localization.Get("Rarity_2_Name"));
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Superior)
        {
            sb1.Append("[047bbf]");
            sb1.Append(Localization.Get("Rarity_3_Name"));
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Heroic)
        {
            sb1.Append("[ad04bf]");
            sb1.Append(Localization.Get("Rarity_4_Name"));
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Legendary)
        {
            sb1.Append("[bf4704]");
            sb1.Append(Localization.Get("Rarity_5_Name"));
        }
        else if (InRarity == (int)TGEnums.RarityTypes.Epic)
        {
            sb1.Append("[c60009]");
            sb1.Append(Localization.Get("Rarity_6_Name"));
        }
        else
        {
            sb1.Append(Localization.Get("Rarity_Unknown"));
        }

        sb1.Append("[ffffff]");
        return sb1.ToString();
    }

    /// <summary>
    /// Only three rarities have a listed background. Every other value falls back to the Normal
    /// preview background.
    /// </summary>
    public static string GetRarityBG(int InRarity)
    {
        if( InRarity == (int)TGEnums.RarityTypes.Normal ) 
		{
            return "Pg_PromoteInfo_Preview_Normal";
		}
        else if( InRarity == (int)TGEnums.RarityTypes.Mid )
		{
            return "Pg_PromoteInfo_Preview_Heroic";
		}
        else if( InRarity == (int)TGEnums.RarityTypes.Superior )
		{
            return "Pg_PromoteInfo_Preview_Legendary";
		}

        return "Pg_PromoteInfo_Preview_Normal";
    }

    /// <summary>
    /// Attribute ball sprite for the five elements. Any other attribute gives an empty string.
    /// </summary>
    public static string GetAttrUI(TGEnums.AttrTypes InAttr)
    {
        switch (InAttr)
        {
            case TGEnums.AttrTypes.Aqua:
                return "UI_Icon_AttrBall_Aqua";
            case TGEnums.AttrTypes.Dark:
                return "UI_Icon_AttrBall_Dark";
            case TGEnums.AttrTypes.Earth:
                return "UI_Icon_AttrBall_Earth";
            case TGEnums.AttrTypes.Fire:
                return "UI_Icon_AttrBall_Fire";
            case TGEnums.AttrTypes.Light:
                return "UI_Icon_AttrBall_Light";
        }

        return string.Empty;
    }

    public static string GetAttrString(TGEnums.AttrTypes InAttr)
    {
        switch (InAttr)
        {
            case TGEnums.AttrTypes.Aqua:
                return Localization.Get("UIWater");
            case TGEnums.AttrTypes.Dark:
                return Localization.Get("UIDark");
            case TGEnums.AttrTypes.Earth:
                return Localization.Get("UIEarth");
            case TGEnums.AttrTypes.Fire:
                return Localization.Get("UIFire");
            case TGEnums.AttrTypes.Light:
                return Localization.Get("UILight");
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns a localization key, not display text, so the caller must localize it. Unlisted types
    /// give an empty string.
    /// </summary>
    public static string GetItemType(TGEnums.ItemTypes InType)
    {
        switch (InType)
        {
            case TGEnums.ItemTypes.Equipment:
                return "UIItemTypeEquip";
            case TGEnums.ItemTypes.Quest:
                return "UIItemTypeQuest";
            case TGEnums.ItemTypes.Using:
                return "UIItemTypeUsing";
            case TGEnums.ItemTypes.Token:
                return "UIItemTypeToken";
            case TGEnums.ItemTypes.Jewel:
                return "UIItemTypeJewel";
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns a key for the item list window title. Types not listed give an empty string.
    /// </summary>
    public static string GetItemWndTitleName(TGEnums.ItemTypes InType)
    {
        switch (InType)
        {
            case TGEnums.ItemTypes.Jewel:
                return "UIJewelList";
            case TGEnums.ItemTypes.Token:
                return "UITokenList";
            case TGEnums.ItemTypes.GetOver:
                return "UIGetOverList";
            case TGEnums.ItemTypes.Quest:
                return "UIQuestList";
            case TGEnums.ItemTypes.BattleUsing:
                return "UIBattleUsingList";
            case TGEnums.ItemTypes.Using:
                return "UIUsingList";
            case TGEnums.ItemTypes.All:
                return "UIMaterialList";    // 이 경우는 없어야한다.
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns a localization key for each of the four equipment slots.
    /// </summary>
    public static string GetPartsName(TGEnums.EquipItemPartTypes InParts)
    {
        switch (InParts)
        {
            case TGEnums.EquipItemPartTypes.Arms:
                return "UIEquipPartsWeapon";
            case TGEnums.EquipItemPartTypes.Armor:
                return "UIEquipPartsArmor";
            case TGEnums.EquipItemPartTypes.Ring:
                return "UIEquipPartsRing";
            case TGEnums.EquipItemPartTypes.Pendant:
                return "UIEquipPartsPendant";
        }

        return string.Empty;
    }

    /// <summary>
    /// Only Normal and ShadowStrike count as melee. Every other skill type returns false.
    /// </summary>
    public static bool IsMeleeAttack(TGEnums.SkillTypes InSkillType)
    {
        if (InSkillType == TGEnums.SkillTypes.Normal || InSkillType == TGEnums.SkillTypes.ShadowStrike)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only the Normal and Dev dungeon types have a label. Every other type gives an empty string.
    /// </summary>
    public static string GetStageType(TGEnums.DungeonTypes InType)
    {
        switch (InType)
        {
            case TGEnums.DungeonTypes.Normal:
                return Localization.Get("DungeonNormal");
            case TGEnums.DungeonTypes.Dev:
                return Localization.Get("DungeonDev");
        }

        return string.Empty;
    }

    public static string GetAttrIcon(TGEnums.AttrTypes InAttr)
    {
        switch (InAttr)
        {
            case TGEnums.AttrTypes.Aqua:
                return "UI_Icon_collar_1";
            case TGEnums.AttrTypes.Dark:
                return "UI_Icon_collar_5";
            case TGEnums.AttrTypes.Earth:
                return "UI_Icon_collar_2";
            case TGEnums.AttrTypes.Fire:
                return "UI_Icon_collar_3";
            case TGEnums.AttrTypes.Light:
                return "UI_Icon_collar_4";
        }

        return string.Empty;
    }

    public static string GetItemCategoryIcon(TGEnums.EquipItemCategory InCategory)
    {
        switch (InCategory)
        {
            case TGEnums.EquipItemCategory.Amulet:
                return "UI_Icon_ItemType_13_Amulet";
            case TGEnums.EquipItemCategory.Bow:
                return "UI_Icon_ItemType_05_Bow";
            case TGEnums.EquipItemCategory.Bracelet:
                return "UI_Icon_ItemType_11_Bracelet";
            case TGEnums.EquipItemCategory.Dagger:
                return "UI_Icon_ItemType_04_Dagger";
            case TGEnums.EquipItemCategory.Gun:
                return "UI_Icon_ItemType_06_Gun";
            case TGEnums.EquipItemCategory.HeavyArmor:
                return "UI_Icon_ItemType_10_HeavyArmor";
            case TGEnums.EquipItemCategory.Knuckle:
                return "UI_Icon_ItemType_03_Knuckle";
            case TGEnums.EquipItemCategory.LightArmor:
                return "UI_Icon_ItemType_09_LightArmor";
            case TGEnums.EquipItemCategory.Mace:
                return "UI_Icon_ItemType_07_Mace";
            case TGEnums.EquipItemCategory.OneHandSword:
                return "UI_Icon_ItemType_01_OneHandSword";
            case TGEnums.EquipItemCategory.Ring:
                return "UI_Icon_ItemType_12_Ring";
            case TGEnums.EquipItemCategory.TwoHandSword:
                return "UI_Icon_ItemType_02_TwoHandSword";
            case TGEnums.EquipItemCategory.Wand:
                return "UI_Icon_ItemType_08_Wand";
        }

        return string.Empty;
    }

    public static string GetItemTypeIcon(TGEnums.EquipItemPartTypes InType)
    {
        switch (InType)
        {
            case TGEnums.EquipItemPartTypes.Arms:
                return "UI_Icon_ItemType_01_Weapon";
            case TGEnums.EquipItemPartTypes.Armor:
                return "UI_Icon_ItemType_02_armor";
            case TGEnums.EquipItemPartTypes.Ring:
                return "UI_Icon_ItemType_04_Ring";
            case TGEnums.EquipItemPartTypes.Pendant:
                return "UI_Icon_ItemType_03_Necklace";
        }

        return string.Empty;
    }

    /// <summary>
    /// Job arrives as an int, so each case label casts the enum value to int for the comparison.
    /// </summary>
    public static string GetJobIcon(int Job)
    {
        switch (Job)
        {
            case (int)TGEnums.CharJobTypes.Knight:
                return "UI_Icon_Hero_Job_02_Knight";
            case (int)TGEnums.CharJobTypes.Warrior:
                return "UI_Icon_Hero_Job_01_Warrior";
            case (int)TGEnums.CharJobTypes.Thief:
                return "UI_Icon_Hero_Job_06_Thief";
            case (int)TGEnums.CharJobTypes.Archer:
                return "UI_Icon_Hero_Job_04_Archer";
            case (int)TGEnums.CharJobTypes.Wizard:
                return "UI_Icon_Hero_Job_03_Wizard";
            case (int)TGEnums.CharJobTypes.Cleric:
                return "UI_Icon_Hero_Job_05_Cleric";
        }

        return string.Empty;
    }

    public static string GetAttrBase(TGEnums.AttrTypes InAttr)
    {
        switch (InAttr)
        {
            case TGEnums.AttrTypes.Aqua:
                return "Scr_CharGetting_Base_Aqua";
            case TGEnums.AttrTypes.Dark:
                return "Scr_CharGetting_Base_Dark";
            case TGEnums.AttrTypes.Earth:
                return "Scr_CharGetting_Base_Earth";
            case TGEnums.AttrTypes.Fire:
                return "Scr_CharGetting_Base_Fire";
            case TGEnums.AttrTypes.Light:
                return "Scr_CharGetting_Base_Light";
        }

        return string.Empty;
    }

    public static string GetAttrBG(TGEnums.AttrTypes InAttr)
    {
        switch (InAttr)
        {
            case TGEnums.AttrTypes.Aqua:
                return "UI_HeroInfo_FrameBg_Water";
            case TGEnums.AttrTypes.Dark:
                return "UI_HeroInfo_FrameBg_Dark";
            case TGEnums.AttrTypes.Earth:
                return "UI_HeroInfo_FrameBg_Earth";
            case TGEnums.AttrTypes.Fire:
                return "UI_HeroInfo_FrameBg_Fire";
            case TGEnums.AttrTypes.Light:
                return "UI_HeroInfo_FrameBg_Light";
        }

        return string.Empty;
    }

    public static string GetAttrRay(TGEnums.AttrTypes InAttr)
    {
        switch (InAttr)
        {
            case TGEnums.AttrTypes.Aqua:
                return "Scr_CharGetting_Ray_Aqua";
            case TGEnums.AttrTypes.Dark:
                return "Scr_CharGetting_Ray_Dark";
            case TGEnums.AttrTypes.Earth:
                return "Scr_CharGetting_Ray_Earth";
            case TGEnums.AttrTypes.Fire:
                return "Scr_CharGetting_Ray_Fire";
            case TGEnums.AttrTypes.Light:
                return "Scr_CharGetting_Ray_Light";
        }

        return string.Empty;
    }

    public static string GetPortraitFrame(TGEnums.AttrTypes InAttr)
    {
        switch (InAttr)
        {
            case TGEnums.AttrTypes.Fire:
                return "UI_portrait_Frame_01_Fire";
            case TGEnums.AttrTypes.Aqua:
                return "UI_portrait_Frame_02_Water";
            case TGEnums.AttrTypes.Earth:
                return "UI_portrait_Frame_03_Earth";
            case TGEnums.AttrTypes.Light:
                return "UI_portrait_Frame_04_Light";
            case TGEnums.AttrTypes.Dark:
                return "UI_portrait_Frame_05_Dark";
        }

        return string.Empty;
    }

    public static string GetRankIcon(int InRank)
    {
        switch (InRank)
        {
            case 1:
                return "UI_Icon_CharRank_01";
            case 2:
                return "UI_Icon_CharRank_02";
            case 3:
                return "UI_Icon_CharRank_03";
            case 4:
                return "UI_Icon_CharRank_04";
            case 5:
                return "UI_Icon_CharRank_05";
            case 6:
                return "UI_Icon_CharRank_06";
            case 7:
                return "UI_Icon_CharRank_07";
        }

        return string.Empty;
    }

    public static string GetFormationMark(int index)
    {
        return "UI_icon_" + index;
    }

    /// <summary>
    /// Builds the multi-line NGUI text for an equipment item in three parts: the total of each base
    /// stat, a red header, and one line per option slot showing either the unlocked option or the
    /// level needed to unlock it.
    /// </summary>
    public static string GetEquipItemOptString(TGEquipments.TGEquipmentData EquipmentData, bool IsNextOptInfo = false, int CurExp = -1)
    {
        int unitLevel = TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.LevelUp;

        string retStr = string.Empty;

        //옵션 상승
        for (int i = 1; i < 12; i++)
        {
            // Stat ids 1 through 11 are cast to StatTypes, and base plus added value is summed.
            // Only stats with a positive total get a line.
            int addValue = EquipmentData.GetBase((TGEnums.StatTypes)i) + EquipmentData.GetAdd((TGEnums.StatTypes)i);
            if (addValue > 0)
            {
                retStr += Localization.Get(GetStatText((TGEnums.StatTypes)i)).ToString() + " +" + GetStatValueText((TGEnums.StatTypes)i, addValue) + "\n";
            }
        }

        //총 옵션 얻은 횟수
        retStr += "[FF5555]" + Localization.Get("UIItemStatAdd") + "[-]\n";

        // The number of upgrades so far, plus one when previewing the next option. Locked slots up
        // to this index are shown highlighted.
        int count = EquipmentData.Upgrade + (IsNextOptInfo ? 1: 0);

        // Slots run from 0 to MaxCount inclusive, so there are MaxCount + 1 slots, and Options and
        // OptValues need at least that many entries.
        for (int i = 0; i < TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount + 1; i++)
        {
            int LevelValue = 0;
            
            //CurExp의 기본 값은 -1, 0이상의 값이 들어오면 유저의 아이템 경험치 대신 사용
            if(CurExp != -1)
            {
                LevelValue = GetItemLevelFromExp(EquipmentData.ItemTable, CurExp);
            }
            
            else
            {
                LevelValue = GetItemLevelFromExp(EquipmentData.ItemTable, EquipmentData.Exp);
            }

            //옵션 값이 0일 경우 or 장비의 레벨이 해당 레벨 선결 조건 보다 작은경우
            if (EquipmentData.Options[i] == 0 || LevelValue < (i + 1) * unitLevel)
            {
                // A slot is locked when it has no option or the item level is below (slot + 1) *
                // unitLevel. With unitLevel 10 and item level 25, slots 0 and 1 can be open, while
                // slot 2 needs level 30. Locked slots at or below count are shown in orange.
                if (count >= i)
                {
                    retStr += "  [FF5500]" + string.Format(Localization.Get("UINeedMinLevel"), ((i + 1) * unitLevel).ToString()) + "[-]\n";
                }
                else
                {
                    retStr += "  " + string.Format(Localization.Get("UINeedMinLevel"), (i + 1) * 5) + "\n";
                }
            }
            else
            {
                float fOptValue = EquipmentData.OptValues[i];

                // DAA, DAR, CRIT and CRITBonus are stored multiplied by 100, so they are divided
                // back before CeilToInt. A stored value of 1250 shows as 12.5, rounded up to 13.
                // Other stats round up the raw value.
                if (EquipmentData.Options[i] == (int)TGEnums.StatTypes.DAA || EquipmentData.Options[i] == (int)TGEnums.StatTypes.DAR ||
                    EquipmentData.Options[i] == (int)TGEnums.StatTypes.CRIT || EquipmentData.Options[i] == (int)TGEnums.StatTypes.CRITBonus)
                {
                    fOptValue = fOptValue / 100f;
                }

                retStr += "  [44FF44]" + GetStatText((TGEnums.StatTypes)EquipmentData.Options[i]) + " +" + GetStatValueText((TGEnums.StatTypes)EquipmentData.Options[i], Mathf.CeilToInt(fOptValue)) + "[-]\n";
            }
        }

        return retStr;
    }

    /// <summary>
    /// Produces only the "+value" column for the base stats. It uses the same positive-total filter
    /// as GetEquipItemInfoString, so the lines of the two strings pair up when shown side by side.
    /// </summary>
    public static string GetEquipItemValueString(TGEquipments.TGEquipmentData EquipmentData, bool IsNextOptInfo = false, int CurExp = -1)
    {
        string retStr = string.Empty;

        //옵션 상승
        for (int i = 1; i < 12; i++)
        {
            int addValue = EquipmentData.GetBase((TGEnums.StatTypes)i) + EquipmentData.GetAdd((TGEnums.StatTypes)i);
            if (addValue > 0)
            {
                retStr += "+" + GetStatValueText((TGEnums.StatTypes)i, addValue) + "\n";
            }
        }


        return retStr;
    }

    /// <summary>
    /// The label column matching GetEquipItemValueString, line for line.
    /// </summary>
    public static string GetEquipItemInfoString(TGEquipments.TGEquipmentData EquipmentData, bool IsNextOptInfo = false, int CurExp = -1)
    {
        string retStr = string.Empty;

        //옵션 상승
        for (int i = 1; i < 12; i++)
        {
            int addValue = EquipmentData.GetBase((TGEnums.StatTypes)i) + EquipmentData.GetAdd((TGEnums.StatTypes)i);
            if (addValue > 0)
            {
                retStr += Localization.Get(GetStatText((TGEnums.StatTypes)i)).ToString() + "\n";
            }
        }


        return retStr;

    }

    /// <summary>
    /// Lists every option slot, locked or not. A locked slot (no option, or item level below (slot
    /// + 1) * unitLevel) is drawn light grey with an unlock-level note after it. An open slot uses
    /// the dark red tag and has no note.
    /// </summary>
    public static string GetEquipAddInfoString(TGEquipments.TGEquipmentData EquipmentData, bool IsNextOptInfo = false, int CurExp = -1)
    {
        int unitLevel = TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.LevelUp;

        string retStr = string.Empty;

        for (int i = 0; i < TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount + 1; i++)
        {
            int LevelValue = 0;

            //CurExp의 기본 값은 -1, 0이상의 값이 들어오면 유저의 아이템 경험치 대신 사용
            if (CurExp != -1)
            {
                LevelValue = GetItemLevelFromExp(EquipmentData.ItemTable, CurExp);
            }

            else
            {
                LevelValue = GetItemLevelFromExp(EquipmentData.ItemTable, EquipmentData.Exp);
            }

            float fOptValue = EquipmentData.OptValues[i];

            if (EquipmentData.Options[i] == (int)TGEnums.StatTypes.DAA || EquipmentData.Options[i] == (int)TGEnums.StatTypes.DAR ||
                EquipmentData.Options[i] == (int)TGEnums.StatTypes.CRIT || EquipmentData.Options[i] == (int)TGEnums.StatTypes.CRITBonus)
            {
                fOptValue = fOptValue / 100f;
            }

            string strTemp = string.Empty;

            //옵션 값이 0일 경우 or 장비의 레벨이 해당 레벨 선결 조건 보다 작은경우
            if (EquipmentData.Options[i] == 0 || LevelValue < (i + 1) * unitLevel)
            {
                // The note shows (slot + 1) * 5 as the level. Setting strTemp also marks the slot
                // as locked for the colour choice below.
                strTemp = Localization.Format("UINeedMinLevelOpen", TGColors.StrGraylight, ((i + 1) * 5).ToString());
            }

            // The colour is picked by whether strTemp was set. Percent-type values have already
            // been divided by 100 and are rounded up here.
            retStr += ((strTemp != string.Empty) ? TGColors.StrGraylight : "[6E2222]") + GetStatText((TGEnums.StatTypes)EquipmentData.Options[i]) + " +" + GetStatValueText((TGEnums.StatTypes)EquipmentData.Options[i], Mathf.CeilToInt(fOptValue)) + " " + strTemp + "[-]\n";
        }


        return retStr;
    }

    /// <summary>
    /// One unlock-level line per option slot, 0 through MaxCount, with an empty colour argument. It
    /// does not depend on any particular item.
    /// </summary>
    public static string GetEquipAddInfoStringLv()
    {
        string retStr = string.Empty;

        for (int i = 0; i < TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount + 1; i++)
        {
        
            retStr += Localization.Format("UINeedMinLevelOpen", string.Empty, (i + 1) * 5) + "[-]\n";
        }


        return retStr;
    }

    /// <summary>
    /// Resolves character to prefab to IconSquare name to texture. A null character or an unknown
    /// prefab gives null. Only this overload checks for null; the prefab overload needs a non-null
    /// prefab.
    /// </summary>
    public static Texture GetCharacterIconTexture(TGCharsTable.Character character)
    {
        if(character == null)
        {
            return null;
        }
        
        TGCharprefabsTable.CharPrefab prefab = TGCharprefabsTable.Instance.GetCharPrefab(character.CharPrefab);
        if(prefab == null)
        {
            return null;
        }

        return GetCharacterIconTexture(prefab);
    }

    public static Texture GetCharacterIconTexture(TGCharprefabsTable.CharPrefab Prefab)
    {
        return GetCharacterIconTexture(Prefab.IconSquare);
    }

    /// <summary>
    /// Synchronous load from the square character icon folder. The as cast gives null if the asset
    /// is not a Texture.
    /// </summary>
    public static Texture GetCharacterIconTexture(string icon)
    {
        return TGLoader.Load("Textures/Character_Icon/Character_Icon_Square/" + icon, "tex") as Texture;
    }

    public static Texture GetRaidBossTexture(string icon)
    {
        return TGLoader.Load("ADV/Characters/" + icon, "tex") as Texture;
    }

    public static Texture GetCommonItemIconTexture(string Icon)
    {
        return TGLoader.Load("Textures/Item_Icon/" + Icon, "tex") as Texture;
    }

    public static Texture GetHTIconTexture(string icon)
    {
        return TGLoader.Load("Textures/HT_Icon/" + icon, "tex") as Texture;
    }

    public static Texture GetBossIconTexture(string icon)
    {
        return TGLoader.Load("Textures/Boss_Icon/" + icon, "tex") as Texture;
    }
    
    /// <summary>
    /// Arms and Armor have their own workshop icons. Every other part type, including rings and
    /// pendants, gets the accessory icon.
    /// </summary>
    public static string GetForgeIconName( TGEnums.EquipItemPartTypes parttypes ) 
	{
        string IconName = string.Empty;
        
        if(parttypes == TGEnums.EquipItemPartTypes.Arms)
            IconName = "UI_Icon_WeaponWorkshop";
        else if(parttypes == TGEnums.EquipItemPartTypes.Armor)
            IconName = "UI_Icon_ArmorWorkshop";
        else
            IconName = "UI_Icon_AccessoryWorkshop";
        
        return IconName;
    }
    
    /// <summary>
    /// Maps each timed boost event to its sprite name. Other event types give an empty string.
    /// </summary>
    public static string GetEventIcon(TGEnums.TimeEventType type)
    {
        switch (type)
        {
            case TGEnums.TimeEventType.AP:
                return "event_ap_boost";
            case TGEnums.TimeEventType.BP:
                return "event_bp_boos";
            case TGEnums.TimeEventType.HeroExp:
                return "event_exp_boost";
            case TGEnums.TimeEventType.ItemExp:
                return "event_item_boost";
            case TGEnums.TimeEventType.FormationExp:
                return "event_formation_exp_boost";
            case TGEnums.TimeEventType.FriendShip:
                return "event_friend_ship_boost";
            case TGEnums.TimeEventType.Gold:
                return "event_gold_boost";
            case TGEnums.TimeEventType.Drop:
                return "event_item_drop_boost";
        }
        
        return string.Empty;
    }
    
    /// <summary>
    /// The "n0" format groups thousands with the current culture's separator and shows no decimals.
    /// Under en-US, 1234567 gives "1,234,567".
    /// </summary>
    public static string GetThousandComma(int InValue)
    {
        return InValue.ToString("n0");
    }

    /// <summary>
    /// Ranks 1 to 5 map to the large C to SS icons. Other values give an empty string.
    /// </summary>
    public static string GetRankIconLarge(int InRank)
    {
        switch (InRank)
        {
            case 1:
                return "Icon_Rank_Large_C";
            case 2:
                return "Icon_Rank_Large_B";
            case 3:
                return "Icon_Rank_Large_A";
            case 4:
                return "Icon_Rank_Large_S";
            case 5:
                return "Icon_Rank_Large_SS";
        }

        return string.Empty;
    }
    
    /// <summary>
    /// Floats a label upward by 100 local units while fading it out over 2 seconds, then hides it
    /// and puts it back where it started so the same label can be reused.
    /// </summary>
    public static IEnumerator LabelEffectProcedure(UILabel ExpEffect, string InExp)
    {
        Vector3 OriPos = ExpEffect.transform.localPosition;

        ExpEffect.text = InExp;
        ExpEffect.gameObject.SetActive(true);
        TweenPosition.Begin(ExpEffect.gameObject, 2.0f, ExpEffect.transform.localPosition + new Vector3(0, 100, 0));
        // The zero-duration call sets alpha to full at once, so the 2-second fade on the next line
        // always starts fully opaque.
        TweenAlpha.Begin(ExpEffect.gameObject, 0f, 1f);
        TweenAlpha.Begin(ExpEffect.gameObject, 2.0f, 0f);

        yield return GetWaitForSeconds(2.0f);

        // Restoring the saved position undoes the upward tween, ready for the next use.
        ExpEffect.gameObject.SetActive(false);
        ExpEffect.gameObject.transform.localPosition = OriPos;
    }

    /// <summary>
    /// maketeam picks the Job_Block sprite family for team building and the Square_Block family
    /// otherwise. Unlisted formation types give an empty string.
    /// </summary>
    public static string GetJobSlotName(TGEnums.CharFormationTypes InJob, bool maketeam = false)
    {
        switch (InJob)
        {
            case TGEnums.CharFormationTypes.Knight:
                return maketeam ? "UI_Icon_Job_Block_Knight" : "UI_Icon_Square_Block_Knight";
            case TGEnums.CharFormationTypes.Warrior:
                return maketeam ? "UI_Icon_Job_Block_Warrior" : "UI_Icon_Square_Block_Warrior";
            case TGEnums.CharFormationTypes.Assassin:
                return maketeam ? "UI_Icon_Job_Block_Thief" : "UI_Icon_Square_Block_Thief";
            case TGEnums.CharFormationTypes.Archer:
                return maketeam ? "UI_Icon_Job_Block_Archer" : "UI_Icon_Square_Block_Archer";
            case TGEnums.CharFormationTypes.Magician:
                return maketeam ? "UI_Icon_Job_Block_Wizard" : "UI_Icon_Square_Block_Wizard";
            case TGEnums.CharFormationTypes.Priest:
                return maketeam ? "UI_Icon_Job_Block_Cleric" : "UI_Icon_Square_Block_Cleric";
            case TGEnums.CharFormationTypes.Front:
                return maketeam ? "UI_Icon_Job_Block_Vanguard" : "UI_Icon_Square_Block_Vanguard";
            case TGEnums.CharFormationTypes.Middle:
                return maketeam ? "UI_Icon_Job_Block_Halfback" : "UI_Icon_Square_Block_Halfback";
            case TGEnums.CharFormationTypes.Rear:
                return maketeam ? "UI_Icon_Job_Block_Rear" : "UI_Icon_Square_Block_Rear";
            case TGEnums.CharFormationTypes.All:
                return maketeam ? "UI_Icon_Job_Block_Reder" : "UI_Icon_Square_Block_Reder";
            case TGEnums.CharFormationTypes.None:
                return maketeam ? "UI_Icon_Job_Block_Empty" : "UI_Icon_Square_Block_Empty";
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns localized display names for the equipment categories. Categories not listed give an
    /// empty string.
    /// </summary>
    public static string GetItemCategory(TGEnums.EquipItemCategory InCategory)
    {
        switch (InCategory)
        {
            case TGEnums.EquipItemCategory.OneHandSword:
                return Localization.Get("EquipCategoryOneHandSword");
            case TGEnums.EquipItemCategory.TwoHandSword:
                return Localization.Get("EquipCategoryTwoHandSword");
            case TGEnums.EquipItemCategory.Knuckle:
                return Localization.Get("EquipCategoryKnuckle");
            case TGEnums.EquipItemCategory.Dagger:
                return Localization.Get("EquipCategoryDagger");
            case TGEnums.EquipItemCategory.Bow:
                return Localization.Get("EquipCategoryBow");
            case TGEnums.EquipItemCategory.Gun:
                return Localization.Get("EquipCategoryGun");
            case TGEnums.EquipItemCategory.Mace:
                return Localization.Get("EquipCategoryMace");
            case TGEnums.EquipItemCategory.Wand:
                return Localization.Get("EquipCategoryWand");
            case TGEnums.EquipItemCategory.LightArmor:
                return Localization.Get("EquipCategoryLightArmor");
            case TGEnums.EquipItemCategory.HeavyArmor:
                return Localization.Get("EquipCategoryHeavyArmor");
            case TGEnums.EquipItemCategory.Bracelet:
                return Localization.Get("EquipCategoryBracelet");
            case TGEnums.EquipItemCategory.Ring:
                return Localization.Get("EquipCategoryRing");
            case TGEnums.EquipItemCategory.Amulet:
                return Localization.Get("EquipCategoryAmulet");
        }

        return string.Empty;
    }

    /// <summary>
    /// Loads and instantiates the item icon prefab. With a parent, local scale and position are
    /// reset after reparenting, because assigning transform.parent keeps the world transform and
    /// would leave the icon at an inherited scale and offset. Without a parent, the icon stays at
    /// the scene root.
    /// </summary>
    public static GameObject CreateItemIcon(Transform InParent = null)
    {
        GameObject prefab = TGLoader.Load("UI/UI_new/UIWiz_ItemEquip", "prf") as GameObject;

        GameObject go = GameObject.Instantiate(prefab);

        if (InParent != null)
        {
            go.transform.parent = InParent;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
        }

        return go;
    }

    /// <summary>
    /// -1 means "no sound" and gives an empty string, as does an index missing from the sound
    /// table. Otherwise it returns the resource name.
    /// </summary>
    public static string GetSoundResource(int InIndex)
    {
        if(InIndex == -1)
        {
            return string.Empty;
        }

        if(TGSoundsTable.Instance.GetSound(InIndex) == null)
        {
            return string.Empty;
        }

        return TGSoundsTable.Instance.GetSound(InIndex).resource;
    }

    /// <summary>
    /// Replaces every "%NICK%" with the coloured nickname wrapped in [c]...[/c]. Unlike the
    /// particle variants, it runs even when the nickname is empty, which leaves just the tags.
    /// </summary>
    public static void ParseNick(StringBuilder InData)
    {
        sb2.Length = 0;
        sb2.Append("[22ff88][c]");
        sb2.Append(TGMasterInfos.Instance.NickName);
        sb2.Append("[/c][-]");

        InData.Replace("%NICK%", sb2.ToString());
    }

    /// <summary>
    /// Like ParseNick for "%NICK_WAKWA%", but it appends the Korean "and" particle that matches the
    /// nickname's last syllable. An empty nickname returns early and leaves the token in the text.
    /// </summary>
    public static void ParseNickWaKwa(StringBuilder InData)
    {
        if(TGMasterInfos.Instance.NickName.Length == 0)
        {
            return;
        }

        sb2.Length = 0;
        sb2.Append("[22ff88][c]");
        sb2.Append(TGMasterInfos.Instance.NickName);
        sb2.Append("[/c][-]");

        // Hangul syllables occupy 11172 code points starting at U+AC00, in groups of 28 that share
        // an initial and vowel, with the final consonant as the index within the group. An offset
        // outside 0..11171 is not a Hangul syllable and gets the consonant-final form. Index % 28
        // == 0 means no final consonant: U+AC00 gives offset 0 and the vowel-final form, while
        // U+AC01 gives 1 and the consonant-final form.
        int jong = TGMasterInfos.Instance.NickName[TGMasterInfos.Instance.NickName.Length - 1] - 0xAC00;

        if (jong < 0 || jong > 11171)
        {
            sb2.Append("과");
        }
        else if (jong % 28 == 0)
        {
            sb2.Append("와");
        }
        else
        {
            sb2.Append("과");
        }

        InData.Replace("%NICK_WAKWA%", sb2.ToString());
    }

    /// <summary>
    /// Same syllable test as ParseNickWaKwa, for the quotative particle and the "%NICK_RAGO%"
    /// token.
    /// </summary>
    public static void ParseNickRagoIrago(StringBuilder InData)
    {
        if (TGMasterInfos.Instance.NickName.Length == 0)
        {
            return;
        }

        sb2.Length = 0;
        sb2.Append("[22ff88][c]");
        sb2.Append(TGMasterInfos.Instance.NickName);
        sb2.Append("[/c][-]");

        int jong = TGMasterInfos.Instance.NickName[TGMasterInfos.Instance.NickName.Length - 1] - 0xAC00;

        if (jong < 0 || jong > 11171)
        {
            sb2.Append("이라고");
        }
        else if (jong % 28 == 0)
        {
            sb2.Append("라고");
        }
        else
        {
            sb2.Append("이라고");
        }

        InData.Replace("%NICK_RAGO%", sb2.ToString());
    }

    /// <summary>
    /// Same syllable test, for the object particle and the "%NICK_EUL%" token.
    /// </summary>
    public static void ParseNickEulRul(StringBuilder InData)
    {
        if (TGMasterInfos.Instance.NickName.Length == 0)
        {
            return;
        }

        sb2.Length = 0;
        sb2.Append("[22ff88][c]");
        sb2.Append(TGMasterInfos.Instance.NickName);
        sb2.Append("[/c][-]");

        int jong = TGMasterInfos.Instance.NickName[TGMasterInfos.Instance.NickName.Length - 1] - 0xAC00;

        if (jong < 0 || jong > 11171)
        {
            sb2.Append("을");
        }
        else if (jong % 28 == 0)
        {
            sb2.Append("를");
        }
        else
        {
            sb2.Append("을");
        }

        InData.Replace("%NICK_EUL%", sb2.ToString());
    }

    /// <summary>
    /// Same syllable test, for the subject particle and the "%NICK_IGA%" token.
    /// </summary>
    public static void ParseNickIGa(StringBuilder InData)
    {
        if (TGMasterInfos.Instance.NickName.Length == 0)
        {
            return;
        }

        sb2.Length = 0;
        sb2.Append("[22ff88][c]");
        sb2.Append(TGMasterInfos.Instance.NickName);
        sb2.Append("[/c][-]");

        int jong = TGMasterInfos.Instance.NickName[TGMasterInfos.Instance.NickName.Length - 1] - 0xAC00;

        if (jong < 0 || jong > 11171)
        {
            sb2.Append("이");
        }
        else if (jong % 28 == 0)
        {
            sb2.Append("가");
        }
        else
        {
            sb2.Append("이");
        }

        InData.Replace("%NICK_IGA%", sb2.ToString());
    }

    /// <summary>
    /// Same syllable test, for the topic particle and the "%NICK_EUN%" token.
    /// </summary>
    public static void ParseNickEunNun(StringBuilder InData)
    {
        if (TGMasterInfos.Instance.NickName.Length == 0)
        {
            return;
        }

        sb2.Length = 0;
        sb2.Append("[22ff88][c]");
        sb2.Append(TGMasterInfos.Instance.NickName);
        sb2.Append("[/c][-]");

        int jong = TGMasterInfos.Instance.NickName[TGMasterInfos.Instance.NickName.Length - 1] - 0xAC00;

        if (jong < 0 || jong > 11171)
        {
            sb2.Append("은");
        }
        else if (jong % 28 == 0)
        {
            sb2.Append("는");
        }
        else
        {
            sb2.Append("은");
        }

        InData.Replace("%NICK_EUN%", sb2.ToString());
    }

    /// <summary>
    /// Replaces the tags %CHAR:id%, %DUNGEON:id%, %ITEM:id%, %NPC:id% and %TOWN:id% with the
    /// coloured, localized name of that table row. An id missing from its table leaves the tag
    /// unchanged. A non-numeric id makes int.Parse throw, and a tag with no closing percent makes
    /// the Substring length negative, which also throws.
    /// </summary>
    public static void ParseTag(StringBuilder InData)
    {
        // Scanning a fixed snapshot keeps the search positions stable while InData changes length
        // through the replacements.
        string sb = InData.ToString();

        int idx = 0;

        while ((idx = sb.IndexOf("%CHAR:", idx)) != -1)
        {
            int idx2 = sb.IndexOf("%", idx + 1);
            string ID = sb.Substring(idx + 6, idx2 - idx - 6);
            TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter(int.Parse(ID));
            if (character != null)
            {
                // Replace swaps every occurrence of this exact tag at once, so when the scan
                // reaches a repeat of the same tag later in the snapshot, the call changes
                // nothing.
                InData.Replace("%CHAR:" + ID + "%", GetAttrColor(character.Stats.ATTR) + "[c]" + Localization.Get(character.NameSID) + "[/c][-]");
            }

            // The next search starts at the closing percent, so it moves past this tag to the next
            // one.
            idx = idx2;
        }

        idx = 0;

        while ((idx = sb.IndexOf("%DUNGEON:", idx)) != -1)
        {
            int idx2 = sb.IndexOf("%", idx + 1);
            string ID = sb.Substring(idx + 9, idx2 - idx - 9);
            TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(int.Parse(ID));
            if (dungeon != null)
            {
                InData.Replace("%DUNGEON:" + ID + "%", "[ff2222][c]" + Localization.Get(dungeon.NameSID) + "[/c][-]");
            }

            idx = idx2;
        }

        idx = 0;

        while ((idx = sb.IndexOf("%ITEM:", idx)) != -1)
        {
            int idx2 = sb.IndexOf("%", idx + 1);
            string ID = sb.Substring(idx + 6, idx2 - idx - 6);
            TGItemsTable.Item item = TGItemsTable.Instance.GetItem(int.Parse(ID));
            if (item != null)
            {
                // Item names are coloured by rarity through GetRarityColor, which gives white for
                // an out-of-range rarity.
                InData.Replace("%ITEM:" + ID + "%", BBCodeFromColor(GetRarityColor(item.Rarity)) + "[c]" + Localization.Get(item.NameSID) + "[/c][-]");
            }

            idx = idx2;
        }

        idx = 0;

        while ((idx = sb.IndexOf("%NPC:", idx)) != -1)
        {
            int idx2 = sb.IndexOf("%", idx + 1);
            string ID = sb.Substring(idx + 5, idx2 - idx - 5);
            TGNpcsTable.NPC npc = TGNpcsTable.Instance.GetNPC(int.Parse(ID));
            if (npc != null)
            {
                InData.Replace("%NPC:" + ID + "%", "[22ff22][c]" + Localization.Get(npc.NameSID) + "[/c][-]");
            }

            idx = idx2;
        }

        idx = 0;

        while ((idx = sb.IndexOf("%TOWN:", idx)) != -1)
        {
            int idx2 = sb.IndexOf("%", idx + 1);
            string ID = sb.Substring(idx + 6, idx2 - idx - 6);
            TGTownsTable.Town town = TGTownsTable.Instance.GetTown(int.Parse(ID));
            if (town != null)
            {
                InData.Replace("%TOWN:" + ID + "%", "[22ff22][c]" + Localization.Get(town.NameSID) + "[/c][-]");
            }

            idx = idx2;
        }
    }

    /// <summary>
    /// Returns the opposite gate direction. EAST, and any value other than SOUTH, WEST and NORTH,
    /// gives WEST.
    /// </summary>
    public static TGEnums.TownGateDir GetLinkDir(TGEnums.TownGateDir InDir)
    {
        if (InDir == TGEnums.TownGateDir.SOUTH)
        {
            return TGEnums.TownGateDir.NORTH;
        }
        else if (InDir == TGEnums.TownGateDir.WEST)
        {
            return TGEnums.TownGateDir.EAST;
        }
        else if (InDir == TGEnums.TownGateDir.NORTH)
        {
            return TGEnums.TownGateDir.SOUTH;
        }
        else
        {
            return TGEnums.TownGateDir.WEST;
        }
    }
	
	/// <summary>
	/// True only for the five elemental raid tokens.
	/// </summary>
	public static bool IsRaidToken(TGEnums.ShopItemType ShopItemType)
	{
		if( ShopItemType == TGEnums.ShopItemType.DarkToken || ShopItemType == TGEnums.ShopItemType.LightToken || 
			ShopItemType == TGEnums.ShopItemType.FireToken || ShopItemType == TGEnums.ShopItemType.AquaToken || 
			ShopItemType == TGEnums.ShopItemType.EarthToken ) 
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns the master's current balance of the given raid token, or 0 for any other shop item
	/// type.
	/// </summary>
	public static int MasterRaidToken(TGEnums.ShopItemType ShopItemType)
	{
		if(ShopItemType == TGEnums.ShopItemType.DarkToken)
        {
            return TGMasterInfos.Instance.MasterDT;
        }
        else if(ShopItemType == TGEnums.ShopItemType.LightToken)
        {
            return TGMasterInfos.Instance.MasterLT;
        }
        else if(ShopItemType == TGEnums.ShopItemType.FireToken)
        {
            return TGMasterInfos.Instance.MasterFT;
        }
        else if(ShopItemType == TGEnums.ShopItemType.AquaToken)
        {
            return TGMasterInfos.Instance.MasterAT;
        }
        else if(ShopItemType == TGEnums.ShopItemType.EarthToken)
        {
            return TGMasterInfos.Instance.MasterET;
        }	
		
		return 0;
	}

    /// <summary>
    /// Top-bar icon name for each of the five raid tokens. Other shop item types give an empty
    /// string.
    /// </summary>
    public static string GetTokenIConName(TGEnums.ShopItemType ItemType)
    {
        switch(ItemType)
        {
            case TGEnums.ShopItemType.DarkToken:
                return "UI_Top_c_4";
            case TGEnums.ShopItemType.LightToken:
                return "UI_Top_c_5";
            case TGEnums.ShopItemType.EarthToken:
                return "UI_Top_c_6";
            case TGEnums.ShopItemType.FireToken:
                return "UI_Top_c_7";
            case TGEnums.ShopItemType.AquaToken:
                return "UI_Top_c_8";
        }

        return string.Empty;
    }

    /// <summary>
    /// Copies the text into sb1, replaces the plain nickname, resolves table tags, and then, only
    /// when Localization.language is 0, the five particle-bearing nickname tokens. The plain
    /// "%NICK%" replacement does not touch them, because in those tokens "%NICK" is followed by an
    /// underscore, not a percent.
    /// </summary>
    public static string ParseString(string InStr)
    {
        sb1.Length = 0;
        sb1.Append(InStr);

        ParseNick(sb1);
        ParseTag(sb1);

        if (Localization.language == 0)
        {
            ParseNickEunNun(sb1);
            ParseNickIGa(sb1);
            ParseNickEulRul(sb1);
            ParseNickRagoIrago(sb1);
            ParseNickWaKwa(sb1);
        }

        return sb1.ToString();
    }

    /// <summary>
    /// Skill icon frame for each of the five elements. Other attributes give an empty string.
    /// </summary>
    public static string GetSkillIconFrame(TGEnums.AttrTypes InAttr)
    {
        switch(InAttr)
        {
            case TGEnums.AttrTypes.Aqua:
                return "UI_Skill_Frame_02_Water";
            case TGEnums.AttrTypes.Earth:
                return "UI_Skill_Frame_03_Earth";
            case TGEnums.AttrTypes.Light:
                return "UI_Skill_Frame_04_Light";
            case TGEnums.AttrTypes.Dark:
                return "UI_Skill_Frame_05_Dark";
            case TGEnums.AttrTypes.Fire:
               return "UI_Skill_Frame_01_Fire";
        }

        return string.Empty;
    }

    /// <summary>
    /// Attack and Heal have fixed icons. For NA, the skill's continuous effect is looked up: a
    /// missing entry gives the buff icon, a Negative applying-text type gives the debuff icon, and
    /// anything else gives the buff icon. Other apply types give an empty string.
    /// </summary>
    public static string GetSkillTypeIcon(TGSkillsTable.Skill InSkill)
    {
        switch(InSkill.ApplyType)
        {
           case TGEnums.SkillApplyTypes.Attack:
               return "UI_Skill_Type_Block_Attak01_01";
            case TGEnums.SkillApplyTypes.Heal:
                return "UI_Skill_Type_Block_Healing02_01";
            case TGEnums.SkillApplyTypes.NA:
                TGConteffectsTable.ContEff contEffTable = TGConteffectsTable.Instance.GetContEff(InSkill.ContEffect.Index);
                if(contEffTable == null)
                {
                    return "UI_Skill_Type_Block_Buff03_01";
                }
                else if(contEffTable.ApplyingText.Type == TGEnums.ContEffApplyingTextTypes.Negative)
                {
                    return "UI_Skill_Type_Block_Debuff_01";
                }
                
                return "UI_Skill_Type_Block_Buff03_01";
        }

        return string.Empty;
    }

    /// <summary>
    /// For enemy targeting, the icon depends on shape (entire side, row, column, cross, or other)
    /// and on range 1 to 3. A range outside 1 to 3 falls out of the chain and gives the empty
    /// string at the end.
    /// </summary>
    public static string GetSkillRangeIcon(TGSkillsTable.Skill InSkill)
    {
        if (InSkill.Targetting.Faction == TGEnums.TargettingFactions.Foe)
        {
            if (InSkill.Targetting.Type == TGEnums.TargettingApplyTypes.Entireness || InSkill.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness)
            {
                return "UI_Skill_Unit_NewBlock_07";
            }
            else if (InSkill.Targetting.Type == TGEnums.TargettingApplyTypes.Row)
            {
                if (InSkill.Targetting.Range == 1)
                {
                    return "UI_Skill_Unit_NewBlock_02";
                }
                else if (InSkill.Targetting.Range == 2)
                {
                    return "UI_Skill_Unit_NewBlock_04";
                }
                else if (InSkill.Targetting.Range == 3)
                {
                    return "UI_Skill_Unit_NewBlock_06";
                }
            }
            else if (InSkill.Targetting.Type == TGEnums.TargettingApplyTypes.Column)
            {
                if (InSkill.Targetting.Range == 1)
                {
                    return "UI_Skill_Unit_NewBlock_14";
                }
                else if (InSkill.Targetting.Range == 2)
                {
                    return "UI_Skill_Unit_NewBlock_15";
                }
                else if (InSkill.Targetting.Range == 3)
                {
                    return "UI_Skill_Unit_NewBlock_16";
                }
            }
            else if (InSkill.Targetting.Type == TGEnums.TargettingApplyTypes.Cross)
            {
                if (InSkill.Targetting.Range == 1)
                {
                    return "UI_Skill_Unit_NewBlock_11";
                }
                else if (InSkill.Targetting.Range == 2)
                {
                    return "UI_Skill_Unit_NewBlock_12";
                }
                else if (InSkill.Targetting.Range == 3)
                {
                    return "UI_Skill_Unit_NewBlock_13";
                }
            }
            else
            {
                if (InSkill.Targetting.Range == 1)
                {
                    return "UI_Skill_Unit_NewBlock_01";
                }
                else if (InSkill.Targetting.Range == 2)
                {
                    return "UI_Skill_Unit_NewBlock_03";
                }
                else if (InSkill.Targetting.Range == 3)
                {
                    return "UI_Skill_Unit_NewBlock_05";
                }
            }
        }
        else
        {
            // For non-enemy targeting, range is ignored: entire side, row, and everything else
            // each have one icon.
            if (InSkill.Targetting.Type == TGEnums.TargettingApplyTypes.Entireness || InSkill.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness)
            {
                return "UI_Skill_Unit_NewBlock_10";
            }
            else if (InSkill.Targetting.Type == TGEnums.TargettingApplyTypes.Row)
            {
                return "UI_Skill_Unit_NewBlock_09";
            }
            
            return "UI_Skill_Unit_NewBlock_08";
        }

        return string.Empty;
    }

    public static bool CanCastShadow()
    {
        return SystemInfo.supportsShadows && TGQualitySelector.Instance != null && TGQualitySelector.Instance.Quality == TGQualitySelector.QualityType.Fantastic && false;
    }

    /// <summary>
    /// Resets the global shader values read by all materials: white sub-ambient, a plain white
    /// sight texture, no fog, the given light colour, and a fixed light direction normalized to
    /// unit length.
    /// </summary>
    public static void ResetGlobalShaderProp(Color LightColor)
    {
        Shader.SetGlobalColor("SubAmbientColor", Color.white);
        Shader.SetGlobalTexture("_SightTex", Texture2D.whiteTexture);
        Shader.SetGlobalColor("LightColor", LightColor);
        Shader.SetGlobalColor("FogColor", Color.clear);
        Shader.SetGlobalVector("LightDir", new Vector3(0.5f, -1f, 0.5f).normalized);
    }
    
    
    /// <summary>
    /// Server time derived from the last sync point plus real time elapsed since then. It is
    /// computed once per frame and cached, so every call in one frame sees the same value. Trace:
    /// ServerTime 12:00:00 synced at realtime 100.0, queried at 103.25, gives 12:00:03.250.
    /// </summary>
    public static System.DateTime CurTime()
    {
        if(LastTick != Time.frameCount)
        {
            // Before InitServerTime has been called, the first query becomes the sync point, so
            // time counts from the device UTC time captured when the class was initialized.
            if(LastSyncTime == 0.0f)
            {
                LastSyncTime = Time.realtimeSinceStartup;
            }
            
            float curElapsed = Time.realtimeSinceStartup - LastSyncTime;
            // The float elapsed time is split into whole seconds and milliseconds, so 3.25 becomes
            // 3 s and 250 ms. Anything below a millisecond is dropped.
            tmpTime = ServerTime + new System.TimeSpan(0, 0, 0, (int)curElapsed, (int)((curElapsed - (int)curElapsed) * 1000f));
            LastTick = Time.frameCount;
        }
            
        return tmpTime;
    }
    
    /// <summary>
    /// Call this when a server timestamp arrives. LastTick is not reset, so a CurTime call later in
    /// the same frame still returns the value cached before the sync.
    /// </summary>
    public static void InitServerTime(System.DateTime InServerTime)
    {
        LastSyncTime = Time.realtimeSinceStartup;
        ServerTime = InServerTime;
    } 
    
    /// <summary>
    /// Server time at the last sync point. It starts as device UTC until InitServerTime replaces
    /// it.
    /// </summary>
    private static System.DateTime ServerTime = System.DateTime.UtcNow;
    
    /// <summary>
    /// Value of CurTime cached for the frame recorded in LastTick.
    /// </summary>
    private static System.DateTime tmpTime = System.DateTime.UtcNow;
    
    /// <summary>
    /// Time.frameCount of the last CurTime computation.
    /// </summary>
    private static int LastTick = 0;
    
    /// <summary>
    /// Time.realtimeSinceStartup at the last sync. 0 means not yet synced.
    /// </summary>
    private static float LastSyncTime = 0;

    /// <summary>
    /// Schedules one notification for each stamina type that will refill completely. It is not
    /// scheduled when that stamina is already at or above its maximum.
    /// </summary>
    public static void RegisterPushAPBPRemainTime()
    {
        System.DateTime curTime = CurTime();

        // Stamina.Min is the number of minutes per recovered point, turned into a TimeSpan.
        System.TimeSpan StaminaTime = System.TimeSpan.FromTicks((long)TGEconomyconstsTable.Instance.MainConsts.Stamina.Min * System.TimeSpan.TicksPerMinute);

        // Last point update + one interval - now gives the time left until the next point arrives.
        System.TimeSpan APGap = new System.TimeSpan(TGMasterInfos.Instance.APointUpdateTime.Ticks + StaminaTime.Ticks - curTime.Ticks);
        System.TimeSpan BPGap = new System.TimeSpan(TGMasterInfos.Instance.BPointUpdateTime.Ticks + StaminaTime.Ticks - curTime.Ticks);

        int FirstAP = 0;
        if (TGMasterInfos.Instance.APoint < TGMasterInfos.Instance.MaxAPoint)
        {
            // Example: Max 100, current 97, Min 5 and 120 s to the next point gives (100 - 97 - 1)
            // * 300 + 120 = 720 s until full.
            FirstAP = (int)((TGMasterInfos.Instance.MaxAPoint - TGMasterInfos.Instance.APoint - 1) * TGEconomyconstsTable.Instance.MainConsts.Stamina.Min * 60 + APGap.TotalSeconds);
        }            

        int FirstBP = 0;
        if (TGMasterInfos.Instance.BPoint < TGMasterInfos.Instance.MaxBPoint)
        {
            FirstBP = (int)((TGMasterInfos.Instance.MaxBPoint - TGMasterInfos.Instance.BPoint - 1) * TGEconomyconstsTable.Instance.MainConsts.Stamina.Min * 60 + BPGap.TotalSeconds);
        }            

        // Fixed ids 10000000 for AP and 10000001 for BP, so each stamina type has one notification
        // id.
        if(FirstAP > 0)
        {
            // The gap is measured on the server clock but added to device local time
            // (DateTime.Now), because the notification fires on the device's clock.
            LocalPushManager.NotificationMessage(10000000 , Localization.Get("UIPushGameTitle"), "[" + Localization.Get("UIPushAP") + "]" + Localization.Get("UIPushAPBPMessage"), System.DateTime.Now.AddSeconds(FirstAP), false, false, "app_icon_common");
        }

        if(FirstBP > 0)
        {
            LocalPushManager.NotificationMessage(10000001 , Localization.Get("UIPushGameTitle"), "[" + Localization.Get("UIPushBP") + "]" + Localization.Get("UIPushAPBPMessage"), System.DateTime.Now.AddSeconds(FirstBP), false, false, "app_icon_common");
        }
    }

    /// <summary>
    /// Masters below level 10 get no raid notifications.
    /// </summary>
    public static void RegisterPushRaidSchedule()
    {
        if (TGMasterInfos.Instance.MasterLevel < 10)
            return;

        //테이블에서 하드코딩 되어있는 스케쥴에서 가능한 일자 체크하여 예약
        foreach (TGDungeonscheduleTable.Schedule v in TGDungeonscheduleTable.Instance.m_Schedules)
        {
            // Only schedules whose dungeon exists and is a Raid dungeon are used.
            TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(v.DungeonIndex);    //던전타입 체크
            if (dungeon == null || dungeon.Type != TGEnums.DungeonTypes.Raid)
                continue;

            //오픈될 시점 도출
            DateTime schedule = TGEventDungeonManager.Instance.GetStartTime(v, true);
            // Time from the synced current time until the raid opens.
            TimeSpan term = schedule - CurTime();

            // The id is 30000000 plus the schedule index, so each schedule has its own
            // notification.
            LocalPushManager.NotificationMessage(30000000 + v.Index, 
                Localization.Get("UIPushGameTitle"), 
                "[" + Localization.Get("UIPushraid") + "] " + Localization.Format("UIPushraidMessage", Localization.Get(dungeon.NameSID)), 
                System.DateTime.Now.Add(term), 
                false, true, "app_icon_raid");

            //토, 일 모두 오픈일 경우 다음 날도 예약
            if (v.Sat && v.Sun)
            {
                // Raids open on both Saturday and Sunday get a second notification one day later,
                // with id 31000000 plus the schedule index.
                LocalPushManager.NotificationMessage(31000000 + v.Index, 
                    Localization.Get("UIPushGameTitle"), 
                    "[" + Localization.Get("UIPushraid") + "] " + Localization.Format("UIPushraidMessage", Localization.Get(dungeon.NameSID)), 
                    CurTime().Add(term).AddDays(1), 
                    false, true, "app_icon_raid");
            }
        }
    }
    
    /// <summary>
    /// Schedules timer-complete notifications for town buildings. For each building, only the first
    /// branch whose condition holds is used, so a building that is under construction never reaches
    /// the production checks below.
    /// </summary>
    public static void RegisterPushHolyTownEvent()
    {
        foreach(TGHolyTownManager.HolyTownBuildingData v in TGHolyTownManager.Instance.BuildingDatas.Values)
        {
            //건설중이거나 레벨업중인 건물 체크
            if(v.NowConstructing || v.NowUpgrading)
            {
                TimeSpan gap = CurTime() - v.ActionTime;
                // The build time grows with the target level: BuildTime 600 at level 2 needs 600 *
                // 3 = 1800 s from ActionTime.
                TimeSpan NeedTime = TimeSpan.FromSeconds(v.Table.BuildInfo.BuildTime * (v.Level + 1));
                if(gap < NeedTime)
                {
                    // Construction and upgrade use separate ids (20000001 and 20000000). The
                    // production-type branches below all share 20000002.
                    if(v.NowConstructing)
                        LocalPushManager.NotificationMessage(20000001, Localization.Get("UIPushGameTitle"), "[" + Localization.Get("UIPushtownbuild") + "] " + Localization.Get("UIPushtownbuildMessage"), System.DateTime.Now.AddSeconds(NeedTime.TotalSeconds - gap.TotalSeconds), false, false, "app_icon_town");
                    if(v.NowUpgrading)
                        LocalPushManager.NotificationMessage(20000000, Localization.Get("UIPushGameTitle"), "[" + Localization.Get("UIPushtownLvUp") + "] " + Localization.Get("UIPushtownLvUpMessage"), System.DateTime.Now.AddSeconds(NeedTime.TotalSeconds - gap.TotalSeconds), false, false, "app_icon_town");
                }
            }
            //생산건물 체크
            else if(v.Table.Index == 203)
            {
                // One unit is produced every 1 / (rate + bonus * (level - 1)) hours. Rate 2, bonus
                // 1 at level 3 gives 4 per hour, so 15 minutes.
                TimeSpan NeedTime = TimeSpan.FromHours(1.0f / (v.Table.Production.ProductionPerHour + v.Table.Production.LevelBonus * (v.Level - 1)));
                TimeSpan gap = CurTime() - v.ActionTime;
                if(gap < NeedTime)
                    LocalPushManager.NotificationMessage(20000002, Localization.Get("UIPushGameTitle"), "[" + Localization.Get("UIPushtownproduct") + "] " + Localization.Get("UIPushtownproductMessage"), System.DateTime.Now.AddSeconds(NeedTime.TotalSeconds - gap.TotalSeconds), false, false, "app_icon_town");   
            }
            //광산 채굴중 체크
            else if (v.Action == TGHolyTownManager.ActionType.Mining)
            {
                TimeSpan Gap = CurTime() - v.ActionTime;
                // Mining finishes MaxTime minutes after ActionTime, so the notification is set for
                // the seconds left until then.
                float MaxSeconds = v.Table.Production.MaxTime * 60.0f;
                float Seconds = (float)Gap.TotalSeconds;
                if(Seconds < MaxSeconds)
                    LocalPushManager.NotificationMessage(20000002, Localization.Get("UIPushGameTitle"), "[" + Localization.Get("UIPushtownproduct") + "] " + Localization.Get("UIPushtownproductMessage"), System.DateTime.Now.AddSeconds(MaxSeconds - Seconds), false, false, "app_icon_town");
            }
            //에테르 타워
            else if(v == TGHolyTownManager.Instance.HolyTower)
            {
                TimeSpan NeedTime = TimeSpan.FromHours(1.0f / v.Table.Production.ProductionPerHour);
                // The time left is taken from the manager rather than from ActionTime.
                TimeSpan Gap = TGHolyTownManager.Instance.GetRemainHolyTowerTime();
                if(Gap < NeedTime)
                    LocalPushManager.NotificationMessage(20000002, Localization.Get("UIPushGameTitle"), "[" + Localization.Get("UIPushtownproduct") + "] " + Localization.Get("UIPushtownproductMessage"), System.DateTime.Now.AddSeconds(NeedTime.TotalSeconds - Gap.TotalSeconds), false, false, "app_icon_town");
            }
            //영웅 훈련 체크
            else if(v.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Training)
            {
                if(v.RelActions != null)
                {
                    // Picks the earliest ActionTime among entries with a positive hero id in
                    // Values[0]. With no such entry, HeroID stays 0 and the branch continues only
                    // if GetHero(0) finds a hero.
                    DateTime MaxDate = DateTime.MaxValue;
                    long HeroID = 0;
                    for(int i=0;i<v.RelActions.Count;i++)
                    {
                        //잘못된 로직
                        if(v.RelActions[i].Values[0] <= 0)
                            continue;
                        
                        if(MaxDate > v.RelActions[i].ActionTime)
                        {
                            MaxDate = v.RelActions[i].ActionTime;
                            HeroID = v.RelActions[i].Values[0];
                        }
                    }
                    
                    TimeSpan Gap = CurTime() - MaxDate;
                    TGHeroes.TGHeroSlot hero = TGHeroes.Instance.GetHero(HeroID);
                    if(hero == null)
                        continue;
                    // Training minutes are read at the hero's rarity minus one, so rarity 1 uses
                    // the first entry.
                    TimeSpan NeedTime = TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Training.Times[hero.CharacterInfo.Table.Rarity-1]);
                    if(Gap < NeedTime)
                        LocalPushManager.NotificationMessage(20000004, Localization.Get("UIPushGameTitle"), "[" + Localization.Get("UIPushtownTraining") + "] " + Localization.Get("UIPushtownTrainingMessage"), System.DateTime.Now.AddSeconds(NeedTime.TotalSeconds - Gap.TotalSeconds), false, false, "app_icon_town");
                }
            }
            //장비 강화 체크
            else if(v.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Forge)
            {
                if(v.RelActions != null)
                {
                    DateTime MaxDate = DateTime.MaxValue;
                    long ItemID = 0;
                    for(int i=0;i<v.RelActions.Count;i++)
                    {
                        //잘못된 로직
                        if(v.RelActions[i].Values[0] <= 0)
                            continue;
                        
                        if(MaxDate > v.RelActions[i].ActionTime)
                        {
                            MaxDate = v.RelActions[i].ActionTime;
                            ItemID = v.RelActions[i].Values[0];
                        }
                    }
                    
                    TimeSpan Gap = CurTime() - MaxDate;
                    // Same earliest-entry search as training, but over forge actions. The item's
                    // rarity minus one selects the reinforce duration.
                    TGEquipments.TGEquipmentData item = TGEquipments.Instance.GetItem(ItemID);
                    if(item == null)
                        continue;
                    TimeSpan NeedTime = TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Reinforce.Times[item.ItemTable.Rarity-1]);
                    if(Gap < NeedTime)
                        LocalPushManager.NotificationMessage(20000005, Localization.Get("UIPushGameTitle"), "[" + Localization.Get("UIPushtownForge") + "] " + Localization.Get("UIPushtownForgeMessage"), System.DateTime.Now.AddSeconds(NeedTime.TotalSeconds - Gap.TotalSeconds), false, false, "app_icon_town");
                }
            }
            //장비 가챠 체크
            else if(v.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Gacha)
            {
                // Uses the same per-unit production formula as building 203.
                TimeSpan NeedTime = TimeSpan.FromHours(1.0f / (v.Table.Production.ProductionPerHour + v.Table.Production.LevelBonus * (v.Level - 1)));
                TimeSpan gap = CurTime() - v.ActionTime;
                if(gap < NeedTime)
                    LocalPushManager.NotificationMessage(20000002, Localization.Get("UIPushGameTitle"), "[" + Localization.Get("UIPushtownproduct") + "] " + Localization.Get("UIPushtownproductMessage"), System.DateTime.Now.AddSeconds(NeedTime.TotalSeconds - gap.TotalSeconds), false, false, "app_icon_town");
            }
        }
    }

    /// <summary>
    /// Returns false when the AP cap is below needPoint (via APBaseMaxCheckOnPopup) or when current
    /// AP is short. In either case a popup is shown and the return value does not wait for the
    /// player's answer. A missing TGMasterInfos passes both checks.
    /// </summary>
    public static bool APCheckOnPopup(int needPoint)
    {
        if (!APBaseMaxCheckOnPopup(needPoint)) return false;

        if (TGMasterInfos.Instance != null && TGMasterInfos.Instance.APoint < needPoint)
        {
            // The first callback opens a second message offering to charge AP for the listed
            // premium-currency price, and confirming it calls OnPurchaseAPOK. The second callback
            // opens the AP shop.
            TGWndOpenHelper.Instance.ShowConfirmWnd
            (
                string.Empty,
                Localization.Format("UIMsgJoinNeedAP", TGEconomyconstsTable.Instance.MainConsts.APCharge.SuperGodStone),
                TGUIMsg.MsgType.YesOrNo,
                () =>
                {
                    TGUIMsg.Instance.ShowMsg
                    (
                        string.Empty,
                        Localization.Format("UIMsgChargeAP", TGEconomyconstsTable.Instance.MainConsts.APCharge.SuperGodStone),
                        TGUIMsg.MsgType.LongYesOrNo,
                        () => 
                        {
                            TGUITopBar.Instance.OnPurchaseAPOK();
                        },
                        null
                    );
                },
                () =>
                {
                    TGWndOpenHelper.Instance.ShowAPBPShop(TGUIAPChargePopup.ChargeType.AP);
                }
            );

            return false;
        }


        return true;
    }

    /// <summary>
    /// Mirror of APCheckOnPopup for BP: a cap check first, then current BP, with the same
    /// two-callback window leading to a BP charge or the BP shop.
    /// </summary>
    public static bool BPCheckOnPopup(int needPoint)
    {
        if (!BPBaseMaxCheckOnPopup(needPoint)) return false;

        if (TGMasterInfos.Instance != null && TGMasterInfos.Instance.BPoint < needPoint)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd
            (
                string.Empty,
                Localization.Format("UIMsgJoinNeedBP", TGEconomyconstsTable.Instance.MainConsts.BPCharge.SuperGodStone),
                TGUIMsg.MsgType.YesOrNo,
				() =>
				{
					TGUIMsg.Instance.ShowMsg
					(
						string.Empty,
						Localization.Format("UIMsgChargeBP", TGEconomyconstsTable.Instance.MainConsts.BPCharge.SuperGodStone),
						TGUIMsg.MsgType.LongYesOrNo,
						() => 
						{
							TGUITopBar.Instance.OnPurchaseBPOK();
						},
						null
					);
				},
				() =>
				{
					TGWndOpenHelper.Instance.ShowAPBPShop(TGUIAPChargePopup.ChargeType.BP);
		        }
			);
		
		    return false;
		}

        return true;
	}

	/// <summary>
	/// Shows a single OK message and returns false when even a full AP bar could not cover
	/// needPoint, so charging would not help.
	/// </summary>
	public static bool APBaseMaxCheckOnPopup(int needPoint)
	{
	    if (TGMasterInfos.Instance != null && TGMasterInfos.Instance.MaxAPoint < needPoint)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd
            (
                string.Empty,
                Localization.Get("UIMsgJoinNeedAPRank"),
                TGUIMsg.MsgType.OK
            );

            return false;
        }
	    return true;
	}

	/// <summary>
	/// The BP version of the cap check, with its own message key.
	/// </summary>
	public static bool BPBaseMaxCheckOnPopup(int needPoint)
    {
	    if (TGMasterInfos.Instance != null && TGMasterInfos.Instance.MaxBPoint < needPoint)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd
            (
                string.Empty,
                Localization.Get("UIMsgJoinNeedBPRank"),
                TGUIMsg.MsgType.OK
            );

            return false;
        }

	    return true;
	}
    
    /// <summary>
    /// Checks the given party, or when Checknumber is -1 the current normal or raid party. It fails
    /// first on an empty party and then on a missing or invalid leader. isPopup false suppresses
    /// the messages but keeps the same return value.
    /// </summary>
    public static bool PartyCheckOnPopup(bool isRaid = false, int Checknumber = -1,  bool isPopup = true)
    {
        int CheckNum = 0;
        if(Checknumber == -1)
        {
            CheckNum = !isRaid ? TGMasterInfos.Instance.CurrentParty : TGMasterInfos.Instance.CurrentRaidParty;
        }
        else
        {
            CheckNum = Checknumber;
        }
        
        if (TGMasterInfos.Instance.GetPartyInfo(CheckNum).IsEmpty())
        {
            if(isPopup)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd
                (
                    string.Empty,
                    Localization.Get("NeedPartyMember"),
                    TGUIMsg.MsgType.OK
                );
            }

            return false;
        }

        if (!TGMasterInfos.Instance.GetPartyInfo(CheckNum).IsLeaderValid())
        {
            if(isPopup)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd
                (
                    string.Empty,
                    Localization.Get("NeedLeader"),
                    TGUIMsg.MsgType.OK
                );
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Formats time elapsed since InTime in one unit: over 7 days gives a fixed text, over 1 day
    /// gives days, over 1 hour gives hours, and anything else gives minutes. A future InTime gives
    /// a negative span and lands in the minutes branch.
    /// </summary>
    public static string GetProcessedTime(System.DateTime InTime)
    {
        System.TimeSpan ProcessedTime = CurTime() - InTime;

        if (ProcessedTime > new System.TimeSpan(7, 0, 0, 0, 0))
        {
            return Localization.Get("UIRemainWeekOver");
        }
        else if (ProcessedTime > new System.TimeSpan(1, 0, 0, 0, 0))
        {
            // Hours is only the hour component, but below one day it equals the total whole hours:
            // 3 h 20 min shows 3.
            return ProcessedTime.Days.ToString() + Localization.Get("UIReaminDay");
        }
        else if (ProcessedTime > new System.TimeSpan(1, 0, 0))
        {
            return ProcessedTime.Hours.ToString() + Localization.Get("UIRemainHour");
        }
        else
        {
            return ProcessedTime.Minutes.ToString() + Localization.Get("UIRemainMinute");
        }
    }
    
    /// <summary>
    /// Like GetProcessedTime but takes a span and adds weeks and seconds. 16 days shows 2 weeks
    /// through integer division, and 45 s falls to the seconds branch.
    /// </summary>
    public static string GetProcessedTimeEX(System.TimeSpan ProcessedTime)
    {
        if (ProcessedTime > new System.TimeSpan(7, 0, 0, 0, 0))
        {
            return ((int)(ProcessedTime.Days / 7)).ToString() + Localization.Get("UIRemainWeek");
        }
        else if (ProcessedTime > new System.TimeSpan(1, 0, 0, 0, 0))
        {
            return ProcessedTime.Days.ToString() + Localization.Get("UIReaminDay");
        }
        else if (ProcessedTime > new System.TimeSpan(1, 0, 0))
        {
            return ProcessedTime.Hours.ToString() + Localization.Get("UIRemainHour");
        }
        else if (ProcessedTime > new System.TimeSpan(0, 1, 0))
        {
            return ProcessedTime.Minutes.ToString() + Localization.Get("UIRemainMinute");
        }
        else
        {
            return ProcessedTime.Seconds.ToString() + Localization.Get("UIRemainSecond");
        }
    }
    
    /// <summary>
    /// Reads the list as alternating key and value entries. A trailing odd entry is ignored, empty
    /// keys are skipped, and the first value for a repeated key wins. Example:
    /// ["Command","Go","Msg","Hi"] gives two entries.
    /// </summary>
    public static Dictionary<string, string> GetStrListToDict(BetterList<string> elementsStrings, bool isComment = false)
    {
        Dictionary<string, string> dictData = new Dictionary<string, string>();
        for (int i = 0; i < elementsStrings.size/2; i++)
        {
            if (string.IsNullOrEmpty(elementsStrings[i * 2]))
            {
                continue;
            }
            if (dictData.ContainsKey(elementsStrings[i * 2]))
            {
                continue;
            }
            dictData.Add(elementsStrings[i * 2], elementsStrings[i * 2 + 1]);
        }
        // In comment mode, a list without a "Command" key is discarded and replaced by a single
        // CommentMessage entry holding the first element.
        if (isComment)
        {
            if (!dictData.ContainsKey("Command"))
            {
                dictData.Clear();
                dictData.Add("CommentMessage", elementsStrings[0]);
            }
        }        
        return dictData;
    }
    
    /// <summary>
    /// Each job-specific slot type accepts only its matching job. Front accepts Knight or Warrior,
    /// Middle accepts Thief or Archer, and Rear accepts Wizard or Cleric. All, None and any other
    /// type accept every job. Example: a Thief in a Front slot returns false.
    /// </summary>
    public static bool IsAvailableBattle(int InJob, TGEnums.CharFormationTypes InType)
    {
        if (InType == TGEnums.CharFormationTypes.Knight && InJob != (int)TGEnums.CharJobTypes.Knight)
        {
            return false;
        }

        if (InType == TGEnums.CharFormationTypes.Warrior && InJob != (int)TGEnums.CharJobTypes.Warrior)
        {
            return false;
        }

        if (InType == TGEnums.CharFormationTypes.Assassin && InJob != (int)TGEnums.CharJobTypes.Thief)
        {
            return false;
        }

        if (InType == TGEnums.CharFormationTypes.Archer && InJob != (int)TGEnums.CharJobTypes.Archer)
        {
            return false;
        }

        if (InType == TGEnums.CharFormationTypes.Magician && InJob != (int)TGEnums.CharJobTypes.Wizard)
        {
            return false;
        }

        if (InType == TGEnums.CharFormationTypes.Priest && InJob != (int)TGEnums.CharJobTypes.Cleric)
        {
            return false;
        }

        if (InType == TGEnums.CharFormationTypes.Front && InJob != (int)TGEnums.CharJobTypes.Knight && InJob != (int)TGEnums.CharJobTypes.Warrior)
        {
            return false;
        }

        if (InType == TGEnums.CharFormationTypes.Middle && InJob != (int)TGEnums.CharJobTypes.Thief && InJob != (int)TGEnums.CharJobTypes.Archer)
        {
            return false;
        }

        if (InType == TGEnums.CharFormationTypes.Rear && InJob != (int)TGEnums.CharJobTypes.Wizard && InJob != (int)TGEnums.CharJobTypes.Cleric)
        {
            return false;
        }

        return true;
    }

    public static TGEnums.TGDevicePlatform GetDevicePlatform()
    {
        return TGEnums.TGDevicePlatform.Android;
    }

    public delegate void DelayCallFunction();
    /// <summary>
    /// Runs function on the next frame through a coroutine on TGSceneManager. Nothing happens when
    /// function is null or there is no scene manager, and the call is lost if that object stops
    /// before the next frame.
    /// </summary>
    public static void CallFunctionAfterOneTick(DelayCallFunction function)
    {
        if (function != null && TGSceneManager.Instance != null)
            TGSceneManager.Instance.StartCoroutine(CallFunctionAfterOneTickRoutine(function));
    }

    private static IEnumerator CallFunctionAfterOneTickRoutine(DelayCallFunction function)
    {
        // Yielding null resumes on the next frame, after this frame's updates have finished.
        yield return null;
        if (function != null) function();
    }

    /// <summary>
    /// Cache of WaitForSeconds objects keyed by the exact float duration. Entries are never
    /// removed, so each distinct duration adds one entry for the life of the process.
    /// </summary>
    private static Dictionary<float, WaitForSeconds> WaitForSecondsDict = new Dictionary<float, WaitForSeconds>();
    
    /// <summary>
    /// Returns a shared WaitForSeconds for the duration and creates it on first use. The same
    /// object can be yielded by several coroutines at once, because it only tells Unity how long to
    /// wait.
    /// </summary>
    public static WaitForSeconds GetWaitForSeconds(float time)
    {
        WaitForSeconds wait = null;
        if (WaitForSecondsDict.TryGetValue(time, out wait))
        {
            return wait;
        }
        
        wait = new WaitForSeconds(time);
        WaitForSecondsDict.Add(time, wait);
        
        return wait;
    }
    
    /// <summary>
    /// Single shared instances of the end-of-frame and fixed-update wait objects, reused by every
    /// caller.
    /// </summary>
    private static WaitForEndOfFrame mWaitForEndOfFrame = new WaitForEndOfFrame();
    public static WaitForEndOfFrame WaitForEndOfFrame{ get { return mWaitForEndOfFrame; } }
    
    private static WaitForFixedUpdate mWaitForFixedUpdate = new WaitForFixedUpdate();
    public static WaitForFixedUpdate WaitForFixedUpdate{ get { return mWaitForFixedUpdate; } }

    /// <summary>
    /// Badge text capped at 99, so 150 shows "99". Negative values pass through unchanged.
    /// </summary>
    public static string NoticeText(int val)
    {
        return Mathf.Min(99, val).ToString();
    }
    /// <summary>
    /// A badge that shows "!" when set and nothing otherwise.
    /// </summary>
    public static string NoticeTextEX(bool val)
    {
        return val ? "!" : string.Empty;
    }


    #region Adjust Operation
    /// <summary>
    /// Sends an analytics event through the Adjust SDK, using the token that GetAdjustEventToken
    /// returns for the given event key.
    /// </summary>
    public static void Adjust(string str)
    {
        com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent(GetAdjustEventToken(str));
        com.adjust.sdk.Adjust.trackEvent(adjustEvent);
    }
    
    /// <summary>
    /// Maps an event key to its Adjust token. The lookup table is built from the alternating key
    /// and token array on the first call and kept in keytokenDic afterwards.
    /// </summary>
    public static string GetAdjustEventToken(string eventkey)
    {
        string[] adjustkeys = { "0001_download_all_start", "ADJUST_TOKEN_01", "0002_download_all_end", "ADJUST_TOKEN_02", "0003_download_only_need_start", "ADJUST_TOKEN_03", "0004_download_only_need_end", "ADJUST_TOKEN_04", "0100_play_zadius_adv_start", "ADJUST_TOKEN_05", "0101_play_zadius_adv_skip", "ADJUST_TOKEN_06", "0101_play_zadius_adv_start", "ADJUST_TOKEN_07", "0102_play_movie_start", "ADJUST_TOKEN_08", "0103_play_movie_end", "ADJUST_TOKEN_09", "0104_input_nick_start", "ADJUST_TOKEN_10", "0105_input_nick_end", "ADJUST_TOKEN_11", "0106_play_blackpearl_island_cinem", "ADJUST_TOKEN_12", "0107_play_blackpearl_island_end", "ADJUST_TOKEN_13", "0108_start_adventure_adv_start", "ADJUST_TOKEN_14", "0109_start_adventure_adv_skip", "ADJUST_TOKEN_15", "0109_start_adventure_adv_end", "ADJUST_TOKEN_16", "0110_skip_tutorial", "ADJUST_TOKEN_17", "0111_start_tutorial", "ADJUST_TOKEN_18", "0112_teach_manual_battle_start", "ADJUST_TOKEN_19", "0113_push_skill_button_long", "ADJUST_TOKEN_20", "0114_push_attack_button", "ADJUST_TOKEN_21", "0115_teach_sp", "ADJUST_TOKEN_22", "0116_push_use_ulti", "ADJUST_TOKEN_23", "0117_teach_use_drag_start", "ADJUST_TOKEN_24", "0119_teach_use_drag_end", "ADJUST_TOKEN_25", "0120_teach_get_ex_sp", "ADJUST_TOKEN_26", "0121_teach_auto_battle_start", "ADJUST_TOKEN_27", "0122_teach_auto_battle_end", "ADJUST_TOKEN_28", "0123_teach_ulti_auto_battle_start", "ADJUST_TOKEN_29", "0124_teach_ulti_auto_battle_end", "ADJUST_TOKEN_30", "0130_hero_gacha_start", "ADJUST_TOKEN_31", "0131_hero_gacha_end", "ADJUST_TOKEN_32", "0132_make_team_start", "ADJUST_TOKEN_33", "0133_make_team_end", "ADJUST_TOKEN_34", "0134_item_gacha_start", "ADJUST_TOKEN_35", "0135_item_gacha_end", "ADJUST_TOKEN_36", "0136_equip_item_gacha_start", "ADJUST_TOKEN_37", "0137_equip_item_gacha_end", "ADJUST_TOKEN_38", "0138_buy_item_start", "ADJUST_TOKEN_39", "0139_buy_item_end", "ADJUST_TOKEN_40", "0140_battle_item_start", "ADJUST_TOKEN_41", "0141_battle_item_end", "ADJUST_TOKEN_42", "0151_comm_with_murdoch", "ADJUST_TOKEN_43", "0152_comm_with_host", "ADJUST_TOKEN_44", "0152_comm_with_tina", "ADJUST_TOKEN_45", "0153_comm_with_fred", "ADJUST_TOKEN_46", "0154_comm_with_teo", "ADJUST_TOKEN_47", "0155_comm_with_rufus", "ADJUST_TOKEN_48", "0156_exittown", "ADJUST_TOKEN_49", "0157_1_stage_start", "ADJUST_TOKEN_50", "0158_1_battle_start", "ADJUST_TOKEN_51", "0159_1_battle_end", "ADJUST_TOKEN_52", "0160_2_battle_start", "ADJUST_TOKEN_53", "0161_2_battle_end", "ADJUST_TOKEN_54", "0162_3_battle_start", "ADJUST_TOKEN_55", "0163_3_battle_end", "ADJUST_TOKEN_56", "0164_damd_appear_start", "ADJUST_TOKEN_57", "0164_damd_appear_end", "ADJUST_TOKEN_58", "0165_comm_with_host", "ADJUST_TOKEN_59", "0166_comm_with_murdoch", "ADJUST_TOKEN_60", "0167_raspia_burn_start", "ADJUST_TOKEN_61", "0168_raspia_burn_end", "ADJUST_TOKEN_62", "0169_raspia_exit_adv_start", "ADJUST_TOKEN_63", "0170_raspia_exit_adv_end", "ADJUST_TOKEN_64", "0171_enter_burn_raspia", "ADJUST_TOKEN_65", "0172_exit_burn_raspia", "ADJUST_TOKEN_66", "0173_2_stage_loading_start", "ADJUST_TOKEN_67", "0174_2_stage_loading_end", "ADJUST_TOKEN_68", "0175_1_battle_start", "ADJUST_TOKEN_69", "0176_1_battle_end", "ADJUST_TOKEN_70", "0177_2_battle_start", "ADJUST_TOKEN_71", "0178_2_battle_end", "ADJUST_TOKEN_72", "0179_murdoch_die_adv_start", "ADJUST_TOKEN_73", "0180_murdoch_die_adv_skip", "ADJUST_TOKEN_74", "0181_murdoch_die_adv_end", "ADJUST_TOKEN_75", "supergodstone120", "ADJUST_TOKEN_76", "supergodstone480", "ADJUST_TOKEN_77", "supergodstone960", "ADJUST_TOKEN_78", "supergodstone2000", "ADJUST_TOKEN_79", "supergodstone3500", "ADJUST_TOKEN_80", "supergodstone5500", "ADJUST_TOKEN_81", "supergodstone9800", "ADJUST_TOKEN_82", "firstpurchasesupergodstone1", "ADJUST_TOKEN_83", "firstpurchasesupergodstone2", "ADJUST_TOKEN_84", "firstpurchasesupergodstone3", "ADJUST_TOKEN_85", "firstpurchasepackage1", "ADJUST_TOKEN_86", };

        if (keytokenDic == null)
        {
            keytokenDic = new Dictionary<string, string>();

            // Dictionary.Add throws on a repeated key, so every key in the array must be distinct
            // or the first call fails.
            for (int i = 0; i < adjustkeys.Length / 2; i++)
            {
                keytokenDic.Add(adjustkeys[i * 2], adjustkeys[i * 2 + 1]);
            }
        }

        string value = eventkey;
        // On a miss, TryGetValue writes null into value, so an unknown key gives null rather than
        // the key itself.
        keytokenDic.TryGetValue(eventkey, out value);
        
        return value;
    }
    #endregion

    #region Common
    public static string Input(string title, string value) { return value; }
    #endregion

    /// <summary>
    /// Lazily filled by GetAdjustEventToken and never cleared.
    /// </summary>
    private static Dictionary<string, string> keytokenDic = null;    
}
