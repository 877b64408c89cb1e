/*
 * Wraps a spawned character skin as an IGameAssetInstance, holding its factory and renderers.
 * BindRenderers must run before Show, Renderers or SetShadowCastReceive.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterSkinInstance : MonoBehaviour, IGameAssetInstance
{
	CharacterSkinFactory ownerSkinFactory = null;
	CharacterAvatarRoot avatarRoot = null;
	Animator myAnimator = null;
	List<SkinnedMeshRenderer> myRenderers;
	Renderer [] interfaceRenderers;

	public void BindFactory(CharacterSkinFactory factory)
	{
		ownerSkinFactory = factory;
	}

	public void BindRenderers(List<SkinnedMeshRenderer> renderers)
	{
		myRenderers = renderers;
		interfaceRenderers = renderers.ToArray();
	}

	/// <summary>
	/// Searches inactive children too and takes the first root found, logging an error unless
	/// exactly one exists.
	/// </summary>
	public CharacterAvatarRoot AvatarRoot()
	{
		if (avatarRoot == null) {
			CharacterAvatarRoot [] roots = GetComponentsInChildren<CharacterAvatarRoot> (true);
			if (roots.Length != 1)
				Debug.LogError ("Incorrect avatar root setup : "+name);
			avatarRoot = roots [0];
		}
		return avatarRoot;
	}

	public void Show(bool state)
	{
		foreach (SkinnedMeshRenderer rend in myRenderers) 
			rend.enabled = state;
	}

	public Animator Animator()
	{
		if (myAnimator == null) {
			myAnimator = AvatarRoot ().GetComponent<Animator> ();
		}

		return myAnimator;
	}

	public GameObject GameObject()
	{
		return gameObject;	
	}

	/// <summary>
	/// Returns the array copied in BindRenderers, so later list changes reach Show but not this.
	/// </summary>
	public Renderer [] Renderers()
	{
		return interfaceRenderers;
	}

	public void SetShadowCastReceive(bool cast, bool receive)
	{
		foreach (Renderer r in Renderers()) {
			r.castShadows = cast;
			r.receiveShadows = receive;
		}
	}
}
