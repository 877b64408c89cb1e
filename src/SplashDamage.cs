/*
 * Sealed MonoBehaviour with only a default constructor and no behaviour.
 */
using UnityEngine;

public sealed class SplashDamage : MonoBehaviour
{
	public SplashDamage()
	{
	}
}
