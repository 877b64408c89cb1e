/*
 * Assembles a weapon under this object from part prefabs. Instances are cached by prefab name and
 * reused across compositions. Each compose instantiates or reuses the parts, then parents each one
 * to a matching locator on another part via MetaWeaponPart. It then activates them and copies the
 * hand and tip locators onto the WeaponProjectile found on this object at Awake. The transition
 * variant records which previously active parts were dropped, so that HideInactiveParts can
 * destroy them later. Skinning swaps in material copies and destroys the copies made by the
 * previous skinning call.
 */
using System.Collections.Generic;
using UnityEngine;

public class MetaWeaponRoot : MonoBehaviour
{
	/// <summary>
	/// Keyed by prefab name, so two prefabs sharing a name share one instance.
	/// </summary>
	private Dictionary<string, GameObject> weaponPartMap = new Dictionary<string, GameObject>();

	private Dictionary<string, GameObject> weaponPartTransitionMap = new Dictionary<string, GameObject>();

	private List<GameObject> activeWeaponParts = new List<GameObject>();

	private List<GameObject> inactiveWeaponParts = new List<GameObject>();

	private List<Material> activeSkinMaterials = new List<Material>();

	private WeaponProjectile weaponProjectile;

	private void Awake()
	{
		weaponProjectile = GetComponent<WeaponProjectile>();
	}

	public void Show(bool state)
	{
		// Only cached part instances are toggled; transition instances are not.
		foreach (GameObject part in weaponPartMap.Values)
		{
			if (part != null)
			{
				part.gameObject.SetActive(state);
			}
		}
	}

	public void FlushWeaponPartMap()
	{
		// Drops the cache without destroying the instances. The next compose instantiates fresh
		// copies while the old ones stay in the scene.
		if (weaponPartMap != null)
		{
			weaponPartMap.Clear();
		}
	}

	public void ComposeWeapon(IEnumerable<GameObject> weaponPrefabs)
	{
		List<GameObject> parts = new List<GameObject>();
		// Every cached part is hidden first, and only the requested parts are reactivated
		// afterwards. Parts from an earlier composition that are not requested stay hidden.
		Show(false);
		EnumerateWeaponParts(weaponPrefabs, parts);
		// Attaching needs all instances to exist first, because each part searches the whole list
		// for its parent locator. Binding runs last so that it searches the assembled hierarchy.
		AttachWeaponParts(parts);
		ShowWeaponParts(parts);
		BindWeaponLocators(weaponProjectile);
	}

	public void ComposeWeaponAndTransitions(IEnumerable<GameObject> weaponPrefabs, IEnumerable<GameObject> transitionPrefabs)
	{
		List<GameObject> parts = new List<GameObject>();
		List<GameObject> transitions = new List<GameObject>();
		// Unlike ComposeWeapon, nothing is hidden here. Parts that were active and are not in the
		// new list stay visible until HideInactiveParts destroys them.
		EnumerateWeaponParts(weaponPrefabs, parts);
		EnumerateTransitions(transitionPrefabs, transitions);
		inactiveWeaponParts.Clear();
		foreach (GameObject activeWeaponPart in activeWeaponParts)
		{
			if (!parts.Contains(activeWeaponPart))
			{
				inactiveWeaponParts.Add(activeWeaponPart);
			}
		}
		AttachWeaponParts(parts);
		ShowWeaponParts(parts);
		BindWeaponLocators(weaponProjectile);
		activeWeaponParts.Clear();
		// Becomes the baseline that the next transition compares against.
		activeWeaponParts.AddRange(parts);
	}

	public void HideInactiveParts()
	{
		foreach (GameObject inactiveWeaponPart in inactiveWeaponParts)
		{
			// The destroyed objects remain as values in weaponPartMap. Unity's overloaded ==
			// reports them as null, so a later compose finds "null" and instantiates a new copy.
			UnityEngine.Object.Destroy(inactiveWeaponPart);
		}
		inactiveWeaponParts.Clear();
	}

	public void ApplyWeaponSkin(IDictionary<string, Material> materialMap)
	{
		MeshFilter[] meshFilters = base.gameObject.GetComponentsInChildren<MeshFilter>(true);
		string propertyName = "_MainTex";
		List<Material> skinMaterials = new List<Material>();
		foreach (KeyValuePair<string, Material> materialPair in materialMap)
		{
			foreach (MeshFilter meshFilter in meshFilters)
			{
				string[] keyParts = materialPair.Key.Split('_');
				string meshNamePart = string.Empty;
				// Only the second '_' segment of the key is matched against mesh names, or the
				// whole key when it has no '_'. Key "Rifle_Barrel" from
				// MetaWeaponSkin.BuildMaterialMap matches any mesh whose name contains "Barrel".
				meshNamePart = ((keyParts.Length != 1) ? keyParts[1] : keyParts[0]);
				if (!(meshFilter.sharedMesh != null) || !(meshFilter.sharedMesh.name != null) || !meshFilter.sharedMesh.name.Contains(meshNamePart))
				{
					continue;
				}
				MeshRenderer meshRenderer = meshFilter.GetComponent<MeshRenderer>();
				Material[] sharedMaterials = meshRenderer.sharedMaterials;
				// Only the first material slot is replaced. A renderer with no materials, or a
				// null first slot, is skipped.
				if (sharedMaterials.Length <= 0 || !(sharedMaterials[0] != null))
				{
					continue;
				}
				Material source = sharedMaterials[0];
				// Each match gets its own copy of the skin material. The copy keeps the mesh's
				// current _MainTex, so the skin changes the material settings but not the texture.
				// When several keys match one mesh, the last one applied stays on it.
				Material material = new Material(materialPair.Value);
				material.name += " COPY";
				material.SetTexture(propertyName, source.GetTexture(propertyName));
				sharedMaterials[0] = material;
				meshRenderer.materials = sharedMaterials;
				skinMaterials.Add(material);
			}
		}
		// The previous skin's copies are destroyed only after the new ones are assigned. The list
		// then holds just the copies made by this call.
		foreach (Material activeSkinMaterial in activeSkinMaterials)
		{
			UnityEngine.Object.Destroy(activeSkinMaterial);
		}
		activeSkinMaterials = skinMaterials;
	}

	private void EnumerateWeaponParts(IEnumerable<GameObject> prefabs, List<GameObject> instances)
	{
		foreach (GameObject prefab in prefabs)
		{
			GameObject instance = null;
			weaponPartMap.TryGetValue(prefab.name, out instance);
			if (instance == null)
			{
				// New instances lose the "(Clone)" suffix, which keeps their names usable by
				// MetaWeaponPart.PartName. They start at this object's origin with no rotation
				// until AttachWeaponParts reparents them.
				instance = UnityEngine.Object.Instantiate(prefab);
				instance.name = instance.name.Replace("(Clone)", string.Empty);
				instance.transform.parent = base.transform;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
				weaponPartMap[prefab.name] = instance;
			}
			instances.Add(instance);
		}
	}

	private void EnumerateTransitions(IEnumerable<GameObject> prefabs, List<GameObject> instances)
	{
		foreach (GameObject prefab in prefabs)
		{
			GameObject instance = null;
			weaponPartTransitionMap.TryGetValue(prefab.name, out instance);
			if (instance == null)
			{
				// Transitions are parented here but keep the position and rotation produced by
				// Instantiate. They are not reset to the local origin.
				instance = UnityEngine.Object.Instantiate(prefab);
				instance.name = instance.name.Replace("(Clone)", string.Empty);
				instance.transform.parent = base.transform;
				weaponPartTransitionMap[prefab.name] = instance;
			}
			instances.Add(instance);
		}
	}

	private void AttachWeaponParts(IList<GameObject> instances)
	{
		foreach (GameObject instance in instances)
		{
			if (!(instance != null))
			{
				continue;
			}
			Transform parentLocator = MetaWeaponPart.FindParent(instance, instances);
			// A part with no matching locator stays where it is, directly under this object, which
			// makes it a root of the assembly.
			if (parentLocator != null)
			{
				instance.transform.parent = parentLocator;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
		}
	}

	private void ShowWeaponParts(IList<GameObject> instances)
	{
		foreach (GameObject instance in instances)
		{
			instance.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Rescans locators on every part below this object, including inactive ones, for the given
	/// prefix.
	/// </summary>
	private void RefreshLocators(string locatorPrefix)
	{
		MetaWeaponPart[] weaponParts = base.GetComponentsInChildren<MetaWeaponPart>(true);
		foreach (MetaWeaponPart metaWeaponPart in weaponParts)
		{
			metaWeaponPart.EnumerateLocators(locatorPrefix);
		}
	}

	private void BindWeaponLocators(WeaponProjectile weapon)
	{
		Transform rightHandLocator = Helper.FindInChildren<Transform>(base.gameObject, "locator_RightHandGoal");
		Transform leftHandLocator = Helper.FindInChildren<Transform>(base.gameObject, "locator_LeftHandGoal");
		Transform leftHandLocatorFemale = Helper.FindInChildren<Transform>(base.gameObject, "locator_LeftHandGoalFemale");
		Transform weaponTipLocator = Helper.FindInChildren<Transform>(base.gameObject, "locator_WeaponTip");
		// Fallback chain: the missing left-hand goal uses the right-hand goal, and the missing
		// female left-hand goal uses the (possibly substituted) left-hand goal. The tip has no
		// fallback and may be null.
		if (leftHandLocator == null)
		{
			leftHandLocator = rightHandLocator;
		}
		if (leftHandLocatorFemale == null)
		{
			leftHandLocatorFemale = leftHandLocator;
		}
		weapon.leftHandLocator = leftHandLocator;
		weapon.rightHandLocator = rightHandLocator;
		weapon.leftHandLocator_Female = leftHandLocatorFemale;
		weapon.weaponTipLocator = weaponTipLocator;
	}
}
