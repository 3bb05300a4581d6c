/*
 * Describes one cinematic participant. ParseXml reads its kind, and LoadRelAsset preloads the
 * character data or prefab it needs. Play binds RelGameObject to the camera's parent, to a created
 * or looked-up actor, or to a created prefab, then hands over to the base PlayBaseRoutine. Stop
 * destroys the bound object unless the entity is the camera.
 */
using UnityEngine;
using System.Collections;
using System;

using System.Xml;

public class TGCEntityNode : TGCinematicNode
{
	public enum EntityTypeEnum
	{
		Char,
		Prefab,
		Camera,
		SceneEffect,
		Object,
		Environment,
	}
	
	public EntityTypeEnum				EntityType;
	
	/// <summary>
	/// Bound during Play. Child TGCDoNode steps act on this object.
	/// </summary>
	public GameObject					RelGameObject;
	
	public override void ParseXml (XmlNode node)
	{
		base.ParseXml (node);
		
		EntityType = (EntityTypeEnum)Enum.Parse(typeof(EntityTypeEnum), GetString("EntityType", string.Empty));
	}
	
	public override IEnumerator Play ()
	{
		if (EntityType == EntityTypeEnum.Camera)
		{
			// The camera entity binds to the main camera's parent, and Stop never destroys it.
			if (Camera.main != null && Camera.main.transform.parent != null)
			{
				RelGameObject = Camera.main.transform.parent.gameObject;
			}
		}
		else if (EntityType == EntityTypeEnum.Char)
		{
			// Any of these attributes means a new actor is created. Otherwise an existing actor is
			// looked up by EntityName.
			if (HasValue("CharPrefab") || HasValue("CharTable") || HasValue("NPCTable"))
			{
				if (RelCinematic != null)
				{
					RelGameObject = RelCinematic.CreateActor(this);
					
					if (RelGameObject != null)
					{
						RelGameObject.SetActive(GetBool("Active", true));
					}
				}
			}
			else
			{
				if (RelCinematic != null)
				{
					RelGameObject = RelCinematic.GetActor(GetString("EntityName", string.Empty));
				}
			}
		}
		else if (EntityType == EntityTypeEnum.Prefab)
		{
			if (HasValue("Prefab"))
			{
				if (RelCinematic != null)
				{
					RelGameObject = RelCinematic.CreatePrefab(this);
					
					if (RelGameObject && RelGameObject != null)
					{
						RelGameObject.SetActive(GetBool("Active", true));
					}
				}
			}
			else
			{
				if (RelCinematic != null)
				{
					RelGameObject = RelCinematic.GetActor(GetString("EntityName", string.Empty));
				}
			}
		}
		
		yield return TGCinematicManager.Instance.StartCoroutine(base.PlayBaseRoutine());
	}
	
	public override void Stop ()
	{
		base.Stop ();
		
		if (EntityType != EntityTypeEnum.Camera)
		{
			// Every non-camera object is destroyed, including one that was found by EntityName
			// rather than created.
			GameObject.Destroy(RelGameObject);
		}
	}
	
	public override bool NeedLoadAsset ()
	{
		if (base.NeedLoadAsset ())
		{
			return true;
		}
		
		// Char and Prefab entities report a load need even when they reuse an existing actor.
		if (EntityType == EntityTypeEnum.Char)
		{
			return true;
		}
		else if (EntityType == EntityTypeEnum.Prefab)
		{
			return true;
		}
		
		return false;
	}
	
	public override IEnumerator LoadRelAsset ()
	{
		yield return LoadRelAssetBase();
		
		if (EntityType == EntityTypeEnum.Char)
		{
			TGCharprefabsTable.CharPrefab		CharacterPrefab = null;
			
			// When CharTable is present, its CharPrefab column chooses the prefab. Otherwise the
			// CharPrefab attribute is read directly, and the load is skipped if no prefab entry is
			// found.
			if (HasValue("CharTable"))
			{
				TGCharsTable.Character		CharTable = TGCharsTable.Instance.GetCharacter(GetInt("CharTable", -1));
				
				if (CharTable != null)
				{
					CharacterPrefab = TGCharprefabsTable.Instance.GetCharPrefab(CharTable.CharPrefab);
				}
			}
			else
			{
				CharacterPrefab = TGCharprefabsTable.Instance.GetCharPrefab(GetInt("CharPrefab", -1));
			}
			
			if (CharacterPrefab != null)
			{
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadCharacterData(CharacterPrefab, false, false));
			}
		}
		else if (EntityType == EntityTypeEnum.Prefab)
		{
			// Loads the named prefab asynchronously with the VOLITILE asset type.
			yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(GetString("Prefab", string.Empty), "prf", TGLoader.AssetType.VOLITILE, null, false));
		}
	}
}
