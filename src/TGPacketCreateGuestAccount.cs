using UnityEngine;
using LitJson;

/// <summary>
/// Creates a new guest account; only the base content goes out. The answer carries session_key and
/// account_data as TGStart.OnResponseCheckAccout reads them.
/// </summary>
public class TGPacketCreateGuestAccount : TGPacketBase {

	public TGPacketCreateGuestAccount() {

		Command = "create_guest_account";
	}
}
