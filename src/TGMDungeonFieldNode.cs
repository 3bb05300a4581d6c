/*
 * Drives one node of the massive dungeon field map. On reset it binds itself to the current tile's
 * node or link data and derives its conquered state from stage and instance progress. It then
 * works out reachability from its linked neighbours and the main character's location, and uses
 * that to pick a marker prefab and texture, spawn a treasure box and attach quest indicators. The
 * manager calls ResetNodeData on every node, then CheckEmptyNode, and ResetReachable later,
 * because each step reads flags the previous one wrote on neighbouring nodes. Taps run a short
 * bounce and pass the node to the field, while LateUpdate keeps the quest indicator inside an
 * on-screen ellipse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TGMDungeonFieldNode : TGBaseNode
{
	public enum NodeType
	{
		ActionNode = 0,
		WarpNode = 1,
		PathNode = 2,
		/// <summary>
		/// Alias of ActionNode with the same value 0, so a comparison with either name matches the
		/// same nodes.
		/// </summary>
		NormalNode = ActionNode
	}

	/// <summary>
	/// Tile node entry whose NodeIndex equals this node's index; it stays null for warp nodes and
	/// for nodes the current tile does not define, and the rest of the class treats those as empty.
	/// </summary>
	[System.NonSerialized][HideInInspector]public TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile.sNodes.sNode MDungeonFieldNodeData;
	/// <summary>
	/// Link of the current tile whose Dir equals LinkDir; only warp nodes set it, and a null value
	/// deactivates the node.
	/// </summary>
	[System.NonSerialized][HideInInspector]public TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile.sLinks.sLinkInfo LinkInfo;
	/// <summary>
	/// Stage this node leads to: resolved by difficulty for Stage nodes and from instance progress
	/// for StageSet nodes. A non-null value selects the stage branch of CreateIndicator.
	/// </summary>
	[System.NonSerialized][HideInInspector]public TGStagesTable.Stage StageTableData;
	[System.NonSerialized][HideInInspector]public TGLootsetsTable.Lootset.sTreasureBoxInfo TreasureBoxInfo = null;
	public NodeType nodeType;
	public TGEnums.MDungeonLinkDirType LinkDir;
	[System.NonSerialized]Transform NodeMark;
	[System.NonSerialized]Collider ColliderComp;
	[System.NonSerialized]GameObject TreasureBox;
	/// <summary>
	/// Set by ResetNodeData from clear progress and possibly by CheckEmptyNode; neighbours read it
	/// through IsConquered to decide their own reachability.
	/// </summary>
	[System.NonSerialized][HideInInspector]bool mIsConquered;
	/// <summary>
	/// Recomputed on each ResetReachable; it chooses the marker prefab and texture.
	/// </summary>
	[System.NonSerialized][HideInInspector]bool mIsReachable;
	
	/// <summary>
	/// Rest transform captured in ResetNodeData; the tap bounce tweens away from these values and
	/// back to them.
	/// </summary>
	[System.NonSerialized] Vector3 oriScale = Vector3.one;
	[System.NonSerialized] Vector3 oriPos = Vector3.zero;
	
	public bool IsConquered
	{
		get
		{
			return mIsConquered;
		}
	}
	
	public bool IsReachable
	{
		get
		{
			return mIsReachable;
		}
	}

	/// <summary>
	/// Base for warp node indices; Awake adds the link direction's enum value to it.
	/// </summary>
	public static int LinkNodeStart = 10;

	void Awake ()
	{
		// Example: a LinkDir whose underlying value is 2 gives nodeIndex 12. Other node types keep
		// their serialized nodeIndex.
		if (nodeType == NodeType.WarpNode)
			nodeIndex = LinkNodeStart + (int)LinkDir;
	}

	/// <summary>
	/// Rebinds the node to the field's current tile and rebuilds its derived state; it must run
	/// before CheckEmptyNode and ResetReachable, which read the fields it fills.
	/// </summary>
	public void ResetNodeData()
	{
		//Tile
		TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile a = TGMDungeonField.Instance.CurTile;
		// Clears the previous tile's bindings, so a node not found on this tile ends up empty
		// rather than keeping old data.
		StageTableData = null;
		MDungeonFieldNodeData = null;
		TreasureBoxInfo = null;
		mIsConquered = false;
		if(nodeType == NodeType.WarpNode)
		{
			LinkInfo = null;
			// The first link in the tile whose direction matches wins; a tile with no link in this
			// direction hides the warp node.
			for(int i = 0; i < a.Links.LinkInfos.Count; i++)
			{
				if(a.Links.LinkInfos[i].Dir == LinkDir)
				{
					LinkInfo = a.Links.LinkInfos[i];
					break;
				}
			}
			if (LinkInfo == null) gameObject.SetActive(false);
		}
		else
		{
			//Node
			for(int i = 0; i < a.Nodes.Nodes.Count; i++)
			{
				if(a.Nodes.Nodes[i].NodeIndex == nodeIndex)
				{
					// Bound before the type checks; only the treasure branch can unbind it again.
					MDungeonFieldNodeData = a.Nodes.Nodes[i];

					if(MDungeonFieldNodeData.Type == TGEnums.NodeType.Stage)
					{
						// For Stage nodes the tile's Value is a stage index, resolved to the
						// variant for the current difficulty; the node is conquered once that
						// stage is cleared.
						int sindex = a.Nodes.Nodes[i].Value;
						StageTableData = TGStagesTable.Instance.GetDiffStage(sindex, TGMasterInfos.GetCurrentDifficulty());
						if(StageTableData != null && TGStageInfos.Instance.IsClearStage(StageTableData.Index))
						{
							mIsConquered = true;
						}
					}
					else if(MDungeonFieldNodeData.Type == TGEnums.NodeType.StageSet)
					{
						// StageSet nodes read their stage and clear flag from saved instance
						// dungeon progress for the index returned by GetMDTileIndex, not from the
						// tile table.
						int MassiveIndex = TGMasterLocationInfo.GetMDTileIndex();
						TGMasterInfos.InsDungeon InsInfo = TGMasterInfos.Instance.GetInsDungeonInfo(MassiveIndex);
						if(InsInfo != null)
						{	
							TGMasterInfos.InsDungeon.NodeInfo nInfo = InsInfo.GetNodeInfo(nodeIndex);

							if(nInfo != null)
							{
								StageTableData = TGStagesTable.Instance.GetStage(nInfo.NodeIndex);
								if(nInfo.IsCleared) mIsConquered = true;
							}
						}
					}
					else if(MDungeonFieldNodeData.Type == TGEnums.NodeType.TreasureBox)
					{
						int MassiveIndex = TGMasterLocationInfo.GetMDTileIndex();
						TGMasterInfos.InsDungeon InsInfo = TGMasterInfos.Instance.GetInsDungeonInfo(MassiveIndex);
						if(InsInfo != null)
						{
							TGMasterInfos.InsDungeon.NodeInfo nInfo = InsInfo.GetNodeInfo(nodeIndex);
							// A treasure node with no progress entry is unbound, and the search
							// moves on to the next tile node.
							if(nInfo == null)
							{
								MDungeonFieldNodeData = null;
								continue;
							}
							TGLootsetsTable.Lootset Lootset = TGLootsetsTable.Instance.GetLootset(nInfo.TableNodeData.Value);
							// If the node's Value names no lootset, the first lootset the table's
							// dictionary enumerates is used instead.
							if(Lootset == null)
							{
								System.Collections.Generic.Dictionary<int, TGLootsetsTable.Lootset>.ValueCollection.Enumerator enumer = TGLootsetsTable.Instance.Lootsets.Values.GetEnumerator();
								enumer.MoveNext();
								Lootset = enumer.Current;
							}
							
							// There is no break here, so when several entries match, the last one
							// is kept; with no match the first entry is used.
							for(int j = 0; j < Lootset.TreasureBoxInfos.Count; j++)
							{
								if(Lootset.TreasureBoxInfos[j].lootID == nInfo.NodeIndex)
								{
									TreasureBoxInfo =Lootset.TreasureBoxInfos[j];
								}
							}
							if(TreasureBoxInfo == null)
							{
								TreasureBoxInfo = Lootset.TreasureBoxInfos[0];
							}
							if(nInfo.IsCleared)
								mIsConquered = true;
						}
					}
					break;
				}
			}
			// An unmatched node stays empty: it is not conquered and its marker is hidden.
			if(MDungeonFieldNodeData == null)
			{
				mIsConquered = false;
				if(NodeMark) NodeMark.gameObject.SetActive(false);
			}
		}
		// Touch handling is added only once; AttachTouchMessage returns early on later resets.
		AttachTouchMessage();
		ColliderComp = GetComponent<Collider>();

		// Captured on every reset, so after the node is moved, another reset is needed before the
		// tap bounce uses the new rest pose.
		oriScale = transform.localScale;
		oriPos = transform.localPosition;

		// The previous indicator is destroyed so CreateIndicator starts from no mark instead of
		// adding to the old tile's conditions.
		if (EventMark != null)
		{
			GameObject.Destroy(EventMark);
			EventMark = null;
		}

		CreateIndicator();
		// Guarded because Unity cannot start a coroutine on an inactive object, such as a warp
		// node hidden above.
		if (gameObject.activeSelf) StartCoroutine(CreateDisplayChars());
	}

	/// <summary>
	/// An empty action node counts as conquered as soon as any linked neighbour is conquered, so
	/// progress passes through nodes the tile does not define. It reads neighbours' flags, so the
	/// manager calls it only after every node has run ResetNodeData.
	/// </summary>
	public void CheckEmptyNode()
	{
		if(nodeType == NodeType.ActionNode && MDungeonFieldNodeData == null)
		{
			for(int i = linkedNodes.Count-1; i >= 0; i--)
			{
				if(((TGMDungeonFieldNode)linkedNodes[i]).IsConquered)
				{
					mIsConquered = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Recomputes mIsReachable from the character's location and the neighbours' conquered flags,
	/// then rebuilds the marker and treasure box; inactive nodes are skipped entirely.
	/// </summary>
	public void ResetReachable()
	{
		if(!gameObject.activeSelf) return;
		mIsReachable = false;

		if(nodeType == NodeType.WarpNode)
		{
			// A warp node is reachable when the character stands on it, when any linked neighbour
			// is conquered, or when the character stands on a linked neighbour none of whose own
			// neighbours is conquered.
			if(TGMDungeonField.Instance.MainCharacter.Location == nodeIndex)
			{
				mIsReachable = true;
			}
			else
			{
				for(int i = linkedNodes.Count-1; i >= 0; i--)
				{
					if(linkedNodes[i] == null)
						continue;
					if(((TGMDungeonFieldNode)linkedNodes[i]).IsConquered)
					{
						mIsReachable = true;
						break;
					}

					if(TGMDungeonField.Instance.MainCharacter.Location == linkedNodes[i].nodeIndex)
					{
						bool cchk = false;
						for(int j = 0; j < linkedNodes[i].linkedNodes.Count; j++)
						{
							if(linkedNodes[i].linkedNodes[j] == null)
								continue;
							if(((TGMDungeonFieldNode)linkedNodes[i].linkedNodes[j]).IsConquered)
							{
								cchk = true;
								break;
							}
						}

						if(!cchk)
						{
							mIsReachable = true;
							break;
						}
					}
				}
			}

			// Reachability is computed before this check, but a node without a link is hidden and
			// gets no marker.
			if(LinkInfo == null)
			{
				gameObject.SetActive(false);
				return;
			}
			
			// The old marker is destroyed so repeated calls do not stack markers.
			if(NodeMark) Destroy(NodeMark.gameObject);
			
			// Instance entrances always show the portal; other links show gray when unreachable,
			// yellow for warp tiles and blue otherwise.
			if(LinkInfo.Type == TGEnums.NodeType.InstanceEntrance)
			{
				GameObject dNodeRes = TGLoader.Load("Character/Portal/Portal_Fire", "prf") as GameObject;
				NodeMark = Instantiate(dNodeRes).transform;
			}
			else
			{
				if(!mIsReachable)
				{
					GameObject dNodeRes = TGLoader.Load("TogData/Common/F_O_Arrow_Gray", "prf") as GameObject;
					NodeMark = Instantiate(dNodeRes).transform;
				}
				else if(LinkInfo.Type == TGEnums.NodeType.WarpTile)
				{
					GameObject dNodeRes = TGLoader.Load("TogData/Common/F_O_Arrow_Yellow", "prf") as GameObject;
					NodeMark = Instantiate(dNodeRes).transform;
				}
				else
				{
					GameObject dNodeRes = TGLoader.Load("TogData/Common/F_O_Arrow_Blue", "prf") as GameObject;
					NodeMark = Instantiate(dNodeRes).transform;
				}
			}
			// Parented with an identity local pose so the marker sits exactly on the node at the
			// node's scale.
			NodeMark.parent = transform;
			NodeMark.localPosition = Vector3.zero;
			NodeMark.localScale = Vector3.one;
			NodeMark.localRotation = Quaternion.identity;
		}
		else
		{
			// Empty nodes are reachable when a linked neighbour is conquered or holds the
			// character; they get no marker below.
			if(MDungeonFieldNodeData == null)
			{
				for(int i = linkedNodes.Count-1; i >= 0; i--)
				{
					if(linkedNodes[i] == null)
						continue;
					if(((TGMDungeonFieldNode)linkedNodes[i]).IsConquered || TGMDungeonField.Instance.MainCharacter.Location == linkedNodes[i].nodeIndex)
					{
						mIsReachable = true;
						break;
					}
				}
			}
			else if(MDungeonFieldNodeData.Type == TGEnums.NodeType.Stage || MDungeonFieldNodeData.Type == TGEnums.NodeType.StageSet)
			{

				// Stage nodes are reachable when conquered, when the character stands on them, or
				// when a linked neighbour is conquered or is a warp node holding the character.
				if(mIsConquered || TGMDungeonField.Instance.MainCharacter.Location == nodeIndex)
				{
					mIsReachable = true;
				}
				else
				{
					for(int i = linkedNodes.Count-1; i >= 0; i--)
					{
						if(((TGMDungeonFieldNode)linkedNodes[i]).nodeType == NodeType.WarpNode && TGMDungeonField.Instance.MainCharacter.Location == linkedNodes[i].nodeIndex)
						{
							mIsReachable = true;
							break;
						}


						if(((TGMDungeonFieldNode)linkedNodes[i]).IsConquered)
						{
							mIsReachable = true;
							break;
						}
					}
				}
			}
			else if(MDungeonFieldNodeData.Type == TGEnums.NodeType.TreasureBox)
			{
				// Treasure nodes become reachable only through a conquered neighbour, never
				// through the character's location.
				for(int i = linkedNodes.Count-1; i >= 0; i--)
				{
					if(linkedNodes[i] == null)
						continue;
					if(((TGMDungeonFieldNode)linkedNodes[i]).IsConquered)
					{
						mIsReachable = true;
						break;
					}
				}
			}
			
			if(MDungeonFieldNodeData != null)
			{
				
				if(NodeMark) Destroy(NodeMark.gameObject);
				GameObject dNodeRes = TGLoader.Load("TogData/Common/F_O_SteppingStone_NoSC", "prf") as GameObject;
				NodeMark = Instantiate(dNodeRes).transform;
				NodeMark.parent = transform;
				NodeMark.localPosition = Vector3.zero;
				NodeMark.localScale = Vector3.one;
				NodeMark.localRotation = Quaternion.identity;
				
				string texpath = string.Empty;
				//Cleared
				if(IsReachable && mIsConquered)
				{
					// A conquered, reachable node on an instance tile uses one clear texture.
					// Elsewhere the texture shows all achievements, then a plain clear, and
					// failing both the same texture as a merely reachable node.
					if(TGMDungeonField.Instance.CurTile.InstanceIndex != -1)
					{
						texpath = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_ins_dun_clear";
					}
					else
					{
						int stageIndex = TGStagesTable.Instance.GetDiffStage(MDungeonFieldNodeData.Value, TGMasterInfos.GetCurrentDifficulty()).Index;
						if(TGStageInfos.Instance.IsGetAllAchieve(stageIndex))
						{						
							texpath = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_clear";
						}
						//Win
						else if(TGStageInfos.Instance.IsClearStage(stageIndex))
						{
							texpath = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_win";
						}
						else
						{
							texpath = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_Possible";
						}
					}
				}
				//Possible
				else if(IsReachable)
				{
					texpath = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_Possible";
				}
				else
				{
					texpath = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_impossible";
				}
				// Using material gives this marker its own material instance, so changing its main
				// texture leaves other markers unaffected.
				if(NodeMark) NodeMark.GetComponentInChildren<Renderer>().material.mainTexture = TGLoader.Load(texpath, "tex") as Texture;
			}
			
		}
		
		//Treasure
		if(MDungeonFieldNodeData != null && MDungeonFieldNodeData.Type == TGEnums.NodeType.TreasureBox && IsConquered == false)
		{
			// Only unconquered treasure nodes show a box; conquered and other nodes have any
			// existing box destroyed in the else branch.
			if(TreasureBoxInfo != null)
			{
				GameObject dTreasureRes = TGLoader.Load("TogData/DungeonField/"+TreasureBoxInfo.Prefab, "prf") as GameObject;
				if(dTreasureRes)
				{
					if(TreasureBox) GameObject.Destroy(TreasureBox);
					TreasureBox = (GameObject) GameObject.Instantiate(dTreasureRes);
					TreasureBox.transform.parent = transform;
					TreasureBox.transform.localPosition = Vector3.zero;
					TreasureBox.transform.localScale = Vector3.one;
					
					// The box faces the first linked node; y is zeroed so it turns only around the
					// vertical axis.
					Vector3 dir = ((TGBaseNode)linkedNodes[0]).transform.position - transform.position;
					dir.y = 0;
					TreasureBox.transform.forward = dir.normalized;
				}
			}
		}
		else
		{
			if(TreasureBox) GameObject.Destroy(TreasureBox);
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	/// <summary>
	/// Adds the drag-camera and tap components once, keyed on whether a TGTouchMessage already
	/// exists; the tap calls OnSlotTap on this object, using the field's TabNodeRadius.
	/// </summary>
	public void AttachTouchMessage()
	{
		if((bool)gameObject.GetComponent<TGTouchMessage>())
			return;
		
		gameObject.AddComponent<TGDragCameraObject>();
		
		TGTouchMessage t = gameObject.AddComponent<TGTouchMessage>();
		t.TabNodeRadius = TGMDungeonFieldConst.Instance.TabNodeRadius;
		t.target = this.gameObject;
		t.trigger = TGTouchMessage.Trigger.OnTap;
		t.functionName = "OnSlotTap";
	}
	
	public void OnSlotTap()
	{
		StartCoroutine(StartOnSlotTap());
	}

	/// <summary>
	/// StartTapAni is started by name because StopCoroutine with a string stops only coroutines
	/// started by that same string; this lets a repeated tap restart the bounce. The field is
	/// notified at once, without waiting for the animation.
	/// </summary>
	IEnumerator StartOnSlotTap()
	{
		StopCoroutine("StartTapAni");
		StartCoroutine("StartTapAni");
		TGMDungeonField.Instance.OnNodeTapped(this);
		yield break;
	}

	IEnumerator StartTapAni()
	{
		// The collider is off for the 0.2 seconds of the bounce so the node cannot take another
		// tap, and the scale is snapped back to rest in case a previous bounce was cut short.
		ColliderComp.enabled = false;
		transform.localScale = oriScale;
		
		// Example: with rest scale 1 and rest y 0, the node tweens to scale 1.1 and y 0.5 in 0.1
		// seconds, then back to 1 and 0.
		UITweener tweener = TweenScale.Begin(this.gameObject, 0.1f, oriScale * 1.1f);
		tweener.method = UITweener.Method.EaseOut;

		tweener = TweenPosition.Begin(this.gameObject, 0.1f, oriPos + new Vector3(0, 0.5f, 0));
		tweener.method = UITweener.Method.EaseOut;

		yield return TGUtil.GetWaitForSeconds(0.1f);
		
		tweener = TweenScale.Begin(this.gameObject, 0.1f, oriScale * 1);
		tweener.method = UITweener.Method.EaseOut;
		
		tweener = TweenPosition.Begin(this.gameObject, 0.1f, oriPos);
		tweener.method = UITweener.Method.EaseOut;

		yield return TGUtil.GetWaitForSeconds(0.1f);
		ColliderComp.enabled = true;
	}

	/// <summary>
	/// Attaches quest indicators. A stage node takes conditions for its own stage, while a link
	/// node collects conditions and quests whose target lies beyond its link. The first match
	/// creates EventMark, and later matches are added to it.
	/// </summary>
	public void CreateIndicator()
	{
		if(StageTableData == null)
		{
			if(LinkInfo == null)
				return;

			// Warp and instance exit links first gather stage-end and node-arrive conditions whose
			// stage belongs to the current field node, then mark those that lie on another tile
			// reached through this link.
			if(LinkInfo.Type == TGEnums.NodeType.WarpTile || LinkInfo.Type == TGEnums.NodeType.InstanceExit)
			{
				List<TGEventElementCondition> tList = new List<TGEventElementCondition>();

				Dictionary<long, List< TGEventElementCondition > > StgList = TGEventManager.Instance.GetRegisteredConditions(TGEventElementCondition.ConditionType.StageEnd);
				
				foreach(KeyValuePair<long, List<TGEventElementCondition> > pair in StgList)
				{
					List<TGEventElementCondition> loList = pair.Value;
					for(int i = 0; i < loList.Count; i++)
					{
						int stgidx = loList[i].GetInt("StageIndex", -1);
						if(stgidx == -1)
							continue;
						TGStagesTable.Stage curStage = TGStagesTable.Instance.GetStage (stgidx);
						if(curStage != null)
						{
							if(curStage.Dungeon == TGMasterLocationInfo.Instance.CurFieldNodeIndex)
							{
								tList.Add(loList[i]);
							}
						}
					}
				}

				Dictionary<long, List< TGEventElementCondition > > StgList2 = TGEventManager.Instance.GetRegisteredConditions(TGEventElementCondition.ConditionType.DungeonFieldNodeArrive);

				foreach(KeyValuePair<long, List<TGEventElementCondition> > pair in StgList2)
				{
					List<TGEventElementCondition> loList = pair.Value;
					for(int i = 0; i < loList.Count; i++)
					{
						int stgidx = loList[i].GetInt("StageIndex", -1);
						if(stgidx == -1)
							continue;
						
						TGStagesTable.Stage curStage = TGStagesTable.Instance.GetStage(stgidx);
						if(curStage != null)
						{
							if(curStage.Dungeon == TGMasterLocationInfo.Instance.CurFieldNodeIndex)
							{	
								tList.Add(loList[i]);
							}
						}
					}
				}

				for(int i = 0; i < tList.Count; i++)
				{
					int tileIndex = TGMDungeonField.Instance.GetStageTile(tList[i].GetInt("StageIndex", -1));

					//It's same tile
					if(tileIndex == TGMDungeonField.Instance.CurTileIndex)
						continue;

					// A condition is marked only if the field reports its tile as linked through
					// this link's Value from the current tile.
					if(TGMDungeonField.Instance.IsLinkToTile(tileIndex, LinkInfo.Value, TGMDungeonField.Instance.CurTileIndex))
					{
						if(EventMark == null)
						{
							EventMark = TGEventManager.Instance.ReqCreateIndicator(tList[i], this);
						}
						else
						{
							EventMark.GetComponent<TGIndicatorObject>().AddIndicatorElement(tList[i]);
							if(TGEventManager.OnIndicatorObjectUpdated != null) TGEventManager.OnIndicatorObjectUpdated();
						}
					}
				}


				//------------------------------------------------------------ DungeonQuest


				foreach(KeyValuePair< int, TGEventElementIndicator> pair in TGEventManager.Instance.ActiveIndicators)
				{
					TGEventElementIndicator NewStageInfo = pair.Value;
					
					// A quest on another difficulty is skipped.
					if(NewStageInfo.quest.Difficulty != TGMasterInfos.GetCurrentDifficulty())
					{
						continue;
					}
					
					// The quest's target field node; a target on the current field node needs no
					// link indicator.
					int dungeonIndex = NewStageInfo.GetInt("FieldNodeIndex", -1);
					
					if(dungeonIndex == TGMasterLocationInfo.Instance.CurFieldNodeIndex)
						continue;
					
					// The target is looked up as a town first and as a dungeon only when no town
					// matches; either one must be attached to the current field.
					TGTownsTable.Town townTable = TGTownsTable.Instance.GetTown(dungeonIndex);
					TGDungeonsTable.Dungeon dungeonTable = TGDungeonsTable.Instance.GetDungeon(dungeonIndex);
					
					bool fieldCompare = false;

					if(townTable != null) 
					{
						if(townTable.AttachField == TGMasterLocationInfo.Instance.CurFieldIndex)
						{
							fieldCompare = true;
						}
					}
					else 
					{
						if(dungeonTable != null)
						{
							if(dungeonTable.AttachField == TGMasterLocationInfo.Instance.CurFieldIndex)
							{
								fieldCompare = true;
							}
						}
					}


					if(fieldCompare)
					{
						// Quests leading out of the dungeon are marked on the link toward the exit
						// tile closest to the current tile.
						TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile tile = TGMDungeonField.Instance.ClosestExitTile(TGMDungeonField.Instance.CurTileIndex);
						if(tile != null)
						{
							if( TGMDungeonField.Instance.IsLinkToTile(tile.TileIndex, LinkInfo.Value, TGMDungeonField.Instance.CurTileIndex) )
							{
								if(EventMark == null)
								{
									EventMark = TGEventManager.Instance.ReqCreateIndicator(NewStageInfo, this);
								}
								else
								{
									EventMark.GetComponent<TGIndicatorObject>().AddIndicatorElement(NewStageInfo);
									if(TGEventManager.OnIndicatorObjectUpdated != null) TGEventManager.OnIndicatorObjectUpdated();
								}
							}
						}
					}
				}

			}
			else if(LinkInfo.Type == TGEnums.NodeType.ActionNode || LinkInfo.Type == TGEnums.NodeType.Exit)
			{

				// Bit 0 records that the current tile has an ActionNode link, bit 1 that it has an
				// Exit link.
				BitArray TravelBit = new BitArray(2);

				for(int i=0; i< TGMDungeonField.Instance.CurTile.Links.LinkInfos.Count; i++)
				{			
					if(TGMDungeonField.Instance.CurTile.Links.LinkInfos[i].Type == TGEnums.NodeType.ActionNode)
					{
						TravelBit[0] = true;	
					}
					else if(TGMDungeonField.Instance.CurTile.Links.LinkInfos[i].Type == TGEnums.NodeType.Exit)
					{
						TravelBit[1] = true;
					}			
				}
				
				bool SpecialTile = false;
				
				// When the tile has both kinds, a conquered dungeon shows quests only on its Exit
				// links; on any tile, an unconquered dungeon never shows them on Exit links.
				if(TravelBit[0] && TravelBit[1]) SpecialTile = true;
				
				if(SpecialTile && TGStagesTable.Instance.CheckIsConquered(TGMDungeonField.Instance.RelDungeonTable.MassiveIndex) && LinkInfo.Type == TGEnums.NodeType.ActionNode)
					return;

				if(!TGStagesTable.Instance.CheckIsConquered(TGMDungeonField.Instance.RelDungeonTable.MassiveIndex) && LinkInfo.Type == TGEnums.NodeType.Exit)
					return;

				// Unlike the warp branch, these links mark every same-difficulty quest whose
				// target is attached to the current field, without checking which tile it is
				// reached through.
				foreach(KeyValuePair< int, TGEventElementIndicator> pair in TGEventManager.Instance.ActiveIndicators)
				{
					TGEventElementIndicator NewStageInfo = pair.Value;
					
					if(NewStageInfo.quest.Difficulty != TGMasterInfos.GetCurrentDifficulty())
					{
						continue;
					}
					
					int dungeonIndex = NewStageInfo.GetInt("FieldNodeIndex", -1);
					
					if(dungeonIndex == TGMasterLocationInfo.Instance.CurFieldNodeIndex)
						continue;

					TGTownsTable.Town townTable = TGTownsTable.Instance.GetTown(dungeonIndex);
					TGDungeonsTable.Dungeon dungeonTable = TGDungeonsTable.Instance.GetDungeon(dungeonIndex);
					
					if(townTable != null)
					{	
						if(townTable.AttachField == TGMasterLocationInfo.Instance.CurFieldIndex)
						{
							if(EventMark == null)
							{
								EventMark = TGEventManager.Instance.ReqCreateIndicator(NewStageInfo, this);
							}
							else
							{
								EventMark.GetComponent<TGIndicatorObject>().AddIndicatorElement(NewStageInfo);
								if(TGEventManager.OnIndicatorObjectUpdated != null) TGEventManager.OnIndicatorObjectUpdated();
							}
						}
					}
					else
					{
						if(dungeonTable != null)
						{
							if(dungeonTable.AttachField == TGMasterLocationInfo.Instance.CurFieldIndex)
							{
								if(EventMark == null)
								{
									EventMark = TGEventManager.Instance.ReqCreateIndicator(NewStageInfo, this);
								}
								else
								{
									EventMark.GetComponent<TGIndicatorObject>().AddIndicatorElement(NewStageInfo);
									if(TGEventManager.OnIndicatorObjectUpdated != null) TGEventManager.OnIndicatorObjectUpdated();
								}
							}
						}
					}
				}
			}
		}
		else //Stage
		{
			//stage file finish event
			List<TGEventElementCondition > stageConditions = TGEventManager.Instance.GetRelActiveCondition( TGEventConditionStageEnd.Create( StageTableData.Index ) );
			// Stage-end and arrival conditions for this stage share one indicator; the first
			// creates it and the rest are added.
			stageConditions.AddRange( TGEventManager.Instance.GetRelActiveCondition( TGEventConditionDungeonFieldNodeArrive.Create( StageTableData.Index ) ) );
			
			if(stageConditions.Count > 0)
			{
				if(EventMark == null)
				{
					EventMark = TGEventManager.Instance.ReqCreateIndicator(stageConditions[0], this);
					for(int i = 1; i < stageConditions.Count; i++)
					{
						EventMark.GetComponent<TGIndicatorObject>().AddIndicatorElement(stageConditions[i]);
					}
					if(TGEventManager.OnIndicatorObjectUpdated != null) TGEventManager.OnIndicatorObjectUpdated();
				}
				else
				{
					for(int i = 0; i < stageConditions.Count; i++)
					{
						EventMark.GetComponent<TGIndicatorObject>().AddIndicatorElement(stageConditions[i]);
					}
					if(TGEventManager.OnIndicatorObjectUpdated != null) TGEventManager.OnIndicatorObjectUpdated();
				}
			}
		}
	}
	
	/// <summary>
	/// Keeps the indicator 150 units above the node's screen point but inside an ellipse whose
	/// half-axes are 0.8 and 0.4 of DefaultScreenHeight, because Screen.height divided by ratio
	/// cancels out. A point outside is pulled onto the ellipse, and the arrow turns toward it.
	/// </summary>
	void LateUpdate()
	{
		if(EventMark != null)
		{
			const float offset = 150.0f;
			float ratio = (float)Screen.height / TGGlobal.DefaultScreenHeight;
			float gravityDown = 0.4f;
			float gravitySides = 0.8f;
			
			Vector3 indicatorOffset = new Vector3(0f, offset, 0f);
			Vector3 pos = TGUtil.GetPosInScreen(transform.position) + indicatorOffset;
			
			float gravityDownHeigh = (float)Screen.height / ratio * gravityDown;
			float gravitySidesWidth = (float)Screen.height / ratio * gravitySides;
	
			float h = (gravityDownHeigh * gravityDownHeigh);
			float w = (gravitySidesWidth * gravitySidesWidth);
			
			// Ellipse test with pos measured from the ellipse centre at the origin: a sum above 1
			// means the point lies outside.
			if(pos.x * pos.x / w + pos.y * pos.y / h > 1)
			{				
				// k rescales pos along its own direction onto the ellipse. Example with half-axes
				// 576 and 288: pos (1152, 0) gives k = 576*288/(288*1152) = 0.5, so pos becomes
				// (576, 0).
				float k = gravityDownHeigh * gravitySidesWidth /
					Mathf.Sqrt(w * pos.y * pos.y + h * pos.x * pos.x);
				pos.x = k * pos.x;
				pos.y = k * pos.y;
				Vector3 dir = pos.normalized;
				
				float degree = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
				
				// The extra 90 degrees turns the arrow sprite toward the clamped direction; a
				// point straight to the right gives 0 + 90.
				TGUtil.GetChild(EventMark.transform, "sprArrow").transform.localRotation = Quaternion.Euler(0, 0, degree + 90);
				
				EventMark.GetComponent<TGIndicatorObject>().ToggleLine(false);
			}
			else
			{
				// Inside the ellipse the connector line is shown at the 150-unit offset length and
				// the arrow is reset.
				EventMark.GetComponent<TGIndicatorObject>().ToggleLine(true);
				EventMark.GetComponent<TGIndicatorObject>().SetLineLength((int)indicatorOffset.y);
				TGUtil.GetChild(EventMark.transform, "sprArrow").transform.localRotation = Quaternion.identity;
			}
			
			EventMark.transform.localPosition = pos;
		}
	}
	
	/// <summary>
	/// Loads the character data for the node's stage display character before asking the field to
	/// create it; nodes without a stage or a matching character load nothing.
	/// </summary>
	IEnumerator CreateDisplayChars()
	{
		if(StageTableData != null)
		{
			TGCharsTable.Character charTable = TGCharsTable.Instance.GetCharacter(StageTableData.DispChar);
			if(charTable != null)
			{
				TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(charTable.CharPrefab);
				
				yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false));
				
				TGMDungeonField.Instance.CreateNodeDispCharacters(this);
			}
		}
	}
}
