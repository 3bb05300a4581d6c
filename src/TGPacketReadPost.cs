/*
 * Builds a "read_post" request that lists post ids under "postids". The array is kept by reference
 * and read only when Encrypt runs.
 */
using UnityEngine;
using LitJson;

public class TGPacketReadPost : TGPacketBase {
	
	long[] PostIDs;
	
	public TGPacketReadPost(long[] InPostIDs) {
		
		Command = "read_post";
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
