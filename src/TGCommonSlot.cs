/*
 * MonoBehaviour for a UI slot that shows a character's front-facing ("_F") Spine prefab as a
 * child. SetCharacter is a coroutine: it removes the previous figure, waits for TGLoader to load
 * the character data, then instantiates the prefab and prepares it for UI display. Preparing means
 * setting a color, shader, layer and UISpineAnimation depth, applying the pivot scale, and
 * disabling billboards. GetBonePosition reads a bone from the displayed skeleton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("TG/Common/Slot")]
public class TGCommonSlot : MonoBehaviour
{
    public delegate void ClickDelegate(TGCommonSlot InSlot);

    public GameObject CharacterObject;
	public int SlotID;
	public long InventoryID;
    bool IsFade = false;
    public TGEnums.CharFormationTypes FormationType;
    public ClickDelegate OnClickDelegate;

    public IEnumerator SetCharacter(TGCharacterInfo InCharacterInfo, bool InIsFade)
    {
        IsFade = InIsFade;

        Destroy(CharacterObject);

        // A null info leaves the slot empty.
        if (InCharacterInfo == null)
        {
            CharacterObject = null;
            yield break;
        }

        TGCharsTable.Character CharacterTable = InCharacterInfo.Table;

        GameObject charPrefabF = null;
        TGCharprefabsTable.CharPrefab prefabTable = TGCharprefabsTable.Instance.GetCharPrefab(CharacterTable.CharPrefab);
		
		
		// Waits for LoadCharacterData to finish before the synchronous Load below.
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadCharacterData(prefabTable,true, false));

        charPrefabF =
            (TGLoader.Load("Character/" + prefabTable.Race + "/" + prefabTable.Prefab + "_F", "prf") as GameObject);
		
        if (charPrefabF == null)
        {
            TGLogHandler.DebugWarning("not found resource " + prefabTable.Race + "/" + prefabTable.Prefab + "_F");
			yield break;
        }

        CharacterObject = GameObject.Instantiate(charPrefabF);

        CharacterObject.SetActive(true);
        SkeletonAnimation SkeletonRenderer = CharacterObject.GetComponentInChildren<SkeletonAnimation>();
        if (SkeletonRenderer == null)
        {
			yield break;
        }
		
		SkeletonRenderer.ForceUpdate = true;
		
		// A faded figure is drawn black at half alpha; otherwise it is drawn white.
		if(IsFade)
		{
			SkeletonRenderer.ObjectColor = new Color(0,0,0,.5f);
		}else
		{
			SkeletonRenderer.ObjectColor = Color.white;
		}
		
        SkeletonRenderer.ChangeShader(TGLoader.FindShader("TG/UI/TG Character For UI"));
		SkeletonRenderer.gameObject.layer = TGGlobal.TDUILayer;
		
		UISpineAnimation uispine = SkeletonRenderer.gameObject.GetComponent<UISpineAnimation>();
		if(uispine==null)
		{
			uispine = SkeletonRenderer.gameObject.AddComponent<UISpineAnimation>();
		}
		
		uispine.depth=300;
		uispine.MarkAsChanged();
			   
        CharacterObject.transform.parent = this.transform;
        CharacterObject.transform.localScale = Vector3.one;
        CharacterObject.transform.localPosition = Vector3.zero;
        CharacterObject.transform.localRotation = Quaternion.identity;

        SkeletonRenderer.transform.localScale = new Vector3(
            SkeletonRenderer.transform.localScale.x * prefabTable.Pivots.Scale.x,
            SkeletonRenderer.transform.localScale.y * prefabTable.Pivots.Scale.y,
            SkeletonRenderer.transform.localScale.z);

        // Disables every TGBillboard under the slot, including those on inactive objects.
        TGBillboard[] billboards = GetComponentsInChildren<TGBillboard>(true);
        for (int i = 0; i < billboards.Length; i++)
        {
            billboards[i].enabled = false;
        }
    }

    /// <summary>
    /// The dictionary is created on each call, so every lookup goes through FindBone. Vector3.zero
    /// is returned when the object is inactive, the skeleton is missing, or the bone is not found.
    /// CharacterObject must be non-null.
    /// </summary>
    public Vector3 GetBonePosition(string InBoneName)
    {
        Dictionary<string, Spine.Bone> SABones = new Dictionary<string, Spine.Bone>();
        SkeletonAnimation SA = CharacterObject.GetComponentInChildren<SkeletonAnimation>();
        Spine.Bone b = null;
        SkeletonAnimation SAActive = null;
        if (CharacterObject.activeSelf)
        {
            if (SABones.ContainsKey(InBoneName))
            {
                b = SABones[InBoneName];
            }
            else
            {
                SAActive = SA;
            }
        }

        if (b == null)
        {
            if (SAActive == null || SAActive.skeleton == null)
                return Vector3.zero;

            b = SAActive.skeleton.FindBone(InBoneName);

            if (b == null)
                return Vector3.zero;

            SABones.Add(InBoneName, b);
        }

        // Multiplies the bone's world x/y by SA's local-to-world and the slot object's
        // world-to-local matrices.
        return CharacterObject.transform.worldToLocalMatrix * SA.gameObject.transform.localToWorldMatrix * (new Vector3(b.worldX, b.worldY, 0f));
    }
}
