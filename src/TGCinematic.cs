/*
 * Holds one cinematic parsed from an XML script: a single Initials node, an ordered list of
 * EventSequence nodes and the actors created while playing. Load must finish before Play, and it
 * loads each top-level node's assets before parsing the next one. Play runs the Initials node and
 * then each sequence in order on the manager's coroutine runner, and finishes with Stop. Actors
 * are registered by EntityName in CharActors so that nodes can look them up with GetActor.
 */
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGCinematic {

	public TGCInitialsNode InitialsNode;
	public List<TGCEventSequenceNode> SequenceNodes = new List<TGCEventSequenceNode>();
	
	// 시네마틱에 출연하는 캐릭터들.
	public Dictionary<string, GameObject> CharActors = new Dictionary<string, GameObject>();
	
	// 재생유무.
	public static bool isPlaying = false;

	// xml파일로 초기화.
	public IEnumerator Load(string filename) {
		// The wait ring stays up during the load and is hidden on every exit below.
		if (TGWaitRing.Instance) {
			TGWaitRing.Instance.Show(string.Empty, true);
		}

		// The script is fetched asynchronously, then read back with the synchronous Load of the
		// same path and type.
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Events/Scripts/Cinematic/" + filename, "txt", TGLoader.AssetType.VOLITILE));

		TextAsset xmlTextAsset = TGLoader.Load("Events/Scripts/Cinematic/" + filename, "txt") as TextAsset;
		if (xmlTextAsset == null) {
			if (TGWaitRing.Instance) { TGWaitRing.Instance.Hide(); }
			yield break;
		}

		XmlDocument xmlDoc = TGXmlReader.loadXml( xmlTextAsset );
		if (xmlDoc.DocumentElement == null) {
			if (TGWaitRing.Instance) { TGWaitRing.Instance.Hide(); }
			yield break;
		}

		// Only Initials and EventSequence elements are used, and other element names are skipped.
		// A second Initials element replaces the first.
		foreach ( XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes) {
			if (xmlNode.Name.Equals( "Initials" )) {
				InitialsNode = new TGCInitialsNode();
				// RelCinematic must be set before ParseXml, because child nodes copy it while they
				// parse.
				InitialsNode.RelCinematic = this;
				InitialsNode.ParseXml( xmlNode );
				if (InitialsNode.NeedLoadAsset()) {
					yield return InitialsNode.LoadRelAsset();
				}
			}
			else if (xmlNode.Name.Equals( "EventSequence" )) {
				TGCEventSequenceNode SeqNode = new TGCEventSequenceNode();
				SeqNode.RelCinematic = this;
				SeqNode.ParseXml( xmlNode );
				// Sequences keep document order, which is the order in which Play runs them.
				SequenceNodes.Add( SeqNode );	
				if (SeqNode.NeedLoadAsset()) {
					yield return SeqNode.LoadRelAsset();
				}
			}
		}
		
		if (TGWaitRing.Instance) {
			TGWaitRing.Instance.Hide();
		}
	}

	// 재생.
	public IEnumerator Play() {
		// Set before the null check; a cinematic with no Initials clears it again before returning.
		isPlaying = true;
		
		// isPlaying is static, so every TGCinematic shares it, and TGCInitialsNode.Play reads it
		// before setting up the stage.
		if (InitialsNode == null) { isPlaying = false; yield break; }
		// 초기화 정보가 설정되면 배경과 BGM그리고 캐릭터들을 로드한다.
		yield return TGCinematicManager.Instance.StartCoroutine(InitialsNode.Play());
		// 이벤트 정보대로 배치 시킨다.
		for (int i = 0; i < SequenceNodes.Count; i++) {
			yield return TGCinematicManager.Instance.StartCoroutine(SequenceNodes[ i ].Play());
		}
		// Runs only after the last sequence completes, clearing the actor map and stopping every
		// node.
		Stop();
	}
	
	// 재생 중지.
	public void Stop() {
		isPlaying = false;
		// Only the name map is emptied here; InitialsNode.Stop destroys its own background object.
		CharActors.Clear();
		if (InitialsNode != null) {
			InitialsNode.Stop();
		}
		for (int i = 0; i < SequenceNodes.Count; i++) {
			SequenceNodes[ i ].Stop();
		}
	}
	
	// 액터 생성.
	public GameObject CreateActor(TGCEntityNode entityNode) {
		if (entityNode == null) { return null; }
		
		// Every actor is built from the same event character prefab. A null result at any step
		// returns null without registering an actor.
		Object charPrefab = TGLoader.Load("TogData/Common/EventCharacter", "prf");
		if (charPrefab == null) return null;

		GameObject ActorCharacter = GameObject.Instantiate( charPrefab ) as GameObject;
		if (ActorCharacter == null) { return null; }

		ActorCharacter.name = entityNode.GetString( "EntityName" );
		
		TGEventCharacter eventCharacter = ActorCharacter.GetComponent< TGEventCharacter >();
		if (eventCharacter == null) { return null; }

		eventCharacter.EventValues = entityNode;

		if (eventCharacter.transform.parent != null && TGCinematicManager.Instance != null && TGCinematicManager.Instance.CinematicRoot != null) {
			eventCharacter.transform.parent = TGCinematicManager.Instance.CinematicRoot.transform;
		}

		// Placement precedence is TownGridPos, then FieldNode, then Pos. Only the grid and field
		// cases also set _Location.
		if (entityNode.HasValue( "TownGridPos" ) ) {
			var pos = entityNode.GetTownGridPos( "TownGridPos" );
			if (TGTownNodeManager.Instance != null) {
				eventCharacter.transform.localPosition = TGTownNodeManager.Instance.GetGridPos( pos[0], pos[1] );
			}
			eventCharacter._Location = TGNavGridHelper.ComposePos( pos[0], pos[1] );
		}
		else if (entityNode.HasValue( "FieldNode" ) ) {

			var fieldNode = entityNode.GetInt( "FieldNode" );
			if (TGFieldNodeManager.Instance != null && TGFieldNodeManager.Instance.GetNode( fieldNode ) != null) {
				eventCharacter.transform.localPosition = TGFieldNodeManager.Instance.GetNode( fieldNode ).transform.localPosition;
			}

			eventCharacter._Location = fieldNode;
		}
		else {
			// Pos is offset by the root's world position: with Pos (1,0,2) and the root at
			// (10,0,0), the local position becomes (11,0,2).
			eventCharacter.transform.localPosition = entityNode.GetVector3( "Pos" ) + TGCinematicManager.Instance.CinematicRoot.transform.position;
		}

		
		// Rotation is stored in quarter turns and truncated: a Rot.y of 270 gives 3, and 45 gives
		// 0.
		eventCharacter.Rotation = (int)(entityNode.GetVector3( "Rot" ).y / 90.0f);

		if (entityNode != null) {
			// Dictionary.Add throws if another actor already uses this EntityName.
			CharActors.Add( entityNode.GetString( "EntityName" ), ActorCharacter );
		}

		return ActorCharacter;
	}

	public GameObject CreatePrefab(TGCEntityNode entityNode) {
		// Unlike CreateActor, the prefab comes from the node's Prefab value, Pos is used unchanged
		// as the local position, and Rot is applied as a full Euler rotation.
		Object actorPrefab = TGLoader.Load(entityNode.GetString( "Prefab" ), "prf");
		if (actorPrefab == null) return null;

		GameObject ActorObject = GameObject.Instantiate( actorPrefab ) as GameObject;
		if (ActorObject != null) {
			ActorObject.transform.parent = TGCinematicManager.Instance.CinematicRoot.transform;
			ActorObject.transform.localPosition = entityNode.GetVector3( "Pos" );
			ActorObject.transform.localRotation = Quaternion.Euler( entityNode.GetVector3("Rot") );
			CharActors.Add( entityNode.GetString( "EntityName" ), ActorObject );
		}
		
		return ActorObject;
	}

	// 액터 찾기.
	public GameObject GetActor(string EntityName) {
		GameObject ActorCharacter = null;
		// Returns null when no actor was registered under the name.
		if (CharActors.TryGetValue( EntityName, out ActorCharacter )) {
			return ActorCharacter;
		}
		
		return null;
	}
}
