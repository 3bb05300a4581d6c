/*
 * Runs one scripted cinematic step. ParseXml reads the step kind from the Action attribute. Play
 * is a coroutine that carries out that kind of step, such as moving, animating, fading, showing
 * dialog or narration, changing the time of day or zooming the camera. Most steps act on the
 * entity given by the parent node. Each branch reads its own parameters through the base node's
 * GetString, GetFloat, GetInt, GetBool and HasValue accessors, each with a default. Whether Play
 * yields until an effect finishes usually depends on a Wait flag together with a duration or
 * delay, so that flag decides whether the next step starts at once.
 */
using UnityEngine;
using System.Collections;
using System;

using System.Xml;

public class TGCDoNode : TGCinematicNode
{
	/// <summary>
	/// Kinds of step a node can hold. The names must match the Action attribute text exactly, since
	/// ParseXml converts the text with Enum.Parse.
	/// </summary>
	public enum ActionEnum
	{
		Move,
		PlayAnim,
		Dialog,
		Narration,
		PlaySound,
		SetActive,
		FadeOut,
		FadeIn,
		WhiteOut,
		WhiteIn,
		Delay,
		ShowCharacters,
		ChangeTimeOfDay,
		PlayADV,
		ShakeCamera,
		Zoom,
	}
	
	/// <summary>
	/// Holds Dialog until ParseXml overwrites it.
	/// </summary>
	public ActionEnum Action = ActionEnum.Dialog;
	
	public override void ParseXml (XmlNode node)
	{
		base.ParseXml (node);
		
		// Enum.Parse throws ArgumentException when the attribute is absent or names no member, so
		// a bad Action fails at parse time rather than in Play.
		Action = (ActionEnum)Enum.Parse(typeof(ActionEnum), GetString("Action", string.Empty));
	}
	
	public override IEnumerator Play ()
	{
		TGCEntityNode			entityNode = parentNode as TGCEntityNode;
		
		// A step only acts when its parent is an entity node and a cinematic is playing. Otherwise
		// it drops its parent link and ends at once.
		if (entityNode == null || TGCinematic.isPlaying == false)
		{
			parentNode = null;
			yield break;
		}
		
		if (Action == ActionEnum.FadeIn)
		{
			if (TGEventManager.Instance)
			{
				float		Duration = GetFloat("Duration", 0.0f);
				float		Delay = GetFloat("Delay", 0.0f);
				
				// With neither duration nor delay, or with Wait off, the fade is started and Play
				// returns immediately. Otherwise Play blocks until FadeEffectRoutine ends. The
				// bool argument is true here and false for FadeOut.
				if ((Duration == 0.0f && Delay == 0.0f) || GetBool("Wait", true) == false)
				{
					TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.FadeEffectRoutine(this, true));
				}
				else
				{
					yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.FadeEffectRoutine(this, true));
				}
			}
		}
		else if (Action == ActionEnum.FadeOut)
		{
			if (TGEventManager.Instance)
			{
				float		Duration = GetFloat("Duration", 0.0f);
				
				// Unlike FadeIn, only Duration decides whether to wait here; Delay is not checked.
				if (Duration == 0.0f || GetBool("Wait", true) == false)
				{
					TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.FadeEffectRoutine(this, false));
				}
				else
				{
					yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.FadeEffectRoutine(this, false));
				}
			}
		}
		else if (Action == ActionEnum.ShowCharacters)
		{
			// In a field scene, ShowMyChar true forces the main character and its UI on whatever
			// Value says. Every other character set follows Value. The town scene is used only
			// when no field instance exists, and there ShowMyChar is ignored.
			bool		bShowMyChar = GetBool("ShowMyChar", false);
			
			if (TGField.Instance)
			{
				if (TGField.Instance.MainCharacter)
				{
					if (bShowMyChar == false)
					{
						if (TGField.Instance.MainCharacter != null)
						{
							TGField.Instance.MainCharacter.gameObject.SetActive(GetBool("Value", false));
							
							if (TGField.Instance.MainCharacter.CharacterUI != null)
							{
								TGField.Instance.MainCharacter.CharacterUI.SetActive(GetBool("Value", false));
							}
						}
					}
					else if (TGField.Instance.MainCharacter != null)
					{
						TGField.Instance.MainCharacter.gameObject.SetActive(true);
						
						if (TGField.Instance.MainCharacter.CharacterUI != null)
						{
							TGField.Instance.MainCharacter.CharacterUI.SetActive(true);
						}
					}
					
					foreach (var item in TGField.Instance.UserCharacters)
					{
						item.Value.gameObject.SetActive(GetBool("Value", false));
						
						if (item.Value.CharacterUI)
						{
							item.Value.CharacterUI.SetActive(GetBool("Value", false));
						}
					}
					
					// Field display characters also switch their Prison object together with their
					// UI.
					foreach (var item in TGField.Instance.NodeDispCharacters)
					{
						item.Value.gameObject.SetActive(GetBool("Value", false));
						
						if (item.Value.Prison)
						{
							item.Value.Prison.SetActive(GetBool("Value", false));
						}
						
						if (item.Value.CharacterUI)
						{
							item.Value.CharacterUI.SetActive(GetBool("Value", false));
						}
					}
				}
			}
			else if (TGTown.Instance)
			{
				if (TGTown.Instance.MainCharacter != null)
				{
					TGTown.Instance.MainCharacter.gameObject.SetActive(GetBool("Value", false));
					
					if (TGTown.Instance.MainCharacter.CharacterUI != null)
					{
						TGTown.Instance.MainCharacter.CharacterUI.SetActive(GetBool("Value", false));
					}
				}
				
				foreach (var item in TGTown.Instance.UserCharacters)
				{
					item.Value.gameObject.SetActive(GetBool("Value", false));
					
					if (item.Value.CharacterUI)
					{
						item.Value.CharacterUI.SetActive(GetBool("Value", false));
					}
				}
				
				foreach (var item in TGTown.Instance.NPCCharacters)
				{
					item.Value.gameObject.SetActive(GetBool("Value", false));
					
					if (item.Value.CharacterUI)
					{
						item.Value.CharacterUI.SetActive(GetBool("Value", false));
					}
				}
			}
		}
		else if (Action == ActionEnum.ChangeTimeOfDay)
		{
			if (TGCinematicManager.Instance != null && TGEnvSystem.Instance != null)
			{
				string			newTOD = GetString("Value", string.Empty);
				
				// Compares the Value text with the names of TimeOfDay members 0 through 2 and
				// waits for the transition of the first match. A name that matches none leaves the
				// time of day unchanged.
				for (int idx = 0; idx <= 2; ++idx)
				{
					if (((TGEnvSystem.TimeOfDay)idx).ToString().Equals(newTOD))
					{
						yield return TGCinematicManager.Instance.StartCoroutine(TGEnvSystem.Instance.SetTODRoutine((TGEnvSystem.TimeOfDay)idx));
						break;
					}
				}
			}
		}
		else if (Action == ActionEnum.PlayADV)
		{
			if (TGCinematicManager.Instance != null && TGADVSystem.Instance != null)
			{
				// Waits until the ADV sequence named by ADVName finishes.
				yield return TGCinematicManager.Instance.StartCoroutine(TGADVSystem.Instance.PlayADVCoroutine(GetString("ADVName", string.Empty), true));
			}
		}
		else if (Action == ActionEnum.Delay)
		{
			yield return TGUtil.GetWaitForSeconds(GetFloat("Delay", 0.0f));
		}
		else if (Action == ActionEnum.PlayAnim)
		{
			if (entityNode == null || entityNode.RelGameObject == null)
			{	
				yield break;
			}
			
			TGEventCharacter		eventCharacter = entityNode.RelGameObject.GetComponent<TGEventCharacter>();
			
			if (eventCharacter)
			{
				eventCharacter.PlayAnimation(GetString("AniName", string.Empty), GetBool("Loop", false));
				
				// With Wait set, a Delay of 0 means waiting for the clip's own length. Any other
				// Delay replaces that length, e.g. Delay 1.5 waits 1.5 seconds whatever the clip
				// length.
				if (GetBool("Wait", false))
				{
					if (GetFloat("Delay", 0.0f) == 0.0f)
					{
						yield return TGUtil.GetWaitForSeconds(eventCharacter.GetAnimLength(GetString("AniName", string.Empty)));
					}
					else
					{
						yield return TGUtil.GetWaitForSeconds(GetFloat("Delay", 0.0f));
					}
				}
			}
		}
		else if (Action == ActionEnum.SetActive)
		{
			if (entityNode == null || entityNode.RelGameObject == null)
			{	
				yield break;
			}
			
			entityNode.RelGameObject.SetActive(GetBool("Active", false));
			
			// Here Delay is only a pause taken after the change, and only when it is positive.
			if (GetFloat("Delay", 0.0f) > 0.0f)
			{
				yield return TGUtil.GetWaitForSeconds(GetFloat("Delay", 0.0f));
			}
		}
		else if (Action == ActionEnum.Narration)
		{
			if (TGWndOpenHelper.Instance != null)
			{
				TGWndOpenHelper.Instance.ShowNarrationMsg(Localization.Get(GetString("String", string.Empty)), null, true, false);
				
				// Keeps yielding one frame at a time while the narration window does not yet exist
				// or is still shown.
				while (TGUIConv_Narration.Instance == null || TGUIConv_Narration.Instance.IsShow())
				{
					yield return null;
				}
			}
		}
		else if (Action == ActionEnum.Dialog)
		{
			if (entityNode == null || entityNode.RelGameObject == null)
			{	
				yield break;
			}
			
			TGEventCharacter		eventCharacter = entityNode.RelGameObject.GetComponent<TGEventCharacter>();
			string					eventCharName = string.Empty;

			// -1 means no table row was given in the node.
			int						CharTableIdx = GetInt("CharTable", -1);
			int						NPCTableIdx = GetInt("NPCTable", -1);

			TGCharsTable.Character	CharTable = TGCharsTable.Instance.GetCharacter(CharTableIdx);
			TGNpcsTable.NPC			NPCTable = TGNpcsTable.Instance.GetNPC(NPCTableIdx);
			
			// Speaker name priority: an explicit CharTable row, then an explicit NPCTable row,
			// then the entity's own character table, then its NPC table. When the entity's own
			// table is used, a missing index is filled from it so that the follow check below
			// matches.
			if (CharTable != null)
			{
				eventCharName = CharTable.NameSID;
			}
			else if (NPCTable != null)
			{
				eventCharName = NPCTable.NameSID;
			}
			else if (eventCharacter != null && eventCharacter.CharacterTable != null)
			{
				eventCharName = eventCharacter.CharacterTable.NameSID;

				if (CharTableIdx == -1)
				{
					CharTableIdx = eventCharacter.CharacterTable.Index;
				}
			}
			else if (eventCharacter != null && eventCharacter.NPCTable != null)
			{
				eventCharName = eventCharacter.NPCTable.NameSID;

				if (NPCTableIdx == -1)
				{
					NPCTableIdx = eventCharacter.NPCTable.Index;
				}
			}
			
			bool					needFollowChar = false;

			// The balloon gets the entity's CharResource only when the resolved speaker index
			// equals the entity's own table index. For example, CharTable 5 on an entity whose
			// CharacterTable index is 7 passes null with character 5's name.
			if (eventCharacter)
			{
				if ((eventCharacter.CharacterTable != null && eventCharacter.CharacterTable.Index == CharTableIdx) ||
					(eventCharacter.NPCTable != null && eventCharacter.NPCTable.Index == NPCTableIdx))
				{
					needFollowChar = true;
				}
			}
			
			if (needFollowChar)
			{
				if (TGWndOpenHelper.Instance != null)
				{
					TGWndOpenHelper.Instance.ShowConvBalloon(eventCharacter.CharResource, eventCharName, Localization.Get(GetString("String", string.Empty)));
				}
			}
			else
			{
				if (TGWndOpenHelper.Instance != null)
				{
					TGWndOpenHelper.Instance.ShowConvBalloon(null, eventCharName, Localization.Get(GetString("String", string.Empty)));
				}
			}
			
			// Blocks until the balloon window exists and is no longer shown.
			while (TGUIConv_Balloon.Instance == null || TGUIConv_Balloon.Instance.IsShow())
			{
				yield return null;
			}
		}
		else if (Action == ActionEnum.Move)
		{
			if (entityNode == null || entityNode.RelGameObject == null)
			{	
				yield break;
			}
			
			TGEventCharacter		eventCharacter = entityNode.RelGameObject.GetComponent<TGEventCharacter>();
			
			// Curve names a UITweener.Method and defaults to Linear. Enum.Parse throws on an
			// unknown name, and the curve only affects the tweened branches below.
			UITweener.Method		Method = (UITweener.Method)Enum.Parse(typeof(UITweener.Method), GetString("Curve", UITweener.Method.Linear.ToString()));
			
			// Branch order: an event character with TownGridPos walks to that grid cell. One with
			// DestFieldNode walks from its current Location to that field node. Otherwise the
			// object is placed directly when Delay is 0, or tweened over Delay seconds.
			if (eventCharacter && HasValue("TownGridPos"))
			{
				// An inactive character is left where it is, and the step ends.
				if (eventCharacter.gameObject.activeSelf == false)
				{
					yield break;
				}
				
				int[]		GridPos = GetTownGridPos("TownGridPos");
				
				if (GetBool("Wait", false))
				{
					// MoveSpeed defaults to 0. Wait decides whether Play yields until the walk
					// coroutine finishes.
					yield return eventCharacter.StartCoroutine(eventCharacter.FollowNode(GridPos[0], GridPos[1], GetFloat("MoveSpeed", 0.0f), false));
				}
				else
				{
					eventCharacter.StartCoroutine(eventCharacter.FollowNode(GridPos[0], GridPos[1], GetFloat("MoveSpeed", 0.0f), false));
				}
			}
			else if (eventCharacter && HasValue("DestFieldNode"))
			{
				int				FieldNode = GetInt("DestFieldNode", -1);
				
				if (GetBool("Wait", false))
				{
					yield return eventCharacter.StartCoroutine(eventCharacter.FollowNode(eventCharacter.Location, FieldNode, GetFloat("MoveSpeed", 0.0f), false));
				}
				else
				{
					eventCharacter.StartCoroutine(eventCharacter.FollowNode(eventCharacter.Location, FieldNode, GetFloat("MoveSpeed", 0.0f), false));
				}
			}
			else if (GetFloat("Delay", 0.0f) == 0.0f)
			{	
				if (HasValue("DestPos"))
				{
					if (TGCinematicManager.Instance != null)
					{
						// DestPos is offset by the cinematic root's position before it is
						// assigned.
						entityNode.RelGameObject.transform.localPosition = GetVector3("DestPos") + TGCinematicManager.Instance.CinematicRoot.transform.position;
					}
				}
				
				if (HasValue("DestRot"))
				{
					entityNode.RelGameObject.transform.localRotation = Quaternion.Euler(GetVector3("DestRot"));
					
					if (eventCharacter)
					{
						eventCharacter.UpdateSprite();
					}
				}
				
				// When both DestPos and TownGridPos are given, the grid position is written last
				// and wins.
				if (HasValue("TownGridPos"))
				{
					int[]		GridPos = GetTownGridPos("TownGridPos");
					
					if (TGTownNodeManager.Instance != null)
					{
						entityNode.RelGameObject.transform.localPosition = TGTownNodeManager.Instance.GetGridPos(GridPos[0], GridPos[1]) + TGCinematicManager.Instance.CinematicRoot.transform.position;
					}
				}
			}
			else
			{
				if (HasValue("DestPos"))
				{
					UITweener		tweener = null;
					
					if (TGCinematicManager.Instance != null)
					{
						tweener = TweenPosition.Begin(entityNode.RelGameObject, GetFloat("Delay", 0.0f), GetVector3("DestPos") + TGCinematicManager.Instance.CinematicRoot.transform.position);
					}
					
					tweener.ignoreTimeScale = false;
					tweener.method = Method;
				}
				
				if (HasValue("DestRot"))
				{
					if (eventCharacter)
					{
						TGEventCharacter	eventChar = eventCharacter;
						Vector3				v = GetVector3("DestRot");
						
						// Event characters are not tweened. Their Rotation becomes the Y angle in
						// quarter turns, truncated, e.g. y 270 gives 3 and y 135 gives 1.
						eventChar.Rotation = (int)(v.y / 90.0f);
					}
					else
					{
						TweenRotation	tweener = TweenRotation.Begin(entityNode.RelGameObject, GetFloat("Delay", 0.0f), Quaternion.Euler(GetVector3("DestRot")));
						
						// quaternionLerp makes the tween interpolate between quaternions rather
						// than between Euler angles.
						tweener.quaternionLerp = true;
						tweener.ignoreTimeScale = false;
						tweener.method = Method;
					}
				}
				
				if (HasValue("TownGridPos"))
				{
					int[]		GridPos = GetTownGridPos("TownGridPos");
					
					if (TGTownNodeManager.Instance != null)
					{
						UITweener	tweener = TweenPosition.Begin(entityNode.RelGameObject, GetFloat("Delay", 0.0f), TGTownNodeManager.Instance.GetGridPos(GridPos[0], GridPos[1]) + TGCinematicManager.Instance.CinematicRoot.transform.position);
						
						tweener.ignoreTimeScale = false;
						tweener.method = Method;
					}
				}
				
				// The tweens run by themselves. Play waits out the Delay length only when Wait is
				// set.
				if (GetBool("Wait", false))
				{
					yield return TGUtil.GetWaitForSeconds(GetFloat("Delay", 0.0f));
				}
			}
		}
		else if (Action == ActionEnum.PlaySound)
		{
			if (TGSoundManager.Instance != null)
			{
				// Plays SoundName under the CinematicSound key without waiting.
				TGSoundManager.Instance.PlaySound("CinematicSound", GetString("SoundName", string.Empty));
			}
		}
		else if (Action == ActionEnum.ShakeCamera)
		{
			if (TGCameraShake.Instance != null)
			{
				// Both values are written to the shake component before it starts. Play does not
				// wait for the shake to end.
				TGCameraShake.Instance.shakeDuration = GetFloat("Duration", 0.0f);
				TGCameraShake.Instance.shakeAmount = GetFloat("ShakeAmount", 0.0f);
				TGCameraShake.Instance.StartCameraShake();
			}
		}
		else if (Action == ActionEnum.Zoom)
		{
			float				ZoomValue = GetFloat("Value", 0.0f);
			float				Duration = GetFloat("Duration", 0.0f);
			
			UITweener.Method	Method = (UITweener.Method)Enum.Parse(typeof(UITweener.Method), GetString("Curve", UITweener.Method.Linear.ToString()));
			
			// Moves the main camera's position to (0, 0, Value - 100) over Duration seconds, e.g.
			// Value 30 gives z -70.
			UITweener			tweener = TweenPosition.Begin(Camera.main.gameObject, Duration, new Vector3(0.0f, 0.0f, ZoomValue - 100.0f));
			
			tweener.ignoreTimeScale = false;
			tweener.method = Method;
			
			if (GetBool("Wait", false))
			{
				yield return TGUtil.GetWaitForSeconds(Duration);
			}
		}
	}
}
