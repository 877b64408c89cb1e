using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Switches its object off when it loads, so it stays hidden until something activates it.
	/// </summary>
	public sealed class DisabledOnLoad : MonoBehaviour
	{
		void Awake()
		{
			gameObject.SetActive(false);
		}
	}
}
