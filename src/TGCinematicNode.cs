/*
 * Base for the cinematic nodes shown here. It reads an XML element, builds Entity and Do children
 * from it, and forwards play, stop, asset loading and the need-load query to those children in
 * order. Children play one after another, each waiting for the previous one on the manager's
 * coroutine runner.
 */
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGCinematicNode : TGEventValues {

	public TGCinematic RelCinematic;
	public TGCinematicNode parentNode;
	
	// 자식 노드들.
	public List< TGCinematicNode > Childs = new List< TGCinematicNode >();

	// 재생.
	public virtual IEnumerator Play() {
		for (int i = 0; i < Childs.Count; i++) {
			yield return TGCinematicManager.Instance.StartCoroutine( Childs[ i ].Play() );
		}
	}
	
	/// <summary>
	/// A non-virtual copy of the child loop that Play overrides call after their own setup; it does
	/// nothing when no manager exists.
	/// </summary>
	public IEnumerator PlayBaseRoutine() {
		if (TGCinematicManager.Instance != null) {
			for (int i = 0; i < Childs.Count; i++) {
				yield return TGCinematicManager.Instance.StartCoroutine( Childs[ i ].Play() );
			}
		}
	}
	
	// xml파일로 초기화.
	public override void ParseXml(XmlNode node) {
		base.ParseXml( node );
		// Children copy RelCinematic, so it must be set on this node before ParseXml. Element
		// names other than Entity and Do are ignored.
		foreach( XmlNode Childnode in node.ChildNodes ) {
			if (Childnode.Name.Equals( "Entity" )) {
				TGCEntityNode entityNode = new TGCEntityNode();
				entityNode.parentNode = this;
				entityNode.RelCinematic = RelCinematic;
				entityNode.ParseXml( Childnode );
				Childs.Add( entityNode );
			}
			else if (Childnode.Name.Equals( "Do" )) {
				TGCDoNode doNode = new TGCDoNode();
				doNode.parentNode = this;
				doNode.RelCinematic = RelCinematic;
				doNode.ParseXml( Childnode );
				Childs.Add( doNode );
			}
		}
	}
	
	// 중지.
	public virtual void Stop() {
		for (int i = 0; i < Childs.Count; i++) {
			Childs[ i ].Stop();
		}
	}
	
	// 관련 에셋을 불러준다.
	public virtual IEnumerator LoadRelAsset() {
		for (int i = 0; i < Childs.Count; i++) {
			yield return Childs[i].LoadRelAsset();
		}
	}
	
	/// <summary>
	/// Lets LoadRelAsset overrides load the children before their own assets.
	/// </summary>
	public IEnumerator LoadRelAssetBase() {
		for (int i = 0; i < Childs.Count; i++) {
			yield return Childs[i].LoadRelAsset();
		}
	}
	
	public virtual bool NeedLoadAsset() {
		for (int i = 0; i < Childs.Count; i++) {
			if (Childs[i].NeedLoadAsset()) {
				return true;
			}
		}
		
		return false;
	}
}
