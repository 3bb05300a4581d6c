/*
 * Registers itself as the shared instance through the generic base handler.
 */
using UnityEngine;

public class TGGoogleHandler : TGBaseHandler<TGGoogleHandler>
{
	public void GoogleLogin()
	{

	}


	public void GoogleLogout()
	{

	}
}
