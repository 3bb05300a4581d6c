using UnityEngine;
using LitJson;

/// <summary>
/// Looks up a TORVATRA payment by olgid and payment id.
/// </summary>
public class TGPacketGetTORVATRAPaymentInfo : TGPacketBase {
	
	string payment_id = string.Empty;
	string olgid = string.Empty;
	
	/// <summary>
	/// Argument order is olgid first, the reverse of the field declarations.
	/// </summary>
	public TGPacketGetTORVATRAPaymentInfo(string inolgid, string Inpayment_id) {
		

		olgid = inolgid;
		payment_id = Inpayment_id;

		Command = "get_torvatra_payment_info";

	}
	
	public override void Encrypt(ref JsonWriter json) {
		
		base.Encrypt(ref json);
		
		json.WritePropertyName("olgid");
		json.Write(olgid);
		
		json.WritePropertyName("payment_id");
		json.Write(payment_id);
		
	}
}
