/*
 * Plays a skill cut-in for a caster and reports completion through IsEnd. Awake caches the
 * animator, set to unscaled time so the cut-in keeps playing when game time is slowed or paused,
 * along with every child illustration and the skill-name label. Show clears old textures, sets the
 * name and waits a frame. It then loads the caster's battle illustration into each illustration,
 * waits another frame, and polls until layer 0's current state has played through once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TGUISkillCutIn : MonoBehaviour
{
    [System.NonSerializedAttribute, HideInInspector]
    public bool IsEnd = false;
    public GameObject CharacterRoot;
    public GameObject SkillLabelRoot;
    Animator animator;
    private List<TGUICharIllust> Illusts = new List<TGUICharIllust>();
    UILabel LblSkillName;
    public void Awake()
    {
        animator = GetComponent<Animator>();
        animator.SetTimeUpdateMode(UnityEngine.Experimental.Director.DirectorUpdateMode.UnscaledGameTime);
        Illusts.AddRange(GetComponentsInChildren<TGUICharIllust>());
        LblSkillName = TGUtil.GetChild(transform, "lblSkillName").GetComponent<UILabel>();
    }

    public IEnumerator Show(TGSkillBase InSkill)
    {
        IsEnd = false;

        for (int i = 0; i < Illusts.Count; i++)
        {
            Illusts[i].mainTexture = null;
        }
        LblSkillName.text = InSkill.SkillTable.NameSID;
        yield return null;

        var charPrefab = TGCharprefabsTable.Instance.GetCharPrefab(InSkill.Caster.CharacterTable.CharPrefab);
        for (int i = 0; i < Illusts.Count; i++)
        {
            TGUtil.SetIllustImage(Illusts[i], charPrefab, TGADV.Facial.Battle, TGLoader.AssetType.VOLITILE, true);
        }

        yield return null;

        // normalizedTime passes 1.0 once the state has played through a full time; the check
        // repeats at the end of each frame.
        while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1.0f)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

        IsEnd = true;
    }    
}
