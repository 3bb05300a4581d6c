/*
 * Fills and shows a hero tooltip from a character's table data. Awake caches child widgets by name
 * and hides the root. ShowHeroInfo then writes name, job and description and enables one row per
 * active skill up to MaxSkillNum. It then sizes the background and places the description and root
 * from the skill count. Hide only deactivates the root.
 */
using UnityEngine;


class TGHeroTooltip : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake from children named grp_Skill_0 onward; each group must hold lbl_OwnSkill
    /// and spr_RankIcon.
    /// </summary>
    private UnityEngine.GameObject[] SkillGroup = new UnityEngine.GameObject[TGGlobal.MaxSkillNum];
    private UILabel[] LabelSkills = new UILabel[TGGlobal.MaxSkillNum];
    private UISprite[] SpriteRanks = new UISprite[TGGlobal.MaxSkillNum];

    const float MaxY = 300;
    const float MaxX = 466;

    public UnityEngine.GameObject MsgRoot;

    UISprite Background;
    UILabel LabelName;
    UILabel LabelDesc;
    UISprite SpriteJob;
    UILabel LabelJob;

    static TGHeroTooltip s_Instance = null;
    public static TGHeroTooltip Instance { get { return s_Instance; } }
    // Use this for initialization
    private void Awake()
    {
        // The most recent Awake wins if several tooltips exist.
        s_Instance = this;

        Background = TGUtil.GetChild(transform, "sprBg").GetComponent<UISprite>();
        LabelName = TGUtil.GetChild(transform, "lbl_Name").GetComponent<UILabel>();
        LabelDesc = TGUtil.GetChild(transform, "lb_lDesc").GetComponent<UILabel>();

        SpriteJob = TGUtil.GetChild(transform, "spr_JobIcon").GetComponent<UISprite>();
        LabelJob = TGUtil.GetChild(transform, "lbl_Job").GetComponent<UILabel>();

        for (int index = 0; index < TGGlobal.MaxSkillNum; ++index)
        {
            SkillGroup[index] = TGUtil.GetChild(transform, "grp_Skill_" + index);

            LabelSkills[index] = TGUtil.GetChild(SkillGroup[index].transform, "lbl_OwnSkill").GetComponent<UILabel>();
            SpriteRanks[index] = TGUtil.GetChild(SkillGroup[index].transform, "spr_RankIcon").GetComponent<UISprite>();
        }
            
        MsgRoot.SetActive(false);
    }


    public void ShowHeroInfo(Vector3 InPosition, TGCharacterInfo InHeroInfo)
    {
        // Only upper bounds are applied: a position of (500, 350) becomes (466, 300), and negative
        // values pass through unchanged.
        InPosition = new Vector3(Mathf.Min(InPosition.x, MaxX), Mathf.Min(InPosition.y, MaxY), InPosition.z);
        LabelName.text = InHeroInfo.Table.NameSID;
        LabelDesc.text = InHeroInfo.Table.Desc;
        SpriteJob.spriteName = TGUtil.GetJobIcon(InHeroInfo.Table.Job);
        LabelJob.text = TGJobsTable.Instance.GetJob(InHeroInfo.Table.Job).NameSID;

        for (int index = 0; index < TGGlobal.MaxSkillNum; ++index)
        {
            // Skills beyond MaxSkillNum get no row, but the layout below still counts them.
            if (index < InHeroInfo.Table.Skills.Actives.Count)
            {
                SkillGroup[index].SetActive(true);

                TGSkillsTable.Skill skill = TGSkillsTable.Instance.GetSkill(InHeroInfo.Table.Skills.Actives[index].Skill.Value);
                LabelSkills[index].text = skill.NameSID;
                SpriteRanks[index].spriteName = TGUtil.GetSkillRankIcon(skill.Rank);
            }
            else
            {
                SkillGroup[index].SetActive(false);
            }
        }

        // Each skill adds 40 units. With two skills the description sits at y = -95, the
        // background is 210 high and the root is raised 80 above the clamped position.
        LabelDesc.transform.localPosition = new Vector3(-165, -15 + -40 * InHeroInfo.Table.Skills.Actives.Count, 0);
        Background.height = 130 + 40 * InHeroInfo.Table.Skills.Actives.Count;

        MsgRoot.transform.localPosition = InPosition + new Vector3(0, 40 * InHeroInfo.Table.Skills.Actives.Count, 0);
        MsgRoot.SetActive(true);
    }

    public void Hide()
    {
        MsgRoot.SetActive(false);
    }

    void Init()
    {

    }
}
