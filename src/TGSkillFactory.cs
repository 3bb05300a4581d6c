/*
 * Builds skill objects from a skill table id by reflection. The row's SkillType is appended to
 * "TGSkill" to form a class name, which is instantiated and given its caster, table row, optional
 * add-effect and animation before Init runs.
 */
using UnityEngine;
using System;

/// <summary>
/// 스킬 팩토리.
/// </summary>
[AddComponentMenu("TG/Battle/SkillFactory")]
[ExecuteInEditMode]
public class TGSkillFactory : MonoBehaviour
{
	/// <summary>
	/// A weak reference, so Instance is null before Awake and does not by itself keep the component
	/// alive.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);
	
	void Awake()
	{
		s_Instance.Target = this;
	}
	
	public TGSkillBase CreateSkill(int id, string anim, TGBattleCharacter owner)
	{
		TGSkillsTable.Skill skillTable = TGSkillsTable.Instance.GetSkill(id);
		if(skillTable == null)
			return null;
		
		Type skillType = GetSkillType(skillTable);
		if(skillType == null)
			return null;
		
		// The named type needs a parameterless constructor and must derive from TGSkillBase,
		// otherwise this line throws.
		TGSkillBase skill = (TGSkillBase)Activator.CreateInstance(skillType);
		skill.Caster = owner;
		skill.SkillTable = skillTable;
		// An add-effect type of -1 means none, so AddEffect keeps its default.
		if( skillTable.AddEffect.Type != -1 )
		    skill.AddEffect = TGAddeffectsTable.Instance.GetAddEff(skillTable.AddEffect.Type);
		skill.AnimationName = anim;
		skill.Init();
		
		return skill;
	}
	
	public Type GetSkillType(TGSkillsTable.Skill skillTable)
	{
		// For example, SkillType "Cast" resolves to TGSkillCast. An unknown name makes
		// Type.GetType return null, and CreateSkill then returns null.
		return Type.GetType(string.Concat("TGSkill", skillTable.SkillType));
	}
	
	public static TGSkillFactory Instance
	{
		get { return (TGSkillFactory)s_Instance.Target; }
	}
}
