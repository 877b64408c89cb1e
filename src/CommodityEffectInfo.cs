/*
 * Serializable pairing of a commodity with SD/HD effect prefabs and a sound.
 */
using UnityEngine;

[System.Serializable]
public class CommodityEffectInfo
{
	public string commodity;
	public GameObject effectSD;
	public GameObject effectHD;
	public string soundFX;
}
