/*
 * Raises the render queue of an object's materials and Spine renderers while it is "pinpointed"
 * and lowers them again on stop. Static AddAndStart attaches the component if needed and starts
 * it, and PinPointStop and ClearAllEffectsPinpoint undo it. Skill effects go into a static Effects
 * list. Objects with a TGBattleCharacter also pinpoint their continuous effects. Original queues
 * are kept in the static SavedQueue, keyed by the hash of the material name. Each raise or reset
 * is computed from the first queue recorded for that name, so repeated calls don't stack.
 */
using System.Collections.Generic;
using UnityEngine;


 public class TGPinPoint : MonoBehaviour
{
	/// <summary>
	/// Maps a material name hash to the first renderQueue seen for that name. It is shared by all
	/// instances, and this code never removes entries.
	/// </summary>
	static public Dictionary<int,int> SavedQueue = new Dictionary<int, int>();

	/// <summary>
	/// Holds objects started as skill effects until ClearAllEffectsPinpoint stops them and empties
	/// the list.
	/// </summary>
	static List<GameObject> Effects = new List<GameObject>();
	
	[System.NonSerializedAttribute][HideInInspector]
	public Renderer[]	Renderers;

	[System.NonSerializedAttribute][HideInInspector]
	public SkeletonRenderer[]	SkeletonRenderers;

	[System.NonSerializedAttribute][HideInInspector]
	public TGBattleCharacter BattleCharacter;

	bool isStart;
	/// <summary>
	/// Starting an object that is already started does nothing, because of the isStart check in
	/// PinPointStart.
	/// </summary>
	static public void AddAndStart(GameObject gameObject,bool isSkillEffect=false)
	{
		TGPinPoint pinOb = gameObject.GetComponent<TGPinPoint>();
		if(pinOb == null) 
		{
			pinOb = gameObject.AddComponent<TGPinPoint>();
		}
		pinOb.PinPointStart(isSkillEffect);
	}

	/// <summary>
	/// Does nothing if the object has no TGPinPoint or is not started.
	/// </summary>
	static public void PinPointStop(GameObject gameObject,bool needRemoveFromList=true)
	{
		TGPinPoint pinOb = gameObject.GetComponent<TGPinPoint>();
		if(pinOb) 
		{
			pinOb.PinPointStop(needRemoveFromList);		
		}
	}

	static public bool IsActivePinPoint(GameObject tmpObject)
	{
		TGPinPoint pinOb = tmpObject.GetComponent<TGPinPoint>();
		
        if (pinOb == null)
            return false;
        return pinOb.IsOn();
    }
	
	static public void ClearAllEffectsPinpoint()
	{
		// Destroyed entries are skipped by Unity's null check, and the list is emptied afterwards
		// in every case.
		for (int i=0;i<Effects.Count;i++)
		{
			if(Effects[i])
				PinPointStop(Effects[i].gameObject, false);
		}
		Effects.Clear();
	}
	
	void OnDestroy()
	{
		BattleCharacter = null;
		Renderers = null;
		SkeletonRenderers = null;
	}
	
	public bool IsOn()
	{
		return isStart;
	}

	/// <summary>
	/// Three cases follow: a skill effect, an object with a TGBattleCharacter, or a plain object.
	/// Only the second sets BattleCharacter, and PinPointStop later branches on it.
	/// </summary>
	protected void PinPointStart(bool isSkillEffect)
	{
		if(isStart) 
		{
			return;
		}
		isStart = true;

		if(isSkillEffect)
		{
			Renderers = gameObject.GetComponentsInChildren<Renderer>(true);

			for (int i=0;i<Renderers.Length;i++) 
			{
				Renderer renderer = Renderers[i];

				// Spine renderers are skipped here because their queue is set through
				// SkeletonRenderer.ChangeRenderQueue below.
				if(renderer.GetComponent<SkeletonRenderer>()!=null)
					continue;

				if(renderer.material!=null)
				{
					ChangeMaterialRenderQueue(renderer.material,TGGlobal.PinPointRenderQueue);

				}
				else if(renderer.materials!=null)
				{
					for (int j=0;j<renderer.materials.Length;j++) 
					{
						ChangeMaterialRenderQueue(renderer.materials[j],TGGlobal.PinPointRenderQueue);
					}
				}

				
			}

			SkeletonRenderers = gameObject.GetComponentsInChildren<SkeletonRenderer>(true);
			for (int i=0;i<SkeletonRenderers.Length;i++) 
			{
				SkeletonRenderer renderer = SkeletonRenderers[i];
				if(renderer.sharedMaterials == null || renderer.sharedMaterials.Length == 0)
					renderer.LateUpdate();
				
				// Spine renderers get PinPointCharacterRenderQueue, a separate value from the
				// PinPointRenderQueue that plain materials receive.
				renderer.ChangeRenderQueue(TGGlobal.PinPointCharacterRenderQueue);
			}

			// With no Spine renderers, every renderer is processed again. Already raised materials
			// end at the same value, because the queue is computed from SavedQueue and not from
			// the current queue. Example: base 3000 and offset 100 give 3100 both times.
			if(SkeletonRenderers.Length == 0)
			{
				Renderers = gameObject.GetComponentsInChildren<Renderer>(true);
				
				for (int i=0;i<Renderers.Length;i++) 
				{
					Renderer renderer = Renderers[i];
					
					if(renderer.material!=null)
					{
						ChangeMaterialRenderQueue(renderer.material,TGGlobal.PinPointRenderQueue);
						
					}
					else if(renderer.materials!=null)
					{
						for (int j=0;j<renderer.materials.Length;j++) 
						{
							ChangeMaterialRenderQueue(renderer.materials[j],TGGlobal.PinPointRenderQueue);
						}
					}
				}
			}

			Effects.Add(gameObject);
		}
		else
		{
			BattleCharacter = GetComponent<TGBattleCharacter> ();
			if (BattleCharacter)
			{
				// Each continuous effect that has no TGPinPoint gets one through AddPinPoint, so
				// the character's effects are raised with it.
				List<TGContinousEffect> tempList = BattleCharacter.GetContEffectList ();
				
				for (int i = 0; i < tempList.Count; i ++)
				{
					if (tempList[i].GetComponent<TGPinPoint> () == null)
						tempList[i].AddPinPoint ();
				}
				
				SkeletonRenderers = gameObject.GetComponentsInChildren<SkeletonRenderer> (true);
				for (int i=0;i<SkeletonRenderers.Length;i++) 
				{
					SkeletonRenderer renderer = SkeletonRenderers[i];
					if(renderer.sharedMaterials == null || renderer.sharedMaterials.Length == 0)
						renderer.LateUpdate();
					
					renderer.ChangeRenderQueue(TGGlobal.PinPointCharacterRenderQueue);
				}
				if(SkeletonRenderers.Length == 0)
				{
					// Renderers is assigned in this branch only when no Spine renderers exist, and
					// PinPointStop reads it only under the same condition.
					Renderers = gameObject.GetComponentsInChildren<Renderer>(true);
					
					for (int i=0;i<Renderers.Length;i++) 
					{
						Renderer renderer = Renderers[i];
						
						if(renderer.material!=null)
						{
							ChangeMaterialRenderQueue(renderer.material,TGGlobal.PinPointRenderQueue);
							
						}
						else if(renderer.materials!=null)
						{
							for (int j=0;j<renderer.materials.Length;j++) 
							{
								ChangeMaterialRenderQueue(renderer.materials[j],TGGlobal.PinPointRenderQueue);
							}
						}
					}
				}

			}
			else
			{
				// An empty array, so PinPointStop can read Length without a null check.
				SkeletonRenderers = new SkeletonRenderer[0];
				Renderers = (Renderer[])gameObject.GetComponentsInChildren<Renderer>(true);
				
				for (int i=0;i<Renderers.Length;i++) 
				{
					Renderer renderer = Renderers[i];
					
					if(renderer.material!=null)
					{
						ChangeMaterialRenderQueue(renderer.material,TGGlobal.PinPointRenderQueue);
						
					}
					else if(renderer.materials!=null)
					{
						for (int j=0;j<renderer.materials.Length;j++) 
						{
							ChangeMaterialRenderQueue(renderer.materials[j],TGGlobal.PinPointRenderQueue);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets renderQueue to the saved base plus addvalue, so an addvalue of 0 restores the base. The
	/// first call for a name records that material's current queue as the base for every later call
	/// with that name.
	/// </summary>
	public void ChangeMaterialRenderQueue(Material material,int addvalue)
	{
		int key = material.name.GetHashCode ();

		if(!SavedQueue.ContainsKey(key))
		{
			SavedQueue.Add (key, material.renderQueue);
		}
		
		material.renderQueue =SavedQueue [key]+addvalue;
	}

	/// <summary>
	/// Spine renderers are reset to DefaultCharacterRenderQueue rather than their earlier queue.
	/// Plain materials go back to their SavedQueue base.
	/// </summary>
	protected void PinPointStop(bool needRemoveFromList)
	{
		if(!isStart) 
		{
			return;
		}
		isStart = false;
		
		if(BattleCharacter)
		{
			List<TGContinousEffect> tempList = BattleCharacter.GetContEffectList();

			for (int i = 0; i < tempList.Count; i ++)
			{
				// RemovePinPoint is called on every continuous effect in the list, not only on
				// those that got a TGPinPoint in PinPointStart.
				tempList[i].RemovePinPoint();
			}
			for (int i=0;i<SkeletonRenderers.Length;i++) 
			{
				if(SkeletonRenderers[i]) 				
					SkeletonRenderers[i].ChangeRenderQueue(TGGlobal.DefaultCharacterRenderQueue);
			}
			if(SkeletonRenderers.Length == 0)
			{
				for (int i=0;i<Renderers.Length;i++) 
				{
					Renderer renderer = Renderers[i];

					if(renderer == null)
						continue;

					if(renderer.material!=null)
					{
						ChangeMaterialRenderQueue(renderer.material,0);
						
					}
					else if(renderer.materials!=null)
					{
						for (int j=0;j<renderer.materials.Length;j++) 
						{
							ChangeMaterialRenderQueue(renderer.materials[j],0);
						}
					}
				}
			}
			
		}
		else
		{
			// Used for skill effects and plain objects. Spine renderers are skipped here and reset
			// through ChangeRenderQueue in the loop below.
			for (int i=0;i<Renderers.Length;i++) 
			{				
				Renderer renderer = Renderers[i];
				
				if(renderer == null)
					continue;
				
				if(renderer.GetComponent<SkeletonRenderer>()!=null)
					continue;
				

				if(renderer.material!=null)
				{
					ChangeMaterialRenderQueue(renderer.material,0);

				}
				else if(renderer.materials!=null)
				{
					for (int j=0;j<renderer.materials.Length;j++) 
					{
						ChangeMaterialRenderQueue(renderer.materials[j],0);
					}
				}


			}
			for (int i=0;i<SkeletonRenderers.Length;i++) 
			{
				if(SkeletonRenderers[i]) 
					SkeletonRenderers[i].ChangeRenderQueue(TGGlobal.DefaultCharacterRenderQueue);
			}
			// For plain objects SkeletonRenderers is empty, so this pass resets the same materials
			// a second time, with the same result.
			if(SkeletonRenderers.Length == 0)
			{
				for (int i=0;i<Renderers.Length;i++) 
				{				
					Renderer renderer = Renderers[i];
					
					if(renderer == null)
						continue;
					
					if(renderer.material!=null)
					{
						ChangeMaterialRenderQueue(renderer.material,0);
						
					}
					else if(renderer.materials!=null)
					{
						for (int j=0;j<renderer.materials.Length;j++) 
						{
							ChangeMaterialRenderQueue(renderer.materials[j],0);
						}
					}
				}
			}
		}
	}
}
