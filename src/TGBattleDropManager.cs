/*
 * Spawns item and hero drops at battle slots and plays their drop effects. AddItem and AddHero are
 * coroutines that build a DropItem object, play its drop sound, put an icon-textured mesh under
 * its TGDropItem root and queue the object in DropObjects. AddObject queues an object built
 * elsewhere. ShowDropEffect waits for the queued drop animations to finish, starts every
 * TGDropItem, waits until every queued object is destroyed, then clears the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class TGBattleDropManager : MonoBehaviour
{
    /// <summary>
    /// Each queued object must carry a TGDropItem, because ShowDropEffect calls Play on it without
    /// a check.
    /// </summary>
    public List<GameObject> DropObjects = new List<GameObject>();

    static System.WeakReference s_Instance = new System.WeakReference(null);

    /// <summary>
    /// The drop object is placed at once, but the icon mesh and the DropObjects entry are added
    /// only after the resource and sound loads finish.
    /// </summary>
    public IEnumerator AddItem(TGSlotPosition InPosition, int InItemIndex, int InRotation, int InItemCount)
    {
        GameObject DropItemPrefab = (GameObject)TGLoader.Load("Effect/DropItem/DropItem", "prf");
        GameObject DropItemObject = MonoBehaviour.Instantiate(DropItemPrefab);
        DropItemObject.transform.parent = TGBattle.Instance.Root3D.transform;
        DropItemObject.transform.localPosition = TGBattleSlotManager.Instance.GetSlotPos(InPosition);
        DropItemObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Each rotation step turns the drop 60 degrees about y; e.g. InRotation 2 gives 120
        // degrees.
        DropItemObject.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 60.0f * InRotation, 0.0f));

        // Loads the same prefab that TGLoader.Load fetches further down.
        yield return StartCoroutine(TGLoader.LoadGlobalResource("Effect/DropItem/DroppedItemDefault", "prf"));

        yield return StartCoroutine(TGLoader.LoadAsyncSound(TGItemsTable.Instance.GetItem(InItemIndex).Sounds.Dropping, TGLoader.AssetType.VOLITILE));
        TGSoundManager.Instance.PlayBattleSound(TGItemsTable.Instance.GetItem(InItemIndex).Sounds.Dropping);

        GameObject getCharacterPrefab = (GameObject)TGLoader.Load("Effect/DropItem/DroppedItemDefault", "prf");
        GameObject getCharacterObject = MonoBehaviour.Instantiate(getCharacterPrefab);
        MeshRenderer[] Renderers = getCharacterObject.GetComponentsInChildren<MeshRenderer>(true);
        // Reading material gives each renderer its own material copy, so setting the icon texture
        // changes only this drop.
        for (int i = 0; i < Renderers.Length; i++)
            Renderers[i].material.mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(InItemIndex).Icon);

        TGDropItem GetCharacterEffectComp = DropItemObject.GetComponent<TGDropItem>();

        getCharacterObject.transform.parent = GetCharacterEffectComp.Root.transform;
        getCharacterObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        getCharacterObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        GetCharacterEffectComp.ObjectRoot = getCharacterObject;
        // Uses the reward item count at the moment this line runs, which is after the loads above.
        GetCharacterEffectComp.RootIndex = TGRewardInfo.Instance.Items.Count;
        GetCharacterEffectComp.ItemIndex = InItemIndex;
        GetCharacterEffectComp.ItemCount = InItemCount;

        DropObjects.Add(DropItemObject);
    }

    /// <summary>
    /// Follows the same steps as AddItem, with three differences: it plays the drop sound of the
    /// SuperGodStoneIndex item, textures the mesh with the hero's character icon, and sets
    /// HeroIndex instead of an item index and count.
    /// </summary>
    public IEnumerator AddHero(TGSlotPosition InPosition, int InHeroIndex, int InRotation)
    {
        GameObject DropItemPrefab = (GameObject)TGLoader.Load("Effect/DropItem/DropItem", "prf");
        GameObject DropItemObject = MonoBehaviour.Instantiate(DropItemPrefab);
        DropItemObject.transform.parent = TGBattle.Instance.Root3D.transform;
        DropItemObject.transform.localPosition = TGBattleSlotManager.Instance.GetSlotPos(InPosition);
        DropItemObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        DropItemObject.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 60.0f * InRotation, 0.0f));

        yield return StartCoroutine(TGLoader.LoadGlobalResource("Effect/DropItem/DroppedItemDefault", "prf"));

        yield return StartCoroutine(TGLoader.LoadAsyncSound(TGItemsTable.Instance.GetItem(TGGlobal.SuperGodStoneIndex).Sounds.Dropping, TGLoader.AssetType.VOLITILE));
        TGSoundManager.Instance.PlayBattleSound(TGItemsTable.Instance.GetItem(TGGlobal.SuperGodStoneIndex).Sounds.Dropping);

        GameObject getCharacterPrefab = (GameObject)TGLoader.Load("Effect/DropItem/DroppedItemDefault", "prf");
        GameObject getCharacterObject = MonoBehaviour.Instantiate(getCharacterPrefab);
        MeshRenderer[] Renderers = getCharacterObject.GetComponentsInChildren<MeshRenderer>(true);
        for (int i = 0; i < Renderers.Length; i++)
            Renderers[i].material.mainTexture = TGUtil.GetCharacterIconTexture(TGCharsTable.Instance.GetCharacter(InHeroIndex));

        TGDropItem GetCharacterEffectComp = DropItemObject.GetComponent<TGDropItem>();

        getCharacterObject.transform.parent = GetCharacterEffectComp.Root.transform;
        getCharacterObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        getCharacterObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        GetCharacterEffectComp.ObjectRoot = getCharacterObject;
        GetCharacterEffectComp.RootIndex = TGRewardInfo.Instance.Items.Count;
        GetCharacterEffectComp.HeroIndex = InHeroIndex;

        DropObjects.Add(DropItemObject);
    }

    public void AddObject(GameObject InObject)
    {
        DropObjects.Add(InObject);
    }

    /// <summary>
    /// An empty queue ends at once.
    /// </summary>
    public IEnumerator ShowDropEffect()
    {
        if (DropObjects.Count == 0)
            yield break;
        
		// Phase one waits frame by frame while any queued object's Animator is in a state named
		// DropItem with normalizedTime under 1. Destroyed objects and objects without an Animator
		// are ignored.
		while (true)
		{
			bool dropAniStillPlaying = false;
			foreach (GameObject CharacterObject in DropObjects)
			{
				if(CharacterObject == null)
					continue;

				if(CharacterObject.GetComponent<Animator>())
				{
					AnimatorStateInfo animState = CharacterObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
					if(animState.IsName("DropItem") &&  animState.normalizedTime < 1.0f)
                    {
                        dropAniStillPlaying = true;
					}
				}
			}
			
			if(dropAniStillPlaying)
			{
                yield return TGUtil.WaitForEndOfFrame;
			}
			else
			{
				break;
			}
		}

        // Phase two starts every drop that still exists.
        foreach (GameObject CharacterObject in DropObjects)
        {
			if(CharacterObject == null)
				continue;

            CharacterObject.GetComponent<TGDropItem>().Play();
        }

        // Phase three checks, each frame, the first entry that still exists and restarts it if it
        // is not playing. The loop ends only once every entry tests as null, so each TGDropItem
        // object has to be destroyed for this coroutine to finish.
        bool animPlayFinished = false;
        while (!animPlayFinished)
        {
            animPlayFinished = true;

            foreach (GameObject CharacterObject in DropObjects)
            {
                if (CharacterObject)
                {
                    if (!CharacterObject.GetComponent<TGDropItem>().IsPlay)
                    {
                        CharacterObject.GetComponent<TGDropItem>().Play();
                    }
                    animPlayFinished = false;
                    break;
                }
            }
            if (animPlayFinished) break;
            yield return TGUtil.WaitForEndOfFrame;
        }

        // Clears the queue so later drops start from an empty list.
        DropObjects.Clear();
    }


    void Awake()
    {
        // Singleton Rule
        s_Instance.Target = this;
    }

    public static TGBattleDropManager Instance
    {
        get
        {
            return (TGBattleDropManager)s_Instance.Target;
        }
    }
}
