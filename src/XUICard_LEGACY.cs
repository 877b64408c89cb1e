/*
 * Offers a card binding and material loading interface whose calls have no effect: the void
 * methods do nothing, GetObject and GetUIImage return null, and both material checks return false.
 */
using UnityEngine;

public sealed class XUICard_LEGACY : Object
{
	public XUICard_LEGACY()
	{}

	public void	Bind( GameObject goParent, bool useSmallCard )
	{
	}
	
	public GameObject GetObject()
	{
		return null;
	}
	
	public void Populate( MetaID internalID )
	{
	}
	
	public void SetAutoLoadMaterial( bool autoLoad )
	{
	}

	public bool GetIsMaterialLoaded()
	{
		return false;
	}

	public void LoadMaterial()
	{
	}

	public void AssignMaterialToCard( Material theMaterial )
	{
	}

	public void CleanUp()
	{
	}

	public bool CanLoadMaterial()
	{
		return false;
	}

	public UIImage GetUIImage()
	{
		return null;
	}
};
