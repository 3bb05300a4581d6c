/*
 * Registers itself as the shared instance through the generic base handler.
 */
using UnityEngine;

public class TGTwitterHandler : TGBaseHandler<TGTwitterHandler>
{
	public void TwitterLogin()
	{

	}


	public void TwitterLogout()
	{

	}
}
