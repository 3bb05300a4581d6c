/*
 * Builds a "get_post_attachment" request that lists post ids under "postids". The array is held by
 * reference and must be non-null when Encrypt runs.
 */
using UnityEngine;
using LitJson;

public class TGPacketGetPostAttachment : TGPacketBase {
	
	long[] PostIDs;
	
	public TGPacketGetPostAttachment(long[] InPostIDs) {
		
		Command = "get_post_attachment";
		PostIDs = InPostIDs;
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
        base.Encrypt(ref json);
	
		json.WritePropertyName("postids");
		json.WriteArrayStart();
		for(int i = 0; i < PostIDs.Length; ++i) {
			
			json.Write(PostIDs[i]);
		}
		json.WriteArrayEnd();
    }
	
}
