using UnityEngine;

namespace TsiU
{
	/// <summary>
	/// Base for UI components: Awake hands over to AfterAwake, which derived components override
	/// to look up their child objects.
	/// </summary>
	public class TsiUiComponentBase : MonoBehaviour
	{
		protected void Awake()
		{
			AfterAwake();
		}

		protected virtual void AfterAwake()
		{
		}
	}
}
