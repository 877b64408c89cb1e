/*
 * When selfManaged is set, asks the LevelBuilder singleton at Start to install the player's clan
 * emblems on this object.
 */
using UnityEngine;

public sealed class ClanBrand : MonoBehaviour 
{
	public	int		matIndex		= 0;
	public	bool	selfManaged		= false;
	// Use this for initialization
	
	void Start () 
	{
		if (selfManaged)
			MonoSingletonAuto< LevelBuilder>.Instance.InstallPlayerClanEmblems(gameObject);	
	}
}
