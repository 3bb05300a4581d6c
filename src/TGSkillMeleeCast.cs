using UnityEngine;


/// <summary>
/// 근접 스킬 타입.
/// </summary>
public class TGSkillMeleeCast : TGSkillCast
{
	/// <summary>
	/// Adds nothing to the cast skill; it exists so a table SkillType of "MeleeCast" resolves to a
	/// class.
	/// </summary>
	public TGSkillMeleeCast()
		: base()
	{
	}
}
