/*
 * Loads character archetype, skin and skin-colour definitions from three JSON files fetched
 * through ServerDataManager and indexes each by friendlyID for the lookup methods. Skin factories
 * are built by a coroutine on this singleton that waits for CharacterSkinFactory.LoadAssets to
 * call back and then hands the factory to the caller. RemapSkinParts rebinds one skinned mesh onto
 * another's skeleton, and AddSourceSkin parks objects under an inactive container. Lookups find
 * data only after the matching request in LoadData has called back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public sealed class CharacterManager : MonoSingletonAuto<CharacterManager> 
{
	public class ListCharacterArchetypeDefinition
	{
		public List<CharacterArchetypeDefinition> data;
	}

	public class ListCharacterSkinDefinition
	{
		public List<CharacterSkinDefinition> data;
	}

	public class ListCharacterSkinColoursDefinition
	{
		public List<CharacterSkinColoursDefinition> data;
	}

	/// <summary>
	/// Null until the matching file loads, while the maps start empty, so lookups return null
	/// instead of throwing before then.
	/// </summary>
	List<CharacterArchetypeDefinition> characterArchetypeDefinitions = null;
	List<CharacterSkinDefinition> characterSkinDefinitions = null;
	List<CharacterSkinColoursDefinition> characterSkinColoursDefinitions = null;

	Dictionary<string, CharacterSkinDefinition> characterSkinDefinitionMap = new Dictionary<string, CharacterSkinDefinition>();
	Dictionary<string, CharacterArchetypeDefinition> characterArchetypeDefinitionMap = new Dictionary<string, CharacterArchetypeDefinition>();
	Dictionary<string, CharacterSkinColoursDefinition> characterSkinColoursDefinitionMap = new Dictionary<string, CharacterSkinColoursDefinition>();


	public int EnumerateData()
	{
		return 3;
	}

	/// <summary>
	/// Each callback replaces its list and writes every entry into its map, where a repeated
	/// friendlyID overwrites the earlier entry and the maps are never cleared.
	/// </summary>
	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("CharacterArchetypes.JSON",(string data) => {
			characterArchetypeDefinitions = ZALVATIAJson.ToObject<List<CharacterArchetypeDefinition>,ListCharacterArchetypeDefinition>(data, ZALVATIAJson.JsonLib.UnityJson);
			foreach(CharacterArchetypeDefinition candidate in characterArchetypeDefinitions)
			{
				characterArchetypeDefinitionMap[candidate.friendlyID] = candidate;
			}
		});

		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("CharacterSkins.JSON",(string data) => {
			characterSkinDefinitions = ZALVATIAJson.ToObject<List<CharacterSkinDefinition>,ListCharacterSkinDefinition>(data, ZALVATIAJson.JsonLib.UnityJson);
			foreach(CharacterSkinDefinition candidate in characterSkinDefinitions)
			{
				characterSkinDefinitionMap[candidate.friendlyID] = candidate;
			}
		});

		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("CharacterSkinColours.JSON",(string data) => {
			characterSkinColoursDefinitions = ZALVATIAJson.ToObject<List<CharacterSkinColoursDefinition>,ListCharacterSkinColoursDefinition>(data, ZALVATIAJson.JsonLib.UnityJson);
			foreach(CharacterSkinColoursDefinition candidate in characterSkinColoursDefinitions)
			{
				characterSkinColoursDefinitionMap[candidate.friendlyID] = candidate;
			}
		});
	}

	/// <summary>
	/// Returns null for an unknown ID or before CharacterSkins.JSON loads; a null friendlyID throws
	/// from the Dictionary.
	/// </summary>
	public CharacterSkinDefinition SkinDefinition(string friendlyID)
	{
		if (!characterSkinDefinitionMap.ContainsKey(friendlyID))
			return null;

		return characterSkinDefinitionMap[friendlyID];
	}

	public CharacterArchetypeDefinition ArchetypeDefinition(string friendlyID)
	{
		if (!characterArchetypeDefinitionMap.ContainsKey(friendlyID))
			return null;

		return characterArchetypeDefinitionMap[friendlyID];
	}

	public CharacterSkinColoursDefinition SkinColourDefinition(string friendlyID)
	{
		if (!characterSkinColoursDefinitionMap.ContainsKey(friendlyID))
			return null;

		return characterSkinColoursDefinitionMap[friendlyID];
	}

	/// <summary>
	/// Returns the stored list itself, which is null before loading.
	/// </summary>
	public IList<CharacterSkinDefinition> SkinDefinitions()
	{
		return characterSkinDefinitions;
	}

	/// <summary>
	/// An unknown ID reports null to del before this call returns.
	/// </summary>
	public void CreateCharacterSkinFactory(string friendlyID, System.Action<CharacterSkinFactory> del)
	{
		if(!characterSkinDefinitionMap.ContainsKey(friendlyID)) {
			del(null);
			return;
		}

		CreateCharacterSkinFactory(characterSkinDefinitionMap[friendlyID], del);
	}

	public void CreateCharacterSkinFactory(CharacterSkinDefinition skinDef, System.Action<CharacterSkinFactory> del)
	{
		StartCoroutine(CreateCharacterSkinFactory_Async(skinDef, del));
	}

	/// <summary>
	/// If LoadAssets calls back at once, the loop never yields and del runs inside StartCoroutine.
	/// </summary>
	private IEnumerator CreateCharacterSkinFactory_Async(CharacterSkinDefinition skinDef, System.Action<CharacterSkinFactory> del)
	{
		CharacterSkinFactory skin = new CharacterSkinFactory(skinDef);

		bool done = false;
		bool error = false;
		skin.LoadAssets((bool err) => {
			done = true;
			error = err;
		});

		while(!done)
			yield return null;

		del(skin);
	}

	/// <summary>
	/// Keeps myRenderer's bone order and count so its mesh's bone indices still line up; my bones
	/// [Hips, Spine, Tail] against target [Hips, Spine] give [target Hips, target Spine, my Tail].
	/// Duplicate target names keep the last bone.
	/// </summary>
	public void RemapSkinParts(SkinnedMeshRenderer myRenderer, SkinnedMeshRenderer targetRenderer)
	{
		if (!targetRenderer || !myRenderer) {
			return;
		}

		// step through the target renderer bones and set them up keyed to their names
		Dictionary<string, Transform> boneMap = new Dictionary<string, Transform>();
		foreach(Transform targetTransform in targetRenderer.bones)
		{
			boneMap[targetTransform.gameObject.name] = targetTransform;
		}

		List<Transform> newBones = new List<Transform>(myRenderer.bones.Length);
		foreach(Transform mine in myRenderer.bones)
		{
			if (!boneMap.ContainsKey(mine.name)) {
				// An unmatched bone keeps its own transform, so later bone indices stay aligned.
				newBones.Add(mine);
				continue;
			}
			newBones.Add(boneMap[mine.name]);
		}
		myRenderer.bones = newBones.ToArray();
	}

	// ===============================================================
	// Internals
	// ===============================================================
	GameObject skinRootGo = null;
	/// <summary>
	/// The name gets GameFlow.GameCycleCount appended, so "Knight" becomes "Knight 4" at count 4.
	/// </summary>
	public void AddSourceSkin(GameObject go)
	{
		if (skinRootGo == null) {
			skinRootGo = new GameObject ("Source Skins");
			skinRootGo.transform.parent = this.transform;
			skinRootGo.SetActive (false);
		}

		go.name += " "+GameFlow.GameCycleCount();
		go.transform.parent = skinRootGo.transform;
	}
}
