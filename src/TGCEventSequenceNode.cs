/*
 * Reads a SequenceIndex (default -1) from its XML element and, when played, only plays its Entity
 * and Do children in order.
 */
using System.Xml;
using System.Collections;

public class TGCEventSequenceNode : TGCinematicNode {

	// 시퀀스 인덱스.
	public int SequenceIndex = -1;
	
	// xml파일로 초기화.
	public override void ParseXml( XmlNode node ) {
		base.ParseXml( node );
		SequenceIndex = GetInt( "SequenceIndex", -1 );
	}
	
	public override IEnumerator Play() {
		yield return TGCinematicManager.Instance.StartCoroutine( PlayBaseRoutine() );
	}
}
